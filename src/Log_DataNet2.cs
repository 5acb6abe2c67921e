/*
 * Reads timestamped, semicolon-separated log lines and turns them into Log objects. The lines come
 * from .log files, or from a today.log entry inside .zip archives. LogLoader's public entry points
 * first store the lookup table, the limit, the filter, the paging bounds and the direction in
 * static fields. Folder paths then pass through AddDeviceDirectories (or OpenDeviceFolder, which
 * hands the map back to its caller), AddYearDirectories, AddMonthFiles and AddLogs, giving a
 * sorted map of file path to size plus a TOTAL entry. AddLogData parses those files from the last
 * key to the first, keeps what CanAddLogToList accepts, and reports progress. Since
 * CanAddLogToList reads that static state, filtering depends on the setup done by the entry point
 * that started the load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using be.teletask.nbtfile.doip;

namespace Log_DataNet2
{
    /// <summary>
    /// One parsed log line; CompareTo orders entries by Ticks, and an object that is not a Log
    /// compares as equal (0).
    /// </summary>
    public class Log : IComparable
    {
        private string _logLine;
        /// <summary>
        /// Raw first field of the line, milliseconds since the Unix epoch, kept as a number for
        /// ordering and paging comparisons.
        /// </summary>
        private double _ticks;
        private LogDateTime _datetime;
        /// <summary>
        /// Set by the constructor to one of Log, Error, Info, Warning or Other.
        /// </summary>
        private string _niveau;
        private LogNiveau _logniveau;
        /// <summary>
        /// The five parameters are only filled for L lines whose key character is in
        /// LogNiveau.LogDictionary; otherwise they stay null.
        /// </summary>
        private Object _parameter1;
        private Object _parameter2;
        private Object _parameter3;
        private Object _parameter4;
        private Object _parameter5;

        /// <summary>
        /// Field 0 is the time in milliseconds since the epoch, field 1 the level and field 2 a key
        /// or text. A line with fewer than three fields, or a time that is not an integer, throws,
        /// and ProcessStream then skips that line.
        /// </summary>
        public Log(string sLogLine, DoipTable doip)
        {
            _logLine = sLogLine;
            string[] sLogArray = sLogLine.Split(new char[] { ';' });

            try
            {
                // Example: a first field of 1500 gives the epoch plus 1.5 seconds in UTC, which
                // the next line converts to the machine's local time.
                DateTime datetime = standaard.AddMilliseconds(long.Parse(sLogArray[0]));
                Time = new LogDateTime(datetime.ToLocalTime());
                // The same field is parsed twice; long.Parse runs first, so a fractional or
                // non-numeric value fails there before reaching this line.
                Ticks = Double.Parse(sLogArray[0]);
                

                string niveau = sLogArray[1];
                // Only the exact value L is a structured entry; the other levels are matched by
                // substring in the order below, so a field holding both *ERROR and WARNING becomes
                // Error.
                if (niveau == "L")
                {
                    Niveau = "Log";

                    // The first character of field 2 picks the level definition; an unknown
                    // character leaves Logniveau and all parameters null while Niveau is still
                    // Log, and an empty field 2 throws.
                    if (LogNiveau.LogDictionary.ContainsKey(sLogArray[2].ToCharArray()[0]))
                    {
                        Logniveau = LogNiveau.LogDictionary[sLogArray[2].ToCharArray()[0]];
                        // The level definition turns the split fields into parameter objects using
                        // the lookup table; the returned array must hold at least five items or
                        // the indexing below throws.
                        Object[] objArray = Logniveau.GetParameterConverted(sLogArray, doip);
                        Parameter1 = objArray[0];
                        Parameter2 = objArray[1];
                        Parameter3 = objArray[2];
                        Parameter4 = objArray[3];
                        Parameter5 = objArray[4];
                    }
                }
                else if (niveau.Contains("*ERROR"))
                {
                    Niveau = "Error";
                    // Each non-L branch builds a new LogNiveau from a fixed code character, '1' to
                    // '4' by branch, and the whole text of field 2.
                    Logniveau = new LogNiveau('1', sLogArray[2]);
                }
                else if (niveau.Contains("Inf"))
                {
                    Niveau = "Info";
                    Logniveau = new LogNiveau('2', sLogArray[2]);
                }
                else if (niveau.Contains("WARNING"))
                {
                    Niveau = "Warning";
                    Logniveau = new LogNiveau('3', sLogArray[2]);
                }
                else
                {
                    Niveau = "Other";
                    Logniveau = new LogNiveau('4', sLogArray[2]);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fields 3 and 4 are split on commas: three parts become a Device resolved through the
        /// lookup table, a single part is kept as a string, and any other count leaves that
        /// parameter unchanged.
        /// </summary>
        private void WriteParameters(string[] logArray, DoipTable doip)
        {
            if (logArray.Length >= 4)
            {
                string[] tempArray = logArray[3].Split(new char[] { ',' } );
                if (tempArray.Length == 3)
                {
                    Parameter1 = new Device(tempArray, doip);
                }
                else if (tempArray.Length == 1)
                {
                    Parameter1 = tempArray[0];
                }

                if (logArray.Length >= 5)
                {
                    tempArray = logArray[4].Split(new char[] { ',' });
                    if (tempArray.Length == 3)
                    {
                        Parameter2 = new Device(tempArray, doip);
                    }
                    else if (tempArray.Length == 1)
                    {
                        Parameter2 = tempArray[0];
                    }

                    if (logArray.Length >= 6)
                    {
                        Parameter3 = logArray[5];
                        if (logArray.Length >= 7)
                        {
                            Parameter3 = logArray[6];

                            if (logArray.Length >= 8)
                            {
                                Parameter3 = logArray[7];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the unsplit line exactly as it was read.
        /// </summary>
        public string GetLogLine() { return _logLine; }

        public double Ticks { get { return _ticks; } set { _ticks = value; } }
        public LogDateTime Time { get { return _datetime; } set { _datetime = value; } }
        public string Niveau { get { return _niveau; } set { _niveau = value; } }
        public LogNiveau Logniveau { get { return _logniveau; } set { _logniveau = value; } }
        public Object Parameter1 { get { return _parameter1; } set { _parameter1 = value; } }
        public Object Parameter2 { get { return _parameter2; } set { _parameter2 = value; } }
        public Object Parameter3 { get { return _parameter3; } set { _parameter3 = value; } }
        public Object Parameter4 { get { return _parameter4; } set { _parameter4 = value; } }
        public Object Parameter5 { get { return _parameter5; } set { _parameter5 = value; } }

        /// <summary>
        /// The Unix epoch in UTC, the base to which the millisecond field is added.
        /// </summary>
        private static DateTime standaard = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public int CompareTo(object obj)
        {
            if (obj is Log)
            {
                Log rhs = (Log)obj;
                // Example: entries with Ticks 1000 and 2000 give a negative result, so sorting
                // places the older one first.
                return this.Ticks.CompareTo(rhs.Ticks);
            }
            else
                return 0;
        }
    }

    /// <summary>
    /// Wraps a DateTime so that its text includes milliseconds.
    /// </summary>
    public class LogDateTime
    {
        public DateTime DateTime { get; set; }

        public LogDateTime(DateTime dt)
        {
            DateTime = dt;
        }
        public override string ToString()
        {
            // DateTime.ToString() uses the current culture and drops milliseconds, so they are
            // appended unpadded: 5 ms ends in :5 and 250 ms in :250.
            return DateTime.ToString() + ":" + DateTime.Millisecond;
        }
    }

    public static class LogLoader
    {


        /// <summary>
        /// Paging bounds: the oldest and newest entries already shown. CanAddLogToList applies them
        /// only when both are set; Load clears them and LoadPaged sets them.
        /// </summary>
        private static Log _logOldest;
        private static Log _logNewest;
        /// <summary>
        /// Set by the Load and LoadPaged entry points; null turns off both entry filtering and the
        /// date pruning of year and month folders.
        /// </summary>
        public static FilterCollection _filterColl;

        /// <summary>
        /// Stored by the private Load methods only when the file list is non-empty, and read by
        /// AddLogData for progress and failure messages.
        /// </summary>
        private static Action<KeyValuePair<string, int>> _progressCallBack;

        // geladen logs
        private static int _logsCount;

        /// <summary>
        /// Lookup table passed into every Log constructor and searched for central units whose
        /// serial number names a device folder.
        /// </summary>
        public static DoipTable Doip { get; set; }
        /// <summary>
        /// Maximum number of accepted entries; -1 means no limit and 0 accepts none.
        /// </summary>
        public static int ToLoad { get; set; }

        /// <summary>
        /// Collects integer-named year folders directly under the given folder, with no serial
        /// number check, and returns the path-to-size map of their log files, TOTAL key included;
        /// date pruning uses whatever filter was last stored.
        /// </summary>
        public static SortedList<string, long> OpenDeviceFolder(DirectoryInfo di, DoipTable doip)
        {
            Doip = doip;
            return OpenDeviceFolder(di);
        }

        /// <summary>
        /// The caller filters the result through CanAddLogToList, so the count and the paging
        /// bounds of an earlier load are reset too.
        /// </summary>
        public static List<Log> OpenLog(string file, DoipTable doip, int toLoad)
        {
            ToLoad = toLoad;
            Doip = doip;
            _logsCount = 0;
            _logOldest = null;
            _logNewest = null;
            return OpenLog(file);
        }

        /// <summary>
        /// Only sets the lookup table; the count, limit and paging bounds of an earlier load stay
        /// as they were, and the result is not filtered.
        /// </summary>
        public static List<Log> OpenLog(string file, DoipTable doip)
        {
            Doip = doip;
            return OpenLog(file);
        }

        public static void Load(Action<KeyValuePair<string, int>> progressCallBack, Action<List<Log>> tempSendBack, DoipTable doip, int limit, List<System.IO.FileSystemInfo> lfsi, FilterCollection filter)
        {
            // Starts a new backward load from the newest entry with no paging bounds; results
            // reach tempSendBack in batches instead of a return value.
            _goBackward = true;
            Doip = doip;
            ToLoad = limit;
            _filterColl = filter;
            _logOldest = null;
            _logNewest = null;

            Load(progressCallBack, tempSendBack, lfsi);
        }

        /// <summary>
        /// Only the first item decides the mode: a folder means only that folder is loaded and each
        /// file goes to tempSendBack as its own batch; a file means every item must be a FileInfo,
        /// and all entries come back in one batch after every file is read.
        /// </summary>
        private static void Load(Action<KeyValuePair<string, int>> progressCallBack, Action<List<Log>> tempSendBack, List<System.IO.FileSystemInfo> lfsi)
        {
            List<Log> temp = new List<Log>();
            if (lfsi != null && lfsi.Count > 0)
            {
                _progressCallBack = progressCallBack;
                if (lfsi[0] is System.IO.DirectoryInfo)
                {
                    temp.AddRange(OpenLogFolder(lfsi[0] as System.IO.DirectoryInfo, tempSendBack));
                }
                else if (lfsi[0] is System.IO.FileInfo)
                {
                    List<System.IO.FileInfo> listFileInfo = lfsi.ConvertAll<FileInfo>(fsi => fsi as FileInfo);
                    SortedList<System.String, System.Int64> files = AddLogs(listFileInfo);
                    // TOTAL is taken out before parsing so that it is never opened as a file.
                    Int64 totaalLoad = files["TOTAL"];
                    files.Remove("TOTAL");
                    LogLoader.AddLogData(files, ref temp, totaalLoad);
                    tempSendBack(temp);
                }
            }
        }

        /// <summary>
        /// Same setup as the callback overload, but all accepted entries are returned at once.
        /// </summary>
        public static List<Log> Load(Action<KeyValuePair<string, int>> progressCallBack, DoipTable doip, int limit, List<System.IO.FileSystemInfo> lfsi, FilterCollection filter)
        {
            _goBackward = true;
            Doip = doip;
            ToLoad = limit;
            _filterColl = filter;
            _logOldest = null;
            _logNewest = null;

            return Load(progressCallBack, lfsi);
        }

        /// <summary>
        /// Continues from a page already shown: going backward accepts only entries older than
        /// oldest, going forward only entries newer than newest.
        /// </summary>
        public static List<Log> LoadPaged(Action<KeyValuePair<string, int>> progressCallBack, DoipTable doip, int limit, List<FileSystemInfo> lfsi, Log oldest, Log newest, bool goBackward, FilterCollection filter)
        {
            Doip = doip;
            ToLoad = limit;
            _filterColl = filter;
            _logOldest = oldest;
            _logNewest = newest;
            _goBackward = goBackward;

            return Load(progressCallBack, lfsi);
        }

        /// <summary>
        /// With no list given, the dispatch below returns an empty list.
        /// </summary>
        private static List<Log> LoadLogs(Action<System.Collections.Generic.KeyValuePair<string, int>> progressCallBack, List<System.IO.FileSystemInfo> lfsi = null)
        {
            return Load(progressCallBack, lfsi);
        }

        /// <summary>
        /// Same dispatch on the first item as the callback overload, but everything is collected
        /// into the returned list.
        /// </summary>
        private static List<Log> Load(Action<KeyValuePair<string, int>> progressCallBack, List<System.IO.FileSystemInfo> lfsi)
        {
            List<Log> logs = new List<Log>();
            if (lfsi != null && lfsi.Count > 0)
            {
                _progressCallBack = progressCallBack;
                if (lfsi[0] is System.IO.DirectoryInfo)
                {
                    logs.AddRange(OpenLogFolder(lfsi[0] as System.IO.DirectoryInfo));
                    return logs;
                }
                else if (lfsi[0] is System.IO.FileInfo)
                {
                    List<System.IO.FileInfo> listFileInfo = lfsi.ConvertAll<FileInfo>(fsi => fsi as FileInfo);
                    SortedList<System.String, System.Int64> files = AddLogs(listFileInfo);
                    Int64 totaalLoad = files["TOTAL"];
                    files.Remove("TOTAL");
                    LogLoader.AddLogData(files, ref logs, totaalLoad);
                    return logs;
                }
            }

            return logs;
        }

        public delegate void LoadDelegate(Action<List<Log>> callBack, Action<KeyValuePair<String, Int32>> progressCallBack, List<System.IO.FileSystemInfo> lfsi);

        private static void LoadComplete(IAsyncResult iar)
        {
        }

        /// <summary>
        /// Loads one device folder; its name must be an integer equal to the serial number of a
        /// central unit in Doip, or no files are found. With tempSendBack set, the returned list
        /// stays empty.
        /// </summary>
        private static List<Log> OpenLogFolder(DirectoryInfo di, Action<List<Log>> tempSendBack = null)
        {
            DirectoryInfo[] directories = new DirectoryInfo[] { di };

            List<Log> logs = new List<Log>();

            SortedList<String, Int64> files = AddDeviceDirectories(directories, true);

            Int64 totalSize = files["TOTAL"];
            files.Remove("TOTAL");

            LogLoader.AddLogData(files, ref logs, totalSize, tempSendBack);

            return logs;
        }

        /// <summary>
        /// With MustControl, a folder counts only if its name equals a central unit's serial number
        /// and also parses as an integer; its year subfolders are then kept when no date filter is
        /// active, or when their year lies within the filter's years. Without MustControl only the
        /// integer-name test applies.
        /// </summary>
        private static SortedList<String, Int64> AddDeviceDirectories(DirectoryInfo[] directories, bool MustControl)
        {
            List<System.IO.DirectoryInfo> yearDirectories = new List<System.IO.DirectoryInfo>();
            foreach (DirectoryInfo directory in directories)
            {
                if (MustControl)
                {
                    foreach (CentralUnit c in Doip.centrales.Values)
                    {
                        if (c.mSerialNr == directory.Name)
                        {
                            if (IsYearDirectory(directory.Name))
                            {
                                if (_filterColl != null && _filterColl.IsDateFilterActive)
                                {
                                    foreach (DirectoryInfo subdir in directory.GetDirectories())
                                    {
                                        if (IsYearDirectory(subdir.Name))
                                        {
                                            int year = int.Parse(subdir.Name);
                                            // Inclusive at both ends, so a filter that starts and
                                            // ends in the same year keeps just that one year
                                            // folder.
                                            if (year.CompareTo(_filterColl.DateFrom.Year) >= 0 && year.CompareTo(_filterColl.DateUntil.Year) <= 0)
                                            {
                                                yearDirectories.Add(subdir);
                                            }                                        
                                        }
                                    }
                                }
                                else
                                {
                                    // Without a filter every subfolder is taken, numeric or not;
                                    // AddYearDirectories skips the non-numeric ones. The break
                                    // ends the search once a matching unit is found.
                                    yearDirectories.AddRange(directory.GetDirectories());
                                    break;
                                }
                            }
                        }
                    }
                }
                else {
                    if (IsYearDirectory(directory.Name))
                    {
                        yearDirectories.AddRange(directory.GetDirectories());
                    }
                }
            }

            return AddYearDirectories(yearDirectories);
        }

        /// <summary>
        /// Accepts any name that Int32.TryParse accepts, such as 7 or -3, so it also serves as the
        /// test for month folders.
        /// </summary>
        private static bool IsYearDirectory(String directoryName)
        {
            int temp;
            if (Int32.TryParse(directoryName, out temp))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns year folders into month folders; with a date filter, a month folder is kept only
        /// when its year*12+month index lies inside the filter's inclusive range.
        /// </summary>
        private static SortedList<String, Int64> AddYearDirectories(List<System.IO.DirectoryInfo> yearDirectories)
        {
            List<System.IO.DirectoryInfo> monthDirectories = new List<System.IO.DirectoryInfo>();
            int temp;
            foreach (DirectoryInfo directory in yearDirectories)
            {
                if (int.TryParse(directory.Name, out temp))
                {
                    if (_filterColl != null && _filterColl.IsDateFilterActive)
                    {
                        foreach (DirectoryInfo subdir in directory.GetDirectories())
                        {
                            if (IsYearDirectory(subdir.Name))
                            {
                                // Months are counted from year 0, so a span over the end of a
                                // year keeps its months in order.
                                int month = int.Parse(directory.Name) * 12 + int.Parse(subdir.Name);
                                // Example: folder 10 with subfolder 3 gives 10*12+3 = 123, kept
                                // when the filter's start index is at most 123 and its end index
                                // at least 123.
                                if (month >= _filterColl.DateFrom.Year * 12 + _filterColl.DateFrom.Month && month <= _filterColl.DateUntil.Year * 12 + _filterColl.DateUntil.Month)
                                {
                                    monthDirectories.Add(subdir);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without a filter all subfolders pass here; AddMonthFiles drops those
                        // without integer names.
                        monthDirectories.AddRange(directory.GetDirectories());
                    }
                }
            }

            return AddMonthFiles(monthDirectories);
        }

        /// <summary>
        /// Gathers .log files from each integer-named month folder and every folder below it; .zip
        /// files are not picked up on this path.
        /// </summary>
        private static SortedList<String, Int64> AddMonthFiles(List<System.IO.DirectoryInfo> monthDirectories)
        {
            List<System.IO.FileInfo> fileInfos = new List<System.IO.FileInfo>();
            int temp;
            foreach (DirectoryInfo directory in monthDirectories)
            {
                if (int.TryParse(directory.Name, out temp))
                {
                    fileInfos.AddRange(directory.GetFiles("*.log", SearchOption.AllDirectories));
                }
            }

            return AddLogs(fileInfos);
        }

        /// <summary>
        /// Builds the path-to-size map the loaders walk, plus a TOTAL key holding the summed bytes.
        /// Keys are full file names, so the same file listed twice makes SortedList.Add throw
        /// ArgumentException.
        /// </summary>
        private static SortedList<String, Int64> AddLogs(List<System.IO.FileInfo> fileInfos)
        {
            // SortedList keeps the paths in string order; AddLogData reads them from the last key
            // to the first.
            SortedList<String, Int64> files = new SortedList<String, Int64>();
            Int64 totalSize = 0;

            foreach (System.IO.FileInfo fileInfo in fileInfos)
            {
                totalSize += fileInfo.Length;
                files.Add(fileInfo.FullName, fileInfo.Length);
            }

            files.Add("TOTAL", totalSize);

            return files;
        }

        /// <summary>
        /// Parses the files in turn, passes entries through CanAddLogToList, and stops once ToLoad
        /// entries are accepted. Resetting _logsCount here makes the limit count from zero for each
        /// load.
        /// </summary>
        private static void AddLogData(SortedList<string, long> files, ref List<Log> logs, long totalSize, Action<List<Log>> tempSendBack = null)
        {
            try
            {
                long totalLineCount = 0;

                _logsCount = 0;

                Console.WriteLine(DateTime.Now.ToLongTimeString());

                // Walking the sorted keys backwards means files whose paths sort later are read
                // first.
                for (int i = files.Keys.Count - 1; i > -1; i--)
                {
                    String fileFullName = files.Keys[i];

                    // OpenLog gives an empty list for files it cannot open, but null when reading
                    // a stream fails part way, hence the check below.
                    List<Log> logsTemp = LogLoader.OpenLog(fileFullName);

                    if (logsTemp != null)
                    {
                        // Backward mode reverses each file so entries run newest first;
                        // CanAddLogToList accepts no more than ToLoad entries.
                        if (_goBackward)
                        {
                            logsTemp.Reverse();
                            if (tempSendBack == null)
                                logs.AddRange(logsTemp.FindAll(LogLoader.CanAddLogToList));
                            else
                                tempSendBack(logsTemp.FindAll(LogLoader.CanAddLogToList));
                        }
                        else
                        {
                            // Forward mode filters in file order, so when the limit runs out the
                            // earliest accepted lines of the file are the ones kept; the batch is
                            // then reversed to newest first.
                            List<Log> list = new List<Log>(logsTemp.FindAll(LogLoader.CanAddLogToList));
                            if (ToLoad > -1 && list.Count > ToLoad)
                            {
                                list.RemoveRange(ToLoad, list.Count - ToLoad);
                            }

                            list.Reverse();

                            // When tempSendBack is given, batches go to the caller and logs stays
                            // empty; the progress and the ToLoad break count the accepted entries.
                            if (tempSendBack == null)
                                logs.AddRange(list);
                            else
                                tempSendBack(list);

                            list = null;
                        }
                        logsTemp = null;
                    }

                    // Adds the bytes of the file just read. Example for the percentage below:
                    // ToLoad 400 with 100 accepted gives 25; with ToLoad -1, 3 of 12 million bytes
                    // read also gives 25. Math.Max keeps a zero total from dividing by zero.
                    totalLineCount += files[fileFullName];
                    
                    // Progress by accepted entries against the limit; with no limit (-1) or
                    // a limit of zero, by the bytes of the files read.
                    Int64 processedPercent = ToLoad > 0 ? (_logsCount * 100) / ToLoad : (totalLineCount * 100) / Math.Max(totalSize, 1);
                    if (_progressCallBack != null)
                        _progressCallBack(new KeyValuePair<string, int>("Processing logs", (int)processedPercent));

                    // With ToLoad 0 nothing is accepted, and the loop still stops after the first
                    // file.
                    if (ToLoad > -1 && _logsCount >= ToLoad)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
            {
                // A stop aborts the loading thread and is no failure; any other error is reported
                // to the caller's progress callback.
                Console.WriteLine(ex.Message);
                if (_progressCallBack != null)
                    _progressCallBack(new KeyValuePair<string, int>("Failed to load logs.", 0));
            }
        }

        /// <summary>
        /// Counts every accepted entry toward the limit; ToLoad of -1 sets no limit. When paging,
        /// only entries beyond the bounds already shown are accepted.
        /// </summary>
        public static bool CanAddLogToList(Log log)
        {
            // The checks run in order: filter, limit, then paging bounds, so entries the filter
            // rejects never count toward the limit. Bounds are strict: going backward an entry
            // with the same Ticks as _logOldest is rejected, and going forward one equal to
            // _logNewest is.
            if (_filterColl != null && !_filterColl.IsLogValidToFilterCollection(log))
            {
                return false;
            }
            else if (ToLoad > -1 && _logsCount >= ToLoad)
            {
                return false;
            }
            else if (_logOldest != null && _logNewest != null)
            {
                if (_goBackward)
                {
                    if (_logOldest.Ticks.CompareTo(log.Ticks) <= 0)
                        return false;
                }
                else
                {
                    if (_logNewest.Ticks.CompareTo(log.Ticks) >= 0)
                        return false;
                }
            }

            // Counting happens inside the predicate, so every FindAll call that accepts an entry
            // uses up part of the limit.
            _logsCount++;
            return true;
        }

        /// <summary>
        /// Parses every line with the current Doip. If reading itself fails, it returns null and
        /// drops the entries read so far; otherwise the list holds every line that parsed.
        /// </summary>
        private static List<Log> ProcessStream(Stream stream)
        {
            List<Log> logs = new List<Log>();

            try
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    String line = sr.ReadLine();
                    while (line != null)
                    {
                        // A line that fails to parse, an empty one too, is skipped so one bad line
                        // does not drop the rest of the file.
                        try
                        {
                            logs.Add(new Log(line, Doip));
                        }
                        catch (Exception)
                        {
                            // Logging of Log fails
                        }
                        line = sr.ReadLine();
                    }
                }
                stream.Close();
                return logs;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + "\n" + e.InnerException);
                stream.Close();
                return null;
            }
        }

        private static SortedList<String, Int64> OpenDeviceFolder(System.IO.DirectoryInfo di)
        {
            List<System.IO.DirectoryInfo> yearDirectories = new List<System.IO.DirectoryInfo>();

            foreach (DirectoryInfo directory in di.GetDirectories())
            {
                if (IsYearDirectory(directory.Name))
                {
                    yearDirectories.Add(directory);
                }
            }

            return AddYearDirectories(yearDirectories);
        }

        /// <summary>
        /// Picks the reader by the exact, case-sensitive extension: a .log file is read whole, and
        /// a .zip is searched for a today.log entry, matched ignoring case. Any other extension, a
        /// missing entry or an exception while opening gives an empty list.
        /// </summary>
        private static List<Log> OpenLog(String file)
        {
            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(file);
                if (fi.Extension == ".log")
                {
                    System.IO.FileStream fs = fi.OpenRead();
                    if (fs != null)
                    {
                        return ProcessStream(fs);
                    }

                }
                else if (fi.Extension == ".zip")
                {
                    using (ZipFile zf = new ICSharpCode.SharpZipLib.Zip.ZipFile(file))
                    {
                        int entry = zf.FindEntry("today.log", true);
                        if (entry > -1)
                        {
                            Stream s = zf.GetInputStream(zf.GetEntry("today.log"));
                            if (s != null)
                            {
                                // Parsing finishes inside the using block, so the entry stream is
                                // read while the ZipFile is still open.
                                return ProcessStream(s);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Logging of log file fails
            }

            return new List<Log>();
        }

        /// <summary>
        /// Direction of the next load: true reads newest first and pages toward older entries. Load
        /// sets it to true, LoadPaged takes it from its caller, and OpenLog leaves it unchanged.
        /// </summary>
        private static bool _goBackward = true;
    }
}
