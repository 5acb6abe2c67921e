// Stand-in for the central unit, which is a device and is not rebuilt here. It serves what lies
// in a folder, on 127.0.0.1 only:
//   HTTP on base port + 4: /cgi-bin/templogdir.cgi, /cgi-bin/logdir.cgi and /gui_data/<path>;
//   TCP on base port + 1: after "LOG a b", every line read from standard input is sent as
//   "<now in ms since 1970 UTC>;<line>".
// Start: CentralStandIn <folder> <base port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CentralStandIn
{
    static class Program
    {
        private static string _folder;
        private static List<StreamWriter> _logClients = new List<StreamWriter>();

        static void Main(string[] args)
        {
            _folder = Path.GetFullPath(args[0]);
            int basePort = int.Parse(args[1]);

            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + (basePort + 4) + "/");
            http.Start();
            new Thread(() => ServeHttp(http)) { IsBackground = true }.Start();

            TcpListener live = new TcpListener(IPAddress.Loopback, basePort + 1);
            live.Start();
            new Thread(() => AcceptLive(live)) { IsBackground = true }.Start();
            Console.WriteLine("Serving {0} on 127.0.0.1:{1} (HTTP) and :{2} (live)", _folder, basePort + 4, basePort + 1);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                lock (_logClients)
                {
                    foreach (StreamWriter client in _logClients.ToArray())
                    {
                        try
                        {
                            client.Write(now + ";" + line + "\n");
                        }
                        catch (Exception)
                        {
                            _logClients.Remove(client);
                        }
                    }
                }
            }
        }

        private static void ServeHttp(HttpListener http)
        {
            while (true)
            {
                HttpListenerContext context = http.GetContext();
                string path = context.Request.Url.AbsolutePath;
                Console.WriteLine("GET " + path);
                byte[] body = null;
                if (path == "/cgi-bin/templogdir.cgi")
                    body = Encoding.ASCII.GetBytes(TempLogDir());
                else if (path == "/cgi-bin/logdir.cgi")
                    body = Encoding.ASCII.GetBytes(LogDir());
                else if (path.StartsWith("/gui_data/") && File.Exists(Path.Combine(_folder, path.Substring(10))))
                    body = File.ReadAllBytes(Path.Combine(_folder, path.Substring(10)));
                if (body == null)
                    context.Response.StatusCode = 404;
                else
                    context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The files of today's log, in templog.
        /// </summary>
        private static string TempLogDir()
        {
            StringBuilder sb = new StringBuilder("/mnt/flash/gui_data/templog:\n");
            if (Directory.Exists(Path.Combine(_folder, "templog")))
                AppendFiles(sb, Path.Combine(_folder, "templog"));
            return sb.ToString();
        }

        /// <summary>
        /// The day files of every logs/YYYY/MM folder, in ascending order.
        /// </summary>
        private static string LogDir()
        {
            StringBuilder sb = new StringBuilder();
            if (!Directory.Exists(Path.Combine(_folder, "logs")))
                return "";
            List<string> years = new List<string>(Directory.GetDirectories(Path.Combine(_folder, "logs"), "????"));
            years.Sort();
            foreach (string year in years)
            {
                List<string> months = new List<string>(Directory.GetDirectories(year, "??"));
                months.Sort();
                foreach (string month in months)
                {
                    sb.Append("/mnt/gui_data/logs/" + Path.GetFileName(year) + "/" + Path.GetFileName(month) + ":\n");
                    AppendFiles(sb, month);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// One line a file: its size in a column of its own, then its name.
        /// </summary>
        private static void AppendFiles(StringBuilder sb, string folder)
        {
            List<string> files = new List<string>(Directory.GetFiles(folder));
            files.Sort();
            foreach (string file in files)
                sb.AppendFormat("{0,-10} {1}\n", new FileInfo(file).Length, Path.GetFileName(file));
        }

        private static void AcceptLive(TcpListener live)
        {
            while (true)
            {
                TcpClient client = live.AcceptTcpClient();
                new Thread(() => ReadLive(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Reads a client's commands; "LOG a b" subscribes it to the lines of standard input.
        /// </summary>
        private static void ReadLive(TcpClient client)
        {
            StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            try
            {
                StreamReader reader = new StreamReader(client.GetStream());
                string command;
                while ((command = reader.ReadLine()) != null)
                {
                    Console.WriteLine(command);
                    if (command.StartsWith("LOG "))
                        lock (_logClients)
                            _logClients.Add(writer);
                }
            }
            catch (Exception)
            {
                // The client left.
            }
            lock (_logClients)
                _logClients.Remove(writer);
            client.Close();
        }
    }
}
