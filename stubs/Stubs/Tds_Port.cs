// Stand-in for the socket client of the central unit (be.teletask.communication.socket): a
// line-based TCP client that the central stand-in in stubs/CentralStandIn answers.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace be.teletask.communication.socket
{
    /// <summary>
    /// Raised once for every line that the central reports.
    /// </summary>
    public delegate void LogReportEventHandler(char[] data);

    /// <summary>
    /// Connection to the live port of a central unit. Lines end in '\n'.
    /// </summary>
    public class Tds_Port
    {
        public bool mActivated;

        public event LogReportEventHandler LogReport;

        private string _address;
        private int _port;
        private TcpClient _client;
        private StreamWriter _writer;

        public Tds_Port(string address, int port, string serialNr, bool isLogPort)
        {
            _address = address;
            _port = port;
        }

        /// <summary>
        /// Opens the connection and starts reading; false when the central can't be reached.
        /// </summary>
        public bool Connect()
        {
            try
            {
                _client = new TcpClient(_address, _port);
            }
            catch (Exception)
            {
                return false;
            }
            TcpClient client = _client;
            _writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
            mActivated = true;
            Thread reader = new Thread(() => Read(client));
            reader.IsBackground = true;
            reader.Start();
            return true;
        }

        private void Read(TcpClient client)
        {
            try
            {
                StreamReader sr = new StreamReader(client.GetStream());
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    try
                    {
                        if (LogReport != null)
                            LogReport(line.ToCharArray());
                    }
                    catch (Exception)
                    {
                        // A handler that fails does not end the connection.
                    }
                }
            }
            catch (Exception)
            {
                // The connection was closed.
            }
            // A reader of an earlier connection leaves the state of a newer one alone.
            if (client == _client)
                mActivated = false;
        }

        /// <summary>
        /// Asks the central to report its log.
        /// </summary>
        public void FunctionLog(int a, int b)
        {
            Send("LOG " + a + " " + b);
        }

        public void SaveLogNow()
        {
            Send("SAVE");
        }

        public void KeepAlive()
        {
            Send("PING");
        }

        /// <summary>
        /// A line that can't be sent marks the connection as lost.
        /// </summary>
        private void Send(string line)
        {
            try
            {
                _writer.WriteLine(line);
            }
            catch (Exception)
            {
                mActivated = false;
            }
        }

        public void Close()
        {
            mActivated = false;
            _client.Close();
        }
    }
}
