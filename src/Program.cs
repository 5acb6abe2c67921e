/*
 * Builds a central unit from four arguments when they are given, then runs one window. Each of its
 * menu items stops and disposes the current LogWorker and its view, then starts a fresh worker for
 * the chosen job.
 */
using System;
using System.Windows.Forms;
using be.teletask.communication.socket;
using be.teletask.nbtfile.doip;
using Log_DataNet2.Control;

namespace Log_DataNet2
{
    /// <summary>
    /// Start: Log_DataNet2.exe [serial name address port] shows a LogWorker's view in a window; each
    /// menu item stops the current worker and loads into a new one.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            DoipTable doip = new DoipTable();
            CentralUnit central = null;
            // With any other argument count there is no central, and the two central menu items
            // are disabled.
            if (args.Length == 4)
            {
                // int.Parse throws when the fourth argument is not a number, before any window
                // opens.
                central = new CentralUnit { mSerialNr = args[0], mName = args[1], mIpAdres = args[2], mPortNr = int.Parse(args[3]) };
                doip.centrales.Add(central.mSerialNr, central);
            }

            Form form = new Form();
            form.Text = "Log_DataNet2";
            form.Size = new System.Drawing.Size(900, 600);
            LogWorker worker = null;
            // Every load gets its own worker and view: the current one is stopped and disposed first.
            Func<LogWorker> newWorker = () =>
            {
                if (worker != null)
                {
                    worker.StopAll();
                    ((LogWorkerView)worker.View).Dispose();
                }
                if (central != null)
                    worker = new LogWorker(central, new Tds_Port(central.mIpAdres, central.mPortNr + 1, central.mSerialNr, true));
                else
                    worker = new LogWorker();
                worker.DoipTable = doip;
                LogWorkerView view = (LogWorkerView)worker.View;
                // Closing the view closes the whole window, which ends Application.Run.
                view.LogWorkerViewCloseEvent += (lw, mustClose) => form.Close();
                form.Controls.Add(view);
                view.BringToFront();
                return worker;
            };
            // Creates a first, idle worker so the window has a view before any menu choice.
            newWorker();
            MenuStrip menu = new MenuStrip();
            menu.Items.Add("Open files...", null, (s, e) => newWorker().StartDownloadFiles());
            menu.Items.Add("Open folder...", null, (s, e) => newWorker().StartDownloadDirectory());
            menu.Items.Add("Download from central", null, (s, e) => newWorker().StartDownloadCentralLogs(central)).Enabled = central != null;
            menu.Items.Add("Live", null, (s, e) => newWorker().StartDownLoadLive()).Enabled = central != null;
            form.Controls.Add(menu);
            form.MainMenuStrip = menu;
            // The lambda reads the captured variable, so it stops whichever worker is current when
            // the window closes.
            form.FormClosed += (s, e) => worker.StopAll();
            Application.Run(form);
        }
    }
}
