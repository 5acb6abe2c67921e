/*
 * Runs LogWorker's central download and live jobs against a CentralStandIn process started under
 * mono on a free loopback port. NewCentral picks the port and registers a central unit with a
 * random serial number. StartStandIn starts the process for that central and gathers its console
 * lines, which Output counts to tell which requests and commands reached it. WaitFor polls
 * conditions that background threads set, and Dispose kills the process and deletes the folder the
 * worker saved into.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using be.teletask.communication.socket;
using be.teletask.nbtfile.doip;
using Log_DataNet2.Control;
using Xunit;

namespace Log_DataNet2.Tests
{
    /// <summary>
    /// The download and live jobs against the central stand-in, started on a free loopback port.
    /// </summary>
    public class CentralTests : IDisposable
    {
        private Process _standIn;
        /// <summary>
        /// Filled on the process's output thread and read on the test thread, hence the locks.
        /// </summary>
        private List<string> _output = new List<string>();
        private CentralUnit _central;
        private DoipTable _doip = new DoipTable();

        /// <summary>
        /// A central on a free loopback port, with nothing listening yet.
        /// </summary>
        private int NewCentral()
        {
            // Port 0 makes the system pick a free port; only its number is kept, and the listener
            // is stopped so that nothing holds the port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int basePort = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // A random serial number gives each test its own key in _doip and its own Saved
            // folder.
            _central = new CentralUnit { mSerialNr = new Random().Next(100000000, 999999999).ToString(), mName = "Test", mIpAdres = "127.0.0.1", mPortNr = basePort };
            _doip.centrales.Add(_central.mSerialNr, _central);
            return basePort;
        }

        private void StartStandIn(string folder)
        {
            // Reuses an existing central, so a worker made before the process started talks to the
            // same ports.
            int basePort = _central == null ? NewCentral() : _central.mPortNr;

            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CentralStandIn.exe") + "\" \"" + folder + "\" " + basePort);
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            _standIn = Process.Start(start);
            _standIn.OutputDataReceived += (s, e) => { lock (_output) _output.Add(e.Data); };
            _standIn.BeginOutputReadLine();
            // The process prints "Serving" only after both listeners have started, so requests
            // made after this point are answered.
            WaitFor(() => Output("Serving") == 1);
        }

        private int Output(string part)
        {
            lock (_output)
                return _output.FindAll(line => line != null && line.Contains(part)).Count;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // At most 300 polls 100 ms apart, about 30 seconds; the final Assert.True turns a
            // timeout into a failed test.
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>
        /// Where LogWorker saves the central's logs.
        /// </summary>
        private string Saved()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TELETASK/LOGS/" + _central.mSerialNr);
        }

        public void Dispose()
        {
            if (_standIn != null)
                _standIn.Kill();
            if (Directory.Exists(Saved()))
                Directory.Delete(Saved(), true);
        }

        [Fact]
        public void DownloadShowsTodayAndEarlierDaysAndFetchesEachDayOnce()
        {
            string folder = LogFiles.NewFolder();
            DateTime today = DateTime.Today;
            // Yesterday's noon line lies in templog beside two of today's lines; the L;A line
            // becomes an entry whose level prints as Access.
            LogFiles.Write(Path.Combine(folder, "templog", "log1.log"),
                LogFiles.Line(today.AddDays(-1).AddHours(12), "Info;gisteren"),
                LogFiles.Line(today.AddMinutes(1), "Info;vandaag a"),
                LogFiles.Line(today.AddMinutes(2), "L;A;1,2,3"));
            LogFiles.WriteDay(Path.Combine(folder, "logs"), today.AddDays(-3));
            LogFiles.WriteDay(Path.Combine(folder, "logs"), today.AddDays(-2));
            // Listed as yesterday, but not served under yesterday's name: that day fails.
            LogFiles.Write(Path.Combine(folder, "logs", today.AddDays(-1).ToString("yyyy/MM/'doip-'dd'.log.log'")), LogFiles.Line(today.AddDays(-1), "Info;nooit"));
            StartStandIn(folder);
            string saved = Saved();

            // With LogsLimit 4 the assertion below expects only today's two entries and day -2's
            // two entries, newest first. Yesterday's templog line and day -3 are left out.
            LogWorker worker = new LogWorker(_central, null) { DoipTable = _doip, LogsLimit = 4 };
            worker.StartDownloadCentralLogs(_central);
            WaitFor(() => !worker.ThreadDownloadActive);

            Assert.Equal(new[] { "Access", "vandaag a", today.AddDays(-2).ToString("yyyy-MM-dd") + " b", today.AddDays(-2).ToString("yyyy-MM-dd") + " a" }, LogFiles.Texts(worker.BindedLogs));
            Assert.Equal(today.AddDays(-2).ToString("yyyy-MM-dd"), File.ReadAllLines(Path.Combine(saved, "dates.log"))[2]);
            Assert.True(File.Exists(Path.Combine(saved, today.AddDays(-3).ToString("yyyy/MM/'doip-'dd'.log'"))));
            Assert.False(File.Exists(Path.Combine(saved, today.AddDays(-1).ToString("yyyy/MM/'doip-'dd'.log'"))));
            // The process prints every GET, so exactly three day-file requests reached it.
            Assert.Equal(3, Output("doip-"));

            LogWorker again = new LogWorker(_central, null) { DoipTable = _doip };
            again.StartDownloadCentralLogs(_central);
            WaitFor(() => again.BindedLogs.Count == 6);
            // Only one further day-file request reaches the process, although three days are
            // listed.
            Assert.Equal(4, Output("doip-"));
            again.StopAll();
        }

        [Fact]
        public void DownloadReportsAMissingCentralAndStopsOnCancel()
        {
            // Nothing listens on this central's ports yet, so fetching the file list fails.
            NewCentral();
            LogWorker worker = new LogWorker(_central, null) { DoipTable = _doip };
            LogWorkerView view = (LogWorkerView)worker.View;
            using (Form form = new Form())
            {
                form.Controls.Add(view);
                // The form is shown on the test thread, so the waits below call
                // Application.DoEvents to let its status strip update.
                form.Show();
                ToolStrip status = (ToolStrip)view.Controls.Find("toolStrip1", true)[0];
                worker.StartDownloadCentralLogs(_central);
                WaitFor(() => { Application.DoEvents(); return status.Items["tslblStatus"].Text == "Status: Failed to get list of log files."; });

                string folder = LogFiles.NewFolder();
                LogFiles.WriteDay(Path.Combine(folder, "logs"), DateTime.Today.AddDays(-3));
                LogFiles.WriteDay(Path.Combine(folder, "logs"), DateTime.Today.AddDays(-2));
                StartStandIn(folder);
                // The same worker again: StartStandIn reused _central, so the process now answers
                // on the ports that failed before.
                worker.StartDownloadCentralLogs(_central);
                WaitFor(() => { Application.DoEvents(); return File.Exists(Path.Combine(Saved(), "dates.log")); });
                status.Items["tsBtnCancel"].PerformClick();
                // About three seconds of message pumping lets the cancel and the status change run
                // before the check.
                for (int i = 0; i < 30; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(100);
                }
                Assert.Equal("Status: Loading from central has stopped", status.Items["tslblStatus"].Text);
                Assert.Equal(1, Output("doip-"));
            }
        }

        [Fact]
        public void StartShowsEachMenuItemsEntriesInANewView()
        {
            string folder = LogFiles.NewFolder();
            LogFiles.Write(Path.Combine(folder, "templog", "log1.log"), LogFiles.Line(DateTime.Today.AddMinutes(1), "Info;vandaag"));
            LogFiles.WriteDay(Path.Combine(folder, "logs"), DateTime.Today.AddDays(-2));
            StartStandIn(folder);
            // Runs the program's entry point with the four central arguments on its own thread,
            // set to STA as [STAThread] would do for a normal start.
            Thread program = new Thread(() => typeof(LogWorker).Assembly.EntryPoint.Invoke(null, new object[] { new[] { _central.mSerialNr, "Test", "127.0.0.1", _central.mPortNr.ToString() } }));
            program.SetApartmentState(ApartmentState.STA);
            program.Start();
            Form form = null;
            // Waits until the program's single form exists and has a handle, which Invoke needs.
            WaitFor(() => (form = Application.OpenForms.Count == 1 ? Application.OpenForms[0] : null) != null && form.IsHandleCreated);
            Func<int> rows = () => (int)form.Invoke(new Func<int>(() => ((DataGridView)form.Controls.Find("dtgTotaal", true)[0]).Rows.Count));
            Action<int> click = item => form.Invoke(new Action(() => form.MainMenuStrip.Items[item].PerformClick()));

            // Menu item 2 is "Download from central" and item 3 is "Live".
            click(2);
            WaitFor(() => rows() == 3);
            click(2);
            // The second click made a new worker and view; after it fetches logdir.cgi again and
            // three more seconds pass, the grid must still show 3 rows, not 6.
            WaitFor(() => Output("logdir.cgi") == 2);
            Thread.Sleep(3000);
            Assert.Equal(3, rows());

            click(3);
            // Waits for the live worker's LOG command, after which the process forwards typed
            // lines.
            WaitFor(() => Output("LOG 255 255") == 1);
            _standIn.StandardInput.WriteLine("Info;live");
            WaitFor(() => rows() == 1);
            // Closing the form stops the current worker through FormClosed and ends
            // Application.Run, so the thread can be joined.
            form.Invoke(new Action(form.Close));
            program.Join();
        }

        [Fact]
        public void LiveShowsLinesAgainAfterStopAndRestart()
        {
            NewCentral();
            LogWorker worker = new LogWorker(_central, new Tds_Port("127.0.0.1", _central.mPortNr + 1, _central.mSerialNr, true)) { DoipTable = _doip };
            // Before the process runs nothing listens on base port + 1, so live must not become
            // active.
            worker.RestartDownloadLive();
            Assert.False(worker.ThreadLiveActive);

            StartStandIn(LogFiles.NewFolder());
            worker.StartDownLoadLive();
            WaitFor(() => worker.ThreadLiveActive && Output("LOG 255 255") == 1);
            // The process puts the time before each line; "abc" must give no entry, while the L;O
            // line gives one with level Output.
            _standIn.StandardInput.WriteLine("abc");
            _standIn.StandardInput.WriteLine("L;O;1,2,3;aan");
            WaitFor(() => worker.BindedLogs.Count == 1);
            Assert.Equal("Output", worker.BindedLogs[0].Logniveau.ToString());

            worker.StopDownloadLive();
            Assert.False(worker.ThreadLiveActive);
            worker.RestartDownloadLive();
            // The restart connects again, so the process sees a second LOG command.
            WaitFor(() => worker.ThreadLiveActive && Output("LOG 255 255") == 2);
            _standIn.StandardInput.WriteLine("WARNING;weer online");
            WaitFor(() => worker.BindedLogs.Count == 2);
            Assert.Equal("weer online", worker.BindedLogs[0].Logniveau.ToString());
            worker.StopAll();
        }
    }
}
