/*
 * Loads device log records from four sources and hands them to a view: a live socket connection to
 * a central, an HTTP download of a central's stored logs, log files the user picks, or a folder
 * the user picks. Each Start method sets that source's keep-alive flag, records the source in
 * _lastLoaded, tells the GUI, and runs the work on its own background thread; the matching Stop
 * method clears the flag and aborts that thread. The central download saves today's log and each
 * newer day into a local folder per serial number, writes the last saved day to dates.log, and
 * then loads that folder through LogLoader. StepBackward and StepForward take the first and last
 * shown rows as bounds and reload the last source through StartPaging. The row limit _logsLimit is
 * applied both while loading and when batches are added.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;

using be.teletask.communication.socket;
using be.teletask.nbtfile.doip;
using CZcomp;
using Log_DataNet2.Control;

namespace Log_DataNet2
{
    /// <summary>
    /// One worker per log view: each source has its own thread field and flag, while the rows, the
    /// filter, the row limit and the paging bounds oldest/newest are shared by all sources. This
    /// class never adds to _lstLogs itself; rows are handed to the _main view's CrossThread
    /// methods, and _lstLogs is read only for its count and for the paging bounds.
    /// </summary>
    public class LogWorker
    {
        /// <summary>
        /// Runs OpenDownloadLive; the separate _thrKeepAlive thread pings the connected port for as
        /// long as _bDownloadLiveKeepAlive stays true.
        /// </summary>
        private Thread _thrDownloadLive = null;
        private Thread _thrKeepAlive = null;
        /// <summary>
        /// Read by KeepLiveConnectionAlive before each ping; StopDownloadLive clears it so those
        /// loops end.
        /// </summary>
        private bool _bDownloadLiveKeepAlive = false;

        /// <summary>
        /// Set to the result of the last connection attempt; Live_LogReport forwards reports only
        /// while this is true.
        /// </summary>
        private bool _logLiveOnline;
        /// <summary>
        /// Live ports indexed by the central's position in _doipTable.centrales, so only positions
        /// 0 to 9 have a slot; StopDownloadLive closes every non-null entry.
        /// </summary>
        private Tds_Port[] _poorten = new Tds_Port[10];

        /// <summary>
        /// Runs OpenDownloadCentral; the flag below is checked between steps by LogToday,
        /// ProcessHtmlToday, RunThroughDates and CheckDiskSpace, so clearing it makes the download
        /// end at the next check.
        /// </summary>
        private Thread _thrDownloadCentral = null;
        private bool _bDownloadCentralKeepAlive = false;

        /// <summary>
        /// Local folder of the last central download; Central paging reloads from this folder
        /// rather than from the central, and stays null until a central download has created that
        /// folder.
        /// </summary>
        private string _centralPath = null;

        private Thread _thrDownloadFiles = null;
        private bool _bDownloadFileKeepAlive = false;

        /// <summary>
        /// Paths chosen in the last file load, reused by OpenDownloadFilePaged.
        /// </summary>
        private string[] _files = null;

        private Thread _thrDownloadDirectory = null;
        private bool _bDownloadDirectoryKeepAlive = false;

        /// <summary>
        /// Folder chosen in the last folder load, reused by OpenDownloadDirectoryPaged.
        /// </summary>
        private string _directoryPath = null;

        /// <summary>
        /// Upper bound on rows per load and on the rows shown; 10000 unless LogsLimit is set.
        /// </summary>
        private int _logsLimit = 10000;

        /// <summary>
        /// Each paging run gets a new thread; StopPaging aborts the one stored here.
        /// </summary>
        private Thread _thrPaging = null;

        /// <summary>
        /// Every status text, row batch and connection change goes to this view.
        /// </summary>
        private IFormCrossThread _main;

        /// <summary>
        /// Set to false when a download starts and back to true by
        /// mWebClient_DownloadDataCompleted; DownloadDataAsync waits on it.
        /// </summary>
        private bool mCurrentLogFileReceived = true;
        private BindingList<Log> _lstLogs;

        /// <summary>
        /// Supplies the list of centrales for the index-based start methods and is passed to every
        /// Log and LogLoader call for parsing.
        /// </summary>
        private DoipTable _doipTable;
        /// <summary>
        /// The single port given to the (CentralUnit, Tds_Port) constructor; used only by the
        /// parameterless live methods.
        /// </summary>
        private Tds_Port _poort;
        private CentralUnit _cc;

        /// <summary>
        /// Created by every constructor, but may be replaced through FilterCollection;
        /// Live_LogReport copes with null.
        /// </summary>
        private FilterCollection _filterCollection;

        /// <summary>
        /// Directory is set to 4 explicitly, so the values are 0, 1, 2 and 4.
        /// </summary>
        public enum LoadType { [StringValue("Live")] Live, [StringValue("Central")] Central, [StringValue("File")] File, [StringValue("Directory")] Directory = 4 }
        /// <summary>
        /// Paging bounds: StepBackward and StepForward set them from the last and first shown rows
        /// and StartPaging passes them to LogLoader.LoadPaged; several start paths reset them to
        /// null.
        /// </summary>
        private Log oldest;
        private Log newest;
        /// <summary>
        /// Null until a load starts; StepBackward and StepForward do nothing while it is null.
        /// </summary>
        private LoadType? _lastLoaded = null;

        // omdat multithreading (synchroon IO)) ontoeslijk blijkt te zijn, als ik de timeout van de WebClient wil instellen,
        // er niet naar luistert, ik niet weet hoe
        // en alle andere multithreading tijdvreters (lees: functies) geen pas afgaven, maakte ik maar een array aan die
        // ik wel kon toewijzen van buiten de de threads zelf, en hem dan waar nodig gewoon aan de Download-functie gaf.
        private byte[] mTotaalOverbodigeArrayWareHetNietDatDeSynchroneDownloadDataNietTeStoppenIs = null;

        /// <summary>
        /// Must be set before the index-based live or central starts, which read
        /// _doipTable.centrales.
        /// </summary>
        public DoipTable DoipTable
        {
            get
            {
                return _doipTable;
            }
            set
            {
                _doipTable = value;
            }
        }

        public BindingList<Log> BindedLogs
        {
            get
            {
                return _lstLogs;
            }
            set
            {
                _lstLogs = value;
            }
        }

        /// <summary>
        /// Setting this to false stops live reports from being forwarded without closing any port.
        /// </summary>
        public bool ThreadLiveActive
        {
            get
            {
                return _logLiveOnline;
            }
            set
            {
                _logLiveOnline = value;
            }
        }

        /// <summary>
        /// Maps to the central keep-alive flag, so setting it to false makes the central download
        /// stop at its next check without aborting the thread.
        /// </summary>
        public bool ThreadDownloadActive
        {
            get
            {
                return _bDownloadCentralKeepAlive;
            }
            set
            {
                _bDownloadCentralKeepAlive = value;
            }
        }

        /// <summary>
        /// Exposes the flag that StartDownloadFiles sets and StopDownloadFile clears.
        /// </summary>
        public bool ThreadFilesActive
        {
            get
            {
                return _bDownloadFileKeepAlive;
            }
            set
            {
                _bDownloadFileKeepAlive = value;
            }
        }

        /// <summary>
        /// Exposes the flag that StartDownloadDirectory sets and StopDownloadDirectory clears.
        /// </summary>
        public bool ThreadDirectoryActive
        {
            get
            {
                return _bDownloadDirectoryKeepAlive;
            }
            set
            {
                _bDownloadDirectoryKeepAlive = value;
            }
        }

        /// <summary>
        /// Read when each load starts and again each time a batch is added, so a change during a
        /// load affects only later steps.
        /// </summary>
        public int LogsLimit
        {
            get
            {
                return _logsLimit;
            }
            set
            {
                _logsLimit = value;
            }
        }

        public FilterCollection FilterCollection
        {
            get
            {
                return _filterCollection;
            }
            set
            {
                _filterCollection = value;
            }
        }

        /// <summary>
        /// Tells which source StepBackward and StepForward reload.
        /// </summary>
        public LoadType? LoadedType
        {
            get
            {
                return _lastLoaded;
            }
            set
            {
                _lastLoaded = value;
            }
        }

        public IFormCrossThread View
        {
            get
            {
                return _main;
            }
            set
            {
                _main = value;
            }
        }
        
        /// <summary>
        /// Uses the given view; _poort stays null and DoipTable must be set before an index-based
        /// start.
        /// </summary>
        public LogWorker(IFormCrossThread ifct)
        {
            _main = ifct;
            _lstLogs = new BindingList<Log>();
            _filterCollection = new FilterCollection();
        }

        /// <summary>
        /// Builds its own LogWorkerView headed with the central's name; the CentralUnit is used
        /// only for that name, and td becomes the port for the parameterless live methods.
        /// </summary>
        public LogWorker(CentralUnit cc, Tds_Port td)
        {
            View = new Log_DataNet2.Control.LogWorkerView(cc.mName,this);
            _poort = td;
            _lstLogs = new BindingList<Log>();
            _filterCollection = new FilterCollection();
        }

        /// <summary>
        /// Creates a view with an empty header; _poort stays null, so RestartDownloadLive() does
        /// nothing.
        /// </summary>
        public LogWorker()
        {
            View = new LogWorkerView("", this);
            _lstLogs = new BindingList<Log>();
            _filterCollection = new FilterCollection();
        }

        /* --------- START DOWNLOAD LIVE ------------*/

        public void StartDownloadLive(int centraleIndex)
        {
            // Starts a live connection to the central at this position in _doipTable.centrales;
            // the flag is set before the thread starts so the keep-alive loop it later creates
            // does not exit at once.
            _bDownloadLiveKeepAlive = true;
            _lastLoaded = LoadType.Live;
            // The GUI learns the new source before any row arrives.
            _main.CrossThreadUpdateGUI(_lastLoaded); // update GUI
            _thrDownloadLive = new Thread(new ParameterizedThreadStart(OpenDownloadLive));
            try
            {
            _thrDownloadLive.Name = "Live Connection Thread";
            }
            catch(Exception e) {
                
            }
            // The index is boxed here and unboxed as int in OpenDownloadLive(object).
            _thrDownloadLive.Start(centraleIndex);
        }

        /// <summary>
        /// Same start for the constructor's port; this path connects without starting a keep-alive
        /// thread.
        /// </summary>
        public void StartDownLoadLive()
        {
            _bDownloadLiveKeepAlive = true;
            _lastLoaded = LoadType.Live;
            _main.CrossThreadUpdateGUI(_lastLoaded); // update GUI
            _thrDownloadLive = new Thread(new ThreadStart(OpenDownloadLive));
            try
            {
                _thrDownloadLive.Name = "Live Connection Thread";
            }
            catch (Exception e)
            {

            }
            _thrDownloadLive.Start();
        }

        /// <summary>
        /// Finds the central whose position equals the index and opens a live port to it; an index
        /// of -1 or past the end connects nothing and reports the connection as off. Example: index
        /// 2 with five centrales connects to centrales.Values[2] and stores the port in
        /// _poorten[2].
        /// </summary>
        private void OpenDownloadLive(object obj)
        {
            int index = (int)obj;
            bool cIsConnected = false;
            if (index > -1)
            {
                for (int i = 0; i < _doipTable.centrales.Count; i++)
                {
                    if (index == i)
                    {
                        CentralUnit cc = _doipTable.centrales.Values[i];
                        // The port opened is the central's port number plus one.
                        Tds_Port poort = new Tds_Port(cc.mIpAdres, cc.mPortNr + 1, cc.mSerialNr, true);
                        oldest = null;
                        newest = null;
                        _poorten[i] = poort;
                        _poorten[i].LogReport += new LogReportEventHandler(Live_LogReport);
                        OpenLiveConnection(ref cIsConnected,i);
                    }
                }
            }
            // cIsConnected becomes true only when Connect succeeded, so this reports false for
            // every other outcome.
            _logLiveOnline = cIsConnected;
            _main.CrossThreadChangeLiveConnection(_logLiveOnline);
        }

        /// <summary>
        /// Removing the handler before adding it keeps a single subscription when this runs again
        /// for the same port on a restart.
        /// </summary>
        private void OpenDownloadLive()
        {
            bool cIsConnected = false;
            oldest = null;
            newest = null;
            _poort.LogReport -= new LogReportEventHandler(Live_LogReport);
            _poort.LogReport += new LogReportEventHandler(Live_LogReport);
            OpenLiveConnection(ref cIsConnected);
            _logLiveOnline = cIsConnected;
            _main.CrossThreadChangeLiveConnection(_logLiveOnline);
        }

        /// <summary>
        /// On a successful Connect this blocks, polling mActivated once a second with no time
        /// limit, then sends FunctionLog and SaveLogNow, marks the connection and starts a
        /// keep-alive thread for slot i. When Connect fails, isConnected keeps the value the caller
        /// passed in.
        /// </summary>
        private void OpenLiveConnection(ref bool isConnected,int i)
        {
            if (_poorten[i].Connect())
            {
                while (!_poorten[i].mActivated)
                {
                    Thread.Sleep(1000);
                }
                _poorten[i].FunctionLog(255, 255);
                _poorten[i].SaveLogNow();
                isConnected = true;
                try
                {
                    // Each connection replaces the stored keep-alive thread, so StopDownloadLive
                    // aborts only the newest one; earlier ones end when their loop sees the
                    // cleared flag.
                    _thrKeepAlive = new Thread(new ParameterizedThreadStart(KeepLiveConnectionAlive));
                    _thrKeepAlive.Name = "Keep Live-Connection Alive Thread";
                    _thrKeepAlive.Start(i);
                }
                catch (Exception e) { 
                    
                }
            }
            else
                if (!isConnected) isConnected = false;
        }

        /// <summary>
        /// Same sequence as the indexed version for the constructor's port, but no keep-alive
        /// thread is started.
        /// </summary>
        private void OpenLiveConnection(ref bool isConnected)
        {
            if (_poort.Connect())
            {
                while (!_poort.mActivated)
                {
                    Thread.Sleep(1000);
                }
                _poort.FunctionLog(255, 255);
                _poort.SaveLogNow();
                isConnected = true;
            }
            else
                if (!isConnected) isConnected = false;
        }

        /// <summary>
        /// Pings slot i every ten seconds; since the flag is checked only after each ping, one more
        /// KeepAlive call can follow a stop before the loop exits.
        /// </summary>
        private void KeepLiveConnectionAlive(object obj)
        {
            int i = (int)obj;
            while (_bDownloadLiveKeepAlive)
            {
                System.Threading.Thread.Sleep(10000);
                _poorten[i].KeepAlive();
            }
            Console.WriteLine("Keep Alive thread has stopped");
        }

        /// <summary>
        /// Turns the raw characters of one report into a Log and hands it to the view while the
        /// live connection is marked online; with a filter collection only logs it accepts are
        /// passed on. Live rows are not counted against _logsLimit here.
        /// </summary>
        private void Live_LogReport(char[] data)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in data)
                sb.Append(c);
            Console.WriteLine(sb.ToString());
            // The report is parsed and echoed to the console even when it is then dropped because
            // the connection is marked offline.
            Log log = new Log(sb.ToString(), _doipTable);
            
            if (_logLiveOnline)
            {
                if (_filterCollection != null)
                {
                    if (_filterCollection.IsLogValidToFilterCollection(log))
                        _main.CrossThreadAddLog(log,false);
                }
                else
                {
                    _main.CrossThreadAddLog(log,false);
                }
            }
        }
        /* ---------- END DOWNLOAD LIVE -----------*/

        /* --------- RESTART DOWNLOAD LIVE ------------*/
        public void RestartDownloadLive(int index)
        {
            // Reconnects each stored port that is not activated, on the calling thread, so this
            // call waits for Connect and activation. Only when no stored port needed it does it
            // start a new connection on index. Example: slots 0 and 3 hold ports and slot 3 is
            // inactive, so only slot 3 is rebuilt and index is ignored.
            bool b_HasRestart = false;
            for (int i = 0; i < _poorten.Length; i++)
            {
                if (_poorten[i] != null && !_poorten[i].mActivated)
                {
                    // OpenDownloadLive builds a new port from centrales.Values[i] rather than
                    // reopening the old object.
                    OpenDownloadLive(i);
                    b_HasRestart = true;
                    _main.CrossThreadChangeLiveConnection(_logLiveOnline);
                }
            }
            if (!b_HasRestart)
            {
                StartDownloadLive(index);
            }
        }

        /// <summary>
        /// Restarts the constructor's port only when it exists and is not activated, again on the
        /// calling thread.
        /// </summary>
        public void RestartDownloadLive()
        {
            if (_poort != null && !_poort.mActivated)
            {
                OpenDownloadLive();
                _main.CrossThreadChangeLiveConnection(_logLiveOnline);
            }
        }

        public void StopDownloadLive()
        {
            // Clearing _logLiveOnline first makes Live_LogReport drop reports that arrive while
            // the ports close, and clearing the keep-alive flag ends the ping loops.
            _logLiveOnline = false;
            _bDownloadLiveKeepAlive = false;
            // Every port is closed, the constructor's port too, also one still waiting for
            // activation; exceptions from closing are swallowed so the remaining ports still get
            // closed.
            foreach (Tds_Port poort in new List<Tds_Port>(_poorten) { _poort })
            {
                if (poort != null)
                {
                    try
                    {
                        poort.Close();
                    }
                    catch (Exception e)
                    {
                    }
                }
            }
            // The live thread may still be waiting in the activation loop of OpenLiveConnection;
            // aborting it ends that wait.
            if (_thrDownloadLive != null)
            {
                _thrDownloadLive.Abort();
                _thrDownloadLive = null;
            }
            if (_thrKeepAlive != null)
            {
                _thrKeepAlive.Abort();
                _thrKeepAlive = null;
            }
            // The view is told the connection is off after everything is closed.
            _main.CrossThreadChangeLiveConnection(_logLiveOnline);
        }
        /* ---------- END DOWNLOAD LIVE -----------*/

        /* --------- START DOWNLOAD CENTRAL ------------*/
        public void StartDownloadCentralLogs(int centraleIndex)
        {
            // Central download for the central at this position in _doipTable.centrales; the
            // position is resolved on the download thread.
            _bDownloadCentralKeepAlive = true;
            _lastLoaded = LoadType.Central;
            _main.CrossThreadUpdateGUI(_lastLoaded); // update GUI
            _thrDownloadCentral = new Thread(new ParameterizedThreadStart(OpenDownloadCentral));
            try
            {
                _thrDownloadCentral.Name = "Download Central Thread";
            }
            catch (Exception e)
            {

            }
            _thrDownloadCentral.Start(centraleIndex);
        }

        /// <summary>
        /// Same download for a given central; this path also sets the view's header to the
        /// central's name.
        /// </summary>
        public void StartDownloadCentralLogs(CentralUnit cc)
        {
            _bDownloadCentralKeepAlive = true;
            _lastLoaded = LoadType.Central;
            _main.CrossThreadUpdateGUI(_lastLoaded); // update GUI
            _thrDownloadCentral = new Thread(new ParameterizedThreadStart(OpenDownloadCentral));
            try
            {
            _thrDownloadCentral.Name = "Download Central Thread";
            }
            catch(Exception e) {
            }
            _thrDownloadCentral.Start(cc);
        }

        private void OpenDownloadCentral(object obj)
        {
            CentralUnit c;
            if (obj is int)
            {
                int index = (int)obj;
                if (index > -1)
                {
                    for (int i = 0; i < _doipTable.centrales.Count; i++)
                    {
                        if (index == i)
                        {
                            CentralUnit cc = _doipTable.centrales.Values[i];
                            string basehttp = cc.mIpAdres;
                            if (!basehttp.StartsWith("http://")) basehttp = "http://" + basehttp;
                            basehttp += ":" + (cc.mPortNr + 4);
                            _main.CrossThreadChangeStatusText(string.Format("Connection made with central {0}", cc.mSerialNr), 0); // update status scherm
                            // Local store: a folder named after the serial number under LOGS in
                            // CommonApplicationData, created on first use.
                            DirectoryInfo di = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TELETASK/LOGS/" + cc.mSerialNr));
                            if (!di.Exists)
                                di.Create();
                            // CheckDiskSpace waits for this temp subfolder to be empty before
                            // deleting old months.
                            if (!Directory.Exists(di.FullName + "\\temp"))
                                di.CreateSubdirectory("temp");
                            _centralPath = di.FullName;
                            oldest = null;
                            newest = null;
                            LogToday(basehttp, di);
                            // Stop check between today and the earlier days; break leaves the
                            // search loop, which has no other match after this position anyway.
                            if (!_bDownloadCentralKeepAlive)
                                break;
                            LogPrevious(basehttp, di);
                        }
                    }
                }
            }
            else
                if (obj is CentralUnit)
            {
                // View must be a LogWorkerView here, or the as-cast gives null and setting Header
                // throws on the download thread.
                c = obj as CentralUnit;
                (View as LogWorkerView).Header = c.mName;
                string basehttp = c.mIpAdres;
                if (!basehttp.StartsWith("http://")) basehttp = "http://" + basehttp;
                basehttp += ":" + (c.mPortNr + 4);
                Console.WriteLine("Vlak voor 'connection made with central op toolstrip'");
                _main.CrossThreadChangeStatusText(string.Format("Connection made with central {0}", c.mSerialNr), 0); // update status scherm
                DirectoryInfo di = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TELETASK/LOGS/" + c.mSerialNr));
                if (!di.Exists)
                    di.Create();
                if (!Directory.Exists(di.FullName + "\\temp"))
                    di.CreateSubdirectory("temp");
                _centralPath = di.FullName;
                LogToday(basehttp, di);
                if (!_bDownloadCentralKeepAlive)
                    return;
                LogPrevious(basehttp, di);
            }
        }

        /// <summary>
        /// Paging reloads from the saved local folder, not from the central; nothing happens until
        /// a central download has set _centralPath.
        /// </summary>
        private void OpenDownloadCentralPaged(bool goBackward)
        {
            if (_centralPath != null)
            {
                // _centralPath is read when the paging thread runs, not when it is created.
                _thrPaging = new Thread(() => StartPaging(new List<FileSystemInfo> { new DirectoryInfo(_centralPath) }, goBackward));
                try
                {
                    _thrPaging.Name = "Paging thread";
                }
                catch (Exception e)
                {
                }
                _thrPaging.Start();
            }
        }

        /// <summary>
        /// AddTodayFile calls this on the download thread itself, in which case the abort ends that
        /// thread at this point.
        /// </summary>
        public void StopDownloadCentral()
        {
            _bDownloadCentralKeepAlive = false;
            _main.CrossThreadChangeStatusText(string.Format("Loading from central has stopped"), 0);
            if (_thrDownloadCentral != null)
            {
                _thrDownloadCentral.Abort();
                _thrDownloadCentral = null;
            }
        }

        /// <summary>
        /// Fetches the central's templogdir.cgi listing, collects the lines of every listed templog
        /// file, writes them as today.log in the last subfolder GetDirectories returns, and then
        /// loads today's entries from that file. Any exception in these steps leaves one status
        /// message and skips the rest.
        /// </summary>
        private void LogToday(string basehttp, DirectoryInfo di)
        {
            List<string> logsToday = new List<string>();
            try
            {
                _main.CrossThreadChangeStatusText(string.Format("Starting download log today."), 0);
                string html = SendHttpRequest(basehttp + "/cgi-bin/templogdir.cgi");
                ProcessHtmlToday(basehttp, html, ref logsToday);
                System.Threading.Thread.Sleep(500);
                // temp was created just before, so the subfolder list has at least one entry.
                string lastPath = Path.Combine(di.GetDirectories()[di.GetDirectories().Length - 1].FullName, "today.log");
                File.WriteAllLines(lastPath, logsToday.ToArray());
                _main.CrossThreadChangeStatusText(string.Format("Log today has been saved to {0}", lastPath), 0);
                System.Threading.Thread.Sleep(500);
                AddTodayFile(lastPath);
            }
            catch (Exception)
            {
                _main.CrossThreadChangeStatusText(string.Format("Failed to read log files for today."), 0);
            }
        }

        /// <summary>
        /// Scans the listing line by line: lines starting with "&lt;" or blank are echoed and
        /// skipped. A line starting with "/" that splits into exactly four parts, the fourth being
        /// "templog:", turns on collecting, and the next "/" line ends the scan. While collecting,
        /// the second space-separated token of each other line is taken as a file name under
        /// /gui_data/templog/. Example: "/a/b/c/templog:" splits into a, b, c and "templog:", so
        /// collecting starts.
        /// </summary>
        private void ProcessHtmlToday(string basehttp, string html, ref List<string> logsToday)
        {
            string[] lines = html.Split('\n');
            bool logsLoaded = false;

            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                if (!_bDownloadCentralKeepAlive)
                    return;
                if (line.Trim().StartsWith("<") || line.Trim().Equals("")) // irrelevant
                    Console.WriteLine(line);
                else
                    if (line.StartsWith("/"))
                    {
                        if (logsLoaded)
                            return;
                        string[] split = line.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                        if (split.Length == 4 && split[3].Equals("templog:"))
                            logsLoaded = true;
                    }
                    else
                        if (logsLoaded)
                        {
                            // A collecting line with a single token throws here, which LogToday
                            // turns into its failure message.
                            string url = basehttp + "/gui_data/templog/" + line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1];
                            logsToday.AddRange(GetLogsToday(url));
                        }
                Console.WriteLine(i * 100 / lines.Length);
                _main.CrossThreadChangeStatusText("Processing log today.", i * 100 / lines.Length);
            }
        }

        /// <summary>
        /// DownloadDataSync gives null on failure, GetLinesFromBuffer then throws on the null
        /// buffer, and the catch turns that into an empty list, so a failed file adds no lines.
        /// </summary>
        private List<string> GetLogsToday(string url)
        {
            try
            {
                byte[] buffer = DownloadDataSync(url);
                return GetLinesFromBuffer(buffer);
            }
            catch (Exception)
            {
            }
            return new List<string>();
        }

        /// <summary>
        /// Loads only today's entries from the saved file, newest first, applies this worker's
        /// filter, and stops the central download once the row limit is reached.
        /// </summary>
        private void AddTodayFile(string path)
        {
            _main.CrossThreadChangeStatusText(string.Format("Adding log from file {0}", path), 0);
            List<Log> lstlog = GetLogsFromFile(path, true);
            // CanAddLogToList reads the filter from LogLoader's static _filterColl, so it has to
            // be assigned before FindAll runs.
            LogLoader._filterColl = this.FilterCollection;
            _main.CrossThreadAddList(lstlog.FindAll(LogLoader.CanAddLogToList));
            if(LimitReached()){
                StopDownloadCentral();
            }
        }

        /// <summary>
        /// True while the shown rows are below the limit.
        /// </summary>
        private bool CheckTodayLog(Log log)
        {
            if (_lstLogs.Count >= _logsLimit)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Continues from the last day recorded in dates.log, lists the newer days on the central
        /// and downloads each of them. If the listing or the date file fails, the catch shows one
        /// message and AddPreviousFiles is not reached.
        /// </summary>
        private void LogPrevious(string basehttp, DirectoryInfo di)
        {
            try
            {
                DateTime firstLogDate = FindRecentDate(di);
                List<DateTime> newerDates = RetrieveNewerDates(basehttp, firstLogDate);
                Thread.Sleep(500);
                RunThroughDates(basehttp, newerDates, di);
            }
            catch (Exception)
            {
                _main.CrossThreadChangeStatusText(string.Format("Failed to get list of log files."), 0);
            }
        }

        /// <summary>
        /// Keeps the fixed default date from the code when dates.log is missing or malformed, so
        /// every listed day except today counts as newer.
        /// </summary>
        private DateTime FindRecentDate(DirectoryInfo di)
        {
            DateTime firstLogDate = new DateTime(2001, 1, 1);
            _main.CrossThreadChangeStatusText(string.Format("Retrieving most recent date of log files."), 0);
            GetFirstDateFromDatesFile(ref firstLogDate, di);
            _main.CrossThreadChangeStatusText(string.Format("Most recent log file dates from {0}.", firstLogDate.ToShortDateString()), 0);
            return firstLogDate;
        }

        /// <summary>
        /// Accepts only the four-line shape WriteLastLogDate writes: "TT", an integer,
        /// year-month-day, "TT". Any other shape leaves the default; a right shape with unparsable
        /// numbers throws to LogPrevious.
        /// </summary>
        private void GetFirstDateFromDatesFile(ref DateTime firstLogDate, DirectoryInfo di)
        {
            if (File.Exists(Path.Combine(di.FullName, "dates.log")))
            {
                string[] datesData = File.ReadAllLines(Path.Combine(di.FullName, "dates.log"));
                if (datesData.Length == 4 && datesData[0] == "TT" && datesData[3] == "TT")
                {
                    int id = Int32.Parse(datesData[1]);
                    string[] dt = datesData[2].Split(new char[] { '-' });
                    // Example: "2015-03-05" splits into 2015, 03 and 05 for year, month and day.
                    firstLogDate = new DateTime(int.Parse(dt[0]), int.Parse(dt[1]), int.Parse(dt[2]));
                }
            }
        }

        private List<DateTime> RetrieveNewerDates(string basehttp, DateTime firstLogDate)
        {
            _main.CrossThreadChangeStatusText(string.Format("Starting download of log files."), 0);
            // A failed request reaches LogPrevious, which reports it on the status line.
            string html = SendHttpRequest(basehttp + "/cgi-bin/logdir.cgi");
            return ProcessHtmlLog(basehttp, html, firstLogDate);
        }

        /// <summary>
        /// <HTML><HEAD><TITLE>gui_data/logs</TITLE></HEAD>
        /// <BODY><H3>gui_data/logs</H3>
        /// 
        /// <PRE><A HREF="JavaScript:parent.location.href = '/'">[Up to /]</A><A HREF="JavaScript:parent.location.href = '/'">[Top-level directory]</A><P></PRE>
        /// <PRE><A HREF="/gui_data/logs/2012/">               2012/</A>           02-Feb-2012 09:00    -   <P> </PRE>
        /// <PRE><A HREF="/gui_data/logs/2013/">               2013/</A>           07-Mar-2013 09:00    -   <P> </PRE>
        /// <PRE><A HREF="/gui_data/logs/2014/">               2014/</A>           29-Oct-2014 10:39    -   <P> </PRE>
        /// <PRE><A HREF="/gui_data/logs/2015/">               2015/</A>           07-Apr-2015 10:53    -   <P> </PRE>
        /// <PRE><A HREF="/gui_data/logs/2015/07/">            07/</A>             07-Apr-2015 10:52    -   <P> </PRE>
        /// <PRE>                              <A HREF="javascript:void(0);" onClick="popUpDialog('/gui_data/logs/2015/07/delete_me','yes','Delete file?')">doip-26.log</A>     03-Aug-2015 08:56    ?   <P></PRE>
        /// </BODY></HTML>
        /// 
        /// </summary>
        /// <param name="basehttp"></param>
        /// <param name="html"></param>
        /// <param name="firstLogDate"></param>
        /// <returns></returns>
        private List<DateTime> ProcessHtmlLog(string basehttp, string html, DateTime firstLogDate)
        {
            // Skips lines starting with "<" or blank; a line starting with "/" sets the current
            // year and month, and any other line is read as a day entry only while a year is set.
            // Each line runs in its own try, so a malformed line is echoed to the console and
            // skipped without ending the scan.
            List<DateTime> dt = new List<DateTime>();
            string[] lines = html.Split('\n');

            int temporaryYear = 0;
            int temporaryMonth = 0;
            for (int i = 0; i < lines.Length; i++)
            {
                try
                {
                    Console.WriteLine(lines[i]);
                    if (lines[i].Trim().StartsWith("<") || lines[i].Trim().Equals("")) // irrelevant
                        continue;
                    if (lines[i].StartsWith("/"))
                        ProcessHtmlSlash(lines[i], ref temporaryYear, ref temporaryMonth);
                    else
                        if (temporaryYear != 0)
                            ProcessHtmlData(lines[i], ref temporaryYear, ref temporaryMonth, ref dt, firstLogDate);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                _main.CrossThreadChangeStatusText(string.Format("Processing dates of log files."), i * 100 / lines.Length);
            }
            return dt;
        }

        /// <summary>
        /// Splits on "/" without empty parts; exactly five parts give the year from the fourth and
        /// the month from the first two characters of the fifth. Example: "/a/b/c/&lt;year&gt;/07:"
        /// gives month 7. Any other count resets both to 0, which ignores day lines until the next
        /// valid header.
        /// </summary>
        private void ProcessHtmlSlash(string line, ref int year, ref int month)
        {
            string[] split = line.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length == 5)
            {
                year = int.Parse(split[3]);
                month = int.Parse(split[4].Remove(2));
            }
            else
            {
                year = 0;
                month = 0;
            }
        }

        /// <summary>
        /// Takes the second space-separated token, strips "doip-" and ".log" and reads the rest as
        /// the day, so "doip-26.log" gives day 26. Only days strictly after firstLogDate are kept,
        /// so the day stored in dates.log is not fetched again.
        /// </summary>
        private void ProcessHtmlData(string line, ref int year, ref int month, ref List<DateTime> newerDates, DateTime firstLogDate)
        {
            string dayString = line.Trim().Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries)[1];
            dayString = dayString.Replace("doip-", "");
            dayString = dayString.Replace(".log", "");
            int day = int.Parse(dayString);
            DateTime logDate = new DateTime(year, month, day);
            // Today is left out because that day is handled by the templog download; the days keep
            // the listing's order, oldest first.
            if (logDate.CompareTo(firstLogDate) > 0 && logDate.CompareTo(DateTime.Now.Date) != 0)
                newerDates.Add(logDate);
        }

        /// <summary>
        /// dates.log is rewritten after each saved day, so the next run continues from the last day
        /// processed. The stop flag is checked both before and after each day, and a day that
        /// failed ends the run, so that dates.log is not advanced past a day that was not saved.
        /// </summary>
        private void RunThroughDates(string basehttp, List<DateTime> newerDates, DirectoryInfo di)
        {
           // Progress after a saved day is its position times 100 divided by the number of days,
           // so with four days the bar shows 0, 25, 50 and 75.
           _main.CrossThreadChangeStatusText(string.Format("Processing log files."), 0);
            foreach (DateTime dt in newerDates)
            {
                if (!_bDownloadCentralKeepAlive)
                    break;
                if (!RunThroughLog(dt, basehttp, di) || !_bDownloadCentralKeepAlive)
                    break;
                WriteLastLogDate(dt, di);
                _main.CrossThreadChangeStatusText("", newerDates.IndexOf(dt) * 100 / newerDates.Count);
                System.Threading.Thread.Sleep(1000);
            }
            // Runs after a stop or a failed day too, so whatever was saved so far is still loaded.
            AddPreviousFiles(di);
        }

        /// <summary>
        /// The remote path and the local path use the same year/month/doip-dd.log layout. Example:
        /// 5 March 2015 maps to gui_data/logs/2015/03/doip-05.log on the central and
        /// 2015/03/doip-05.log locally. Returns false when the day was not saved.
        /// </summary>
        private bool RunThroughLog(DateTime dt, string basehttp, DirectoryInfo di)
        {
            try
            {
                _main.CrossThreadChangeStatusText(string.Format("Processing log from {0}.", dt.ToShortDateString()), -1);
                string url = basehttp + "/gui_data/logs/{0}/{1}/doip-{2}{3}";
                url = string.Format(url, dt.Year, dt.Month.ToString("00"), dt.Day.ToString("00"), ".log");
                // A day that was not received is null and fails below, so no file is saved.
                List<string> text = GetLogData(dt, url, di,basehttp);    
                string basepath = di.FullName + "/{0}/{1}/doip-{2}{3}";
                string path = string.Format(basepath, dt.Year, dt.Month.ToString("00"), dt.Day.ToString("00"), ".log");
                // WriteAllLines replaces a file already saved for the same day.
                File.WriteAllLines(path, text.ToArray());
                _main.CrossThreadChangeStatusText(string.Format("Log has been saved to {0}",path), -1);
                System.Threading.Thread.Sleep(500);
                return true;
            }
            catch (Exception ex)
            {
                _main.CrossThreadChangeStatusText(string.Format("Failed to receive log for {0}", dt.ToShortDateString()), -1);
                Console.WriteLine("Failed to receive log file for: " + basehttp + ", date = " + dt.ToShortDateString());
                return false;
            }
        }

        /// <summary>
        /// Before saving, makes room on disk and creates the year/month folder that RunThroughLog
        /// writes into. Returns null when nothing was received.
        /// </summary>
        private List<string> GetLogData(DateTime dt, string url, DirectoryInfo di, string basehttp )
        {
            // A null buffer comes from a failed download and leads to the null return below.
            try
            {
                byte[] buffer = DownloadDataSync(url);
                if (buffer != null)
                {
                    // The download size is passed on so CheckDiskSpace can compare free space
                    // against it.
                    CheckDiskSpace(buffer.LongLength, di);
                    string path = string.Format("{0}/{1}/{2}", di.FullName, dt.Year, dt.Month.ToString("00"));
                    if (!Directory.Exists(path))
                        Directory.CreateDirectory(path);
                    return GetLinesFromBuffer(buffer);
                }
                Console.WriteLine("No log data received for : " + basehttp + ", date = " + dt.ToShortDateString());
            }
            catch (Exception e)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns the whole response body as text; any failure goes to the caller, where LogToday
        /// and LogPrevious turn it into a status message.
        /// </summary>
        private string SendHttpRequest(string url)
        {
            HttpWebRequest obrReq;
            HttpWebResponse obrResp;
            StreamReader obrSR;
            try
            {
                obrReq = (HttpWebRequest)WebRequest.Create(url);
                // A WebProxy without an address sends the request directly, not through a system
                // proxy.
                obrReq.Proxy = new WebProxy();
                using (obrResp = (HttpWebResponse)obrReq.GetResponse())
                {
                    obrSR = new StreamReader(obrResp.GetResponseStream());
                    return obrSR.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Splits the bytes into lines with StreamReader's default decoding and drops empty and
        /// whitespace-only lines, keeping other lines as they are. Example: "a", "", " b" gives "a"
        /// and " b". A null buffer throws from MemoryStream.
        /// </summary>
        private List<string> GetLinesFromBuffer(byte[] buffer)
        {
            List<string> lines = new List<string>();
            MemoryStream ms = new MemoryStream(buffer);
            StreamReader sr = new StreamReader(ms);
            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                if (line != null && !line.Trim().Equals(""))
                    lines.Add(line);
            }
            return lines;
        }

        /// <summary>
        /// Acts only when free space on the drive is below 100 times the incoming size; example: a
        /// 2 MB download needs 200 MB free. It then waits for temp to be empty and removes the
        /// oldest month: smallest numeric year folder, smallest numeric month in it, trimming
        /// device files to entries from the following month on. One month goes per call, and every
        /// exception is swallowed so the download goes on.
        /// </summary>
        private void CheckDiskSpace(long size, DirectoryInfo di)
        {
            try
            {
                DriveInfo drive = new DriveInfo(di.Root.FullName);
                long freeSpace = drive.TotalFreeSpace;
                if (freeSpace < 100 * size)
                {
                    // Polls every half second until temp has no files; the stop flag is checked
                    // only when the sleep is interrupted.
                    while (Directory.GetFiles(di.FullName + "\\temp").Length > 0)
                    {
                        try
                        {
                            Thread.Sleep(500);
                        }
                        catch (ThreadInterruptedException e)
                        {
                            if (!_bDownloadCentralKeepAlive)
                                break;
                        }
                    }
                    // alle bestanden zijn verdwenen kunnen wij met een gerust hart processen
                    DateTime endDate;
                    // Folders such as temp or devices do not parse as numbers and are never picked
                    // here.
                    int year = GetEldestDirectory(di.FullName);
                    if (year != Int32.MaxValue)
                    {
                        int month = GetEldestDirectory(di.FullName + "\\" + year);
                        if (month != Int32.MaxValue)
                        {
                            // Month 12 rolls over: month 12 of year Y gives the first day of
                            // January of Y + 1, month 11 gives the first day of month 12 of Y.
                            if (month == 12)
                                endDate = new DateTime(year + 1, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                            else
                                endDate = new DateTime(year, month + 1, 1, 0, 0, 0, DateTimeKind.Utc);
                        }
                        else
                        {
                            // A year folder without month folders is deleted without recursion,
                            // and the check runs again for the next oldest year.
                            Directory.Delete(di.FullName + "\\" + year);
                            CheckDiskSpace(size, di);
                            return;
                        }
                        // Device files are trimmed before the month folder goes; a missing devices
                        // folder throws, which ends the check without deleting the month.
                        DeleteOlderFromLog(endDate, di.FullName + "\\devices");
                        Directory.Delete(di.FullName + "\\" + year + "\\" + month.ToString("00"), true);
                        // After month 12 the whole year folder is removed as well.
                        if (month == 12)
                            Directory.Delete(di.FullName + "\\" + year, true);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Returns the smallest integer folder name below parentDir, skipping names that do not
        /// parse; Int32.MaxValue means none was found. Example: "03", "11" and "temp" give 3.
        /// </summary>
        private int GetEldestDirectory(string parentDir)
        {
            string[] dirs = Directory.GetDirectories(parentDir);
            int result = Int32.MaxValue;
            foreach (string dir in dirs)
            {
                try
                {
                    DirectoryInfo di = new DirectoryInfo(dir);
                    int currentDir = Int32.Parse(di.Name);
                    if (currentDir < result)
                        result = currentDir;
                }
                catch (Exception e)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Walks subfolders first, then rewrites each file keeping only lines whose first ';'
        /// field, read as milliseconds since the Unix epoch, is at or after startDate. Example: a
        /// first field of 86400000 is one day after init. A line that does not parse throws,
        /// leaving that file as it was, since the delete comes only after reading.
        /// </summary>
        private void DeleteOlderFromLog(DateTime startDate, string path)
        {
            DateTime init = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            string[] dirs = Directory.GetDirectories(path);
            foreach (string dir in dirs)
            {
                DeleteOlderFromLog(startDate, dir);
            }

            string[] files = Directory.GetFiles(path);
            foreach (string file in files)
            {
                List<string> temp = new List<string>();
                string[] lines = File.ReadAllLines(file);

                for (int i = 0; i < lines.Length; i++)
                {
                    DateTime time = init.AddMilliseconds(long.Parse(lines[i].Split(new char[] { ';' })[0]));
                    if (time.CompareTo(startDate) >= 0)
                        temp.Add(lines[i]);
                }

                // The file is deleted and written anew, so a file with no remaining lines ends up
                // empty.
                File.Delete(file);
                System.Threading.Thread.Sleep(500);
                File.WriteAllLines(file, temp.ToArray());
            }
        }

        /// <summary>
        /// Writes the four-line form GetFirstDateFromDatesFile reads, with month and day padded to
        /// two digits. A failed write is ignored, so the next run fetches that day again.
        /// </summary>
        private void WriteLastLogDate(DateTime fd, DirectoryInfo di)
        {
            try
            {
                string[] datesData = new string[4];
                datesData[0] = "TT";
                datesData[1] = "1";
                datesData[2] = fd.Year + "-" + fd.Month.ToString("00") + "-" + fd.Day.ToString("00");
                datesData[3] = "TT";
                File.WriteAllLines(Path.Combine(di.FullName, "dates.log"), datesData);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// AddTempLogs receives the batches, which caps them against the row limit as they arrive.
        /// </summary>
        private void AddPreviousFiles(DirectoryInfo di)
        {
            LogLoader.Load(_main.LogsLoadingProgressCallback, AddTempLogs, _doipTable, _logsLimit, new List<FileSystemInfo> { di }, _filterCollection);
        }

        /// <summary>
        /// Caps the batch so that the grid holds at most the limit. Example: limit 10000, 9000
        /// already shown and 12000 incoming keeps the first 1000. If the grid is already full, the
        /// download is stopped instead.
        /// </summary>
        private void AddTempLogs(List<Log> logs)
        {
            // Example: limit 100, 95 rows shown and 10 incoming gives RemoveRange(5, 5), keeping
            // the first 5.
            if (_lstLogs.Count + logs.Count > _logsLimit)
            {
                if (_lstLogs.Count >=  _logsLimit)
                {
                    StopDownloadCentral();
                }
                else
                {
                    if (_lstLogs.Count + logs.Count > _logsLimit)
                        logs.RemoveRange(_logsLimit - _lstLogs.Count, logs.Count - (_logsLimit - _lstLogs.Count));
                    else
                        logs.RemoveRange(_logsLimit, logs.Count - _logsLimit);
                }
            }
            _main.CrossThreadAddList(logs);
        }

        /// <summary>
        /// True once the shown rows reach the limit.
        /// </summary>
        private bool LimitReached()
        {
            return _lstLogs.Count >= _logsLimit;
        }

        /// <summary>
        /// Reads up to the limit from one file. Without the today check the list is just reversed;
        /// with it, only entries dated today are kept, sorted by Ticks newest first. Any exception
        /// gives an empty list.
        /// </summary>
        private List<Log> GetLogsFromFile(string path, bool checkDatesWithToday)
        {
            try
            {
                List<Log> temp = LogLoader.OpenLog(path, _doipTable, _logsLimit);
                if (!checkDatesWithToday)
                {
                    temp.Reverse();
                    return temp;
                }
                List<Log> todayLogs = new List<Log>();
                foreach (Log log in temp)
                {
                    // Matching both day of year and year is the same as matching today's calendar
                    // date.
                    if (log.Time.DateTime.DayOfYear == DateTime.Now.DayOfYear && log.Time.DateTime.Year == DateTime.Now.Year) // check if date is today
                        todayLogs.Add(log);
                }
                todayLogs.Sort(delegate(Log x, Log y)
                {
                    return y.Ticks.CompareTo(x.Ticks);
                });
                return todayLogs;
            }
            catch (Exception e)
            {
                return new List<Log>();
            }
        }

        /// <summary>
        /// The completion handler stores the result in the shared array field and sets
        /// mCurrentLogFileReceived; this method then takes that array and resets the field to null
        /// so the next call starts empty.
        /// </summary>
        private byte[] DownloadDataAsync(string url)
        {
            mCurrentLogFileReceived = false;
            WebClient wc = new WebClient();
            wc.DownloadDataCompleted += mWebClient_DownloadDataCompleted;
            Uri uri = new Uri(url);
            wc.DownloadDataAsync(uri);
            while (!mCurrentLogFileReceived)
            {
                try
                {
                    Thread.Sleep(500);
                }
                catch (ThreadInterruptedException e)
                {
                    Console.WriteLine(e.Message);
                }
                if (_bDownloadCentralKeepAlive)
                {
                    wc.CancelAsync();
                    break;
                }
            }
            byte[] image = mTotaalOverbodigeArrayWareHetNietDatDeSynchroneDownloadDataNietTeStoppenIs;
            mTotaalOverbodigeArrayWareHetNietDatDeSynchroneDownloadDataNietTeStoppenIs = null;
            return image;
        }

        /// <summary>
        /// A cancelled download leaves the flag false and the field unchanged. Otherwise reading
        /// e.Result throws when the download failed, which stores null, and the flag is set in both
        /// cases.
        /// </summary>
        private void mWebClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
            }
            else
            {
                try
                {
                    this.mTotaalOverbodigeArrayWareHetNietDatDeSynchroneDownloadDataNietTeStoppenIs = e.Result;
                }
                catch (Exception ec)
                {
                mTotaalOverbodigeArrayWareHetNietDatDeSynchroneDownloadDataNietTeStoppenIs = null;
                }
                mCurrentLogFileReceived = true;
            }
        }

        /// <summary>
        /// Bypasses the HTTP cache so that a file the central keeps writing to is always fetched
        /// fresh. Any failure returns null, so callers can tell it from an empty log.
        /// </summary>
        private byte[] DownloadDataSync(string url)
        {
            try
            {
                mCurrentLogFileReceived = false;
                WebClient wc = new WebClient();
                wc.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                Uri uri = new Uri(url);
                byte[] data = wc.DownloadData(uri);
                wc.Dispose();
                return data;
            }
            catch (Exception e)
            {
            }
            return null;
        }

        /* --------- END DOWNLOAD CENTRAL ------------*/

        /* --------- START DOWNLOAD FILES ------------*/
        public void StartDownloadFiles()
        {
            // The file dialog runs on the calling thread; the worker thread starts only after OK,
            // with the chosen paths. Cancelling reports through the progress callback.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "PROSOFT Logboeken (*.log, *.zip)|*.log;*.zip";
            ofd.Multiselect = true;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                _bDownloadFileKeepAlive = true;
                oldest = null;
                newest = null;
                _lastLoaded = LoadType.File;
                _main.CrossThreadUpdateGUI(_lastLoaded);
                _thrDownloadFiles = new Thread(new ParameterizedThreadStart(OpenDownloadFile));
                try
                {
                    _thrDownloadFiles.Name = "Download Files Thread";
                }
                catch (Exception ex)
                {
                }
                _thrDownloadFiles.Start(ofd.FileNames);
            }
            else
            {
                _main.LogsLoadingProgressCallback(new KeyValuePair<string, int>("Loading files cancelled", 0));
            }
        }

        /// <summary>
        /// Sets the header to the chosen file names, loads them all through LogLoader.Load, trims
        /// to the limit and hands the rows over. StopDownloadFile then aborts this same thread, so
        /// it is the last step.
        /// </summary>
        private void OpenDownloadFile(object obj)
        {
            _files = obj as string[];
            List<FileSystemInfo> lfsi = new List<FileSystemInfo>();
            string foldername = "";
            foreach (string file in _files)
            {
                foldername += new System.IO.FileInfo(file).Name + "\n";
                lfsi.Add(new System.IO.FileInfo(file));
            }
            // Drops the final newline; example: a.log and b.zip give "a.log\nb.zip".
            if (foldername.Length > 0)
                foldername = foldername.Remove(foldername.Length - 1);
            (View as LogWorkerView).Header = foldername;
            List<Log> lstlog = LogLoader.Load(_main.LogsLoadingProgressCallback, _doipTable, _logsLimit, lfsi, _filterCollection);
            // Example: 12000 rows with limit 10000 gives RemoveRange(10000, 2000), keeping the
            // first 10000.
            if (lstlog.Count > _logsLimit)
                lstlog.RemoveRange(_logsLimit, lstlog.Count - _logsLimit);
            _main.CrossThreadAddList(lstlog);
            StopDownloadFile();
        }

        /// <summary>
        /// Rebuilds the file list from _files; nothing happens before a file load has set it.
        /// </summary>
        private void OpenDownloadFilePaged(bool goBackward)
        {
            if (_files != null)
            {
                var lfsi = new List<FileSystemInfo>();
                foreach (string file in _files)
                {
                    lfsi.Add(new System.IO.FileInfo(file));
                }
                _thrPaging = new Thread(() => StartPaging(lfsi, goBackward));
                try
                {
                    _thrPaging.Name = "Paging thread";
                }
                catch (Exception ex)
                {
                }
                _thrPaging.Start();
            }
        }

        public void StopDownloadFile()
        {
            _bDownloadFileKeepAlive = false;
            _main.CrossThreadChangeStatusText(string.Format("Loading from file(s) has stopped"), 0);
            if (_thrDownloadFiles != null)
            {
                _thrDownloadFiles.Abort();
                _thrDownloadFiles = null;
            }
        }
        /* --------- END DOWNLOAD FILES ------------*/

        /* --------- START DOWNLOAD DIRECTORY ------------*/
        public void StartDownloadDirectory()
        {
            // The folder dialog runs on the calling thread; the worker starts only after OK, and
            // cancelling reports through the progress callback.
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = "Kies een in te laden folder";
            fbd.ShowNewFolderButton = false;
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                _bDownloadDirectoryKeepAlive = true;
                _lastLoaded = LoadType.Directory;
                oldest = null;
                newest = null;
                _main.CrossThreadUpdateGUI(_lastLoaded);
                _thrDownloadDirectory = new Thread(new ParameterizedThreadStart(OpenDownloadDirectory));
                try
                {
                    _thrDownloadDirectory.Name = "Download Directory Thread";
                }
                catch (Exception ex)
                {

                }
                _thrDownloadDirectory.Start(fbd.SelectedPath);
            }
            else
            {
                _main.LogsLoadingProgressCallback(new KeyValuePair<string, int>("Loading folder cancelled", 0));
            }
        }

        /// <summary>
        /// Only a folder whose name is exactly nine characters is loaded; any other shows an error
        /// box from this worker thread. Both branches end with StopDownloadDirectory, which aborts
        /// this same thread.
        /// </summary>
        private void OpenDownloadDirectory(object obj)
        {
            _directoryPath = obj as string;
            if (new DirectoryInfo(_directoryPath).Name.Length == 9)
            {
                (View as LogWorkerView).Header = new DirectoryInfo(_directoryPath).Name;
                List<Log> lstlog = LogLoader.Load(_main.LogsLoadingProgressCallback, _doipTable, _logsLimit, new List<FileSystemInfo>() { new DirectoryInfo(_directoryPath) }, _filterCollection);
                if (lstlog.Count > _logsLimit)
                    lstlog.RemoveRange(_logsLimit, lstlog.Count - _logsLimit);
                _main.CrossThreadAddList(lstlog);
            }
            else
            {
                _main.LogsLoadingProgressCallback(new KeyValuePair<string, int>("The chosen folder isn't a valid folder for a central", 0));
                MessageBox.Show("De gekozen folder is geen geldige centrale map.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            StopDownloadDirectory();
        }

        /// <summary>
        /// Applies the same nine-character name check again before paging.
        /// </summary>
        private void OpenDownloadDirectoryPaged(bool goBackward)
        {
            if (_directoryPath != null)
            {
                if (new DirectoryInfo(_directoryPath).Name.Length == 9)
                {
                    _thrPaging = new Thread(() => StartPaging(new List<FileSystemInfo> { new DirectoryInfo(_directoryPath) }, goBackward));
                    try
                    {
                        _thrPaging.Name = "Paging thread";
                    }
                    catch (Exception ex)
                    {
                    }
                    _thrPaging.Start();
                }
                else
                {
                    _main.LogsLoadingProgressCallback(new KeyValuePair<string, int>("The chosen folder isn't a valid folder for a central", 0));
                    MessageBox.Show("De gekozen folder is geen geldige centrale map.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        public void StopDownloadDirectory()
        {
            _bDownloadDirectoryKeepAlive = false;
            _main.CrossThreadChangeStatusText(string.Format("Loading from directory has stopped"), 0);
            if (_thrDownloadDirectory != null)
            {
                _thrDownloadDirectory.Abort();
                _thrDownloadDirectory = null;
            }
        }
        /* --------- END DOWNLOAD DIRECTORY ------------*/

        /* --------- START PAGING ------------*/
        public void StepBackward()
        {
            // The last shown row becomes oldest and the first newest; with no rows the previous
            // bounds stay. Live resets both bounds and does not page; the other sources stop every
            // thread, clear the grid and reload backward.
            if (_lastLoaded != null)
            {
                if (_lstLogs.Count > 0)
                {
                    oldest = _lstLogs[_lstLogs.Count - 1];
                    newest = _lstLogs[0];
                }
                switch (_lastLoaded)
                {
                    case LoadType.Live:
                        oldest = null;
                        newest = null;
                        break;
                    case LoadType.Central:
                        // StopAll also aborts any earlier paging thread before the new one starts.
                        StopAll();
                        _main.CrossThreadClearDatagrid();
                        OpenDownloadCentralPaged(true);
                        break;
                    case LoadType.File:
                        StopAll();
                        _main.CrossThreadClearDatagrid();
                        OpenDownloadFilePaged(true);
                        break;
                    case LoadType.Directory:
                        StopAll();
                        _main.CrossThreadClearDatagrid();
                        OpenDownloadDirectoryPaged(true);
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike StepBackward, this pages only when rows are shown.
        /// </summary>
        public void StepForward()
        {
            if (_lastLoaded != null)
            {
                if (_lstLogs.Count > 0)
                {
                    oldest = _lstLogs[_lstLogs.Count - 1];
                    newest = _lstLogs[0];
                    switch (_lastLoaded)
                    {
                        case LoadType.Live:
                            oldest = null;
                            newest = null;
                            break;
                        case LoadType.Central:
                            StopAll();
                            _main.CrossThreadClearDatagrid();
                            OpenDownloadCentralPaged(false);
                            break;
                        case LoadType.File:
                            StopAll();
                            _main.CrossThreadClearDatagrid();
                            OpenDownloadFilePaged(false);
                            break;
                        case LoadType.Directory:
                            StopAll();
                            _main.CrossThreadClearDatagrid();
                            OpenDownloadDirectoryPaged(false);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Called at the end of StartPaging on the paging thread itself, so the abort ends that
        /// thread; StopAll also calls it.
        /// </summary>
        private void StopPaging()
        {
            _main.CrossThreadChangeStatusText(string.Format("Loading from file(s) has stopped"), 0);
            if (_thrPaging != null)
            {
                _thrPaging.Abort();
                _thrPaging = null;
            }
        }

        /// <summary>
        /// Loads rows between oldest and newest in the given direction, trims to the limit and
        /// hands them over, then ends its own thread through StopPaging.
        /// </summary>
        private void StartPaging(List<FileSystemInfo> lfsi, bool goBackward)
        {
            List<Log> lstlog = LogLoader.LoadPaged(_main.LogsLoadingProgressCallback, _doipTable, _logsLimit, lfsi, oldest, newest, goBackward, _filterCollection);
            if (lstlog.Count > _logsLimit)
                lstlog.RemoveRange(_logsLimit, lstlog.Count - _logsLimit);
            _main.CrossThreadAddList(lstlog);
            StopPaging();
        }
        /* --------- END PAGING ------------*/

        /* --------- START STOP ALL ------------*/
        public void StopAll()
        {
            // Stops live, central, file, folder and paging work in that order; each posts its own
            // status text, so the paging message is the one left showing.
            StopDownloadLive();
            StopDownloadCentral();
            StopDownloadFile();
            StopDownloadDirectory();
            StopPaging();
        }
        /* --------- END STOP ALL ------------*/
    }
}
