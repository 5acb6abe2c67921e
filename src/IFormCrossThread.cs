using System.Collections.Generic;

namespace Log_DataNet2
{
    /// <summary>
    /// Methods here may be called from worker threads, so each implementation must marshal onto the
    /// form's thread before touching controls. Callers that omit arguments get progress 0 and
    /// isToAdd false, which means the log is treated as read from file.
    /// </summary>
    public interface IFormCrossThread
    {
        /// <summary>
        /// Cross thread aware method to update the live connection status
        /// </summary>
        void CrossThreadChangeLiveConnection(bool isConnected);

        /// <summary>
        /// Cross thread aware method to change the status text
        /// </summary>
        void CrossThreadChangeStatusText(string status, int progress = 0);

        /// <summary>
        /// Cross thread aware method to clear the Datagridview for logs
        /// </summary>
        void CrossThreadClearDatagrid();

        /// <summary>
        /// Cross thread aware method to add a list to current viewed log
        /// </summary>
        void CrossThreadAddList(List<Log> logs);

        /// <summary>
        /// Cross thread aware method to add a log to the current viewed log
        /// </summary>
        /// <param name="log">The log to be added to the grid</param>
        /// <param name="isToAdd">If its a new log (not read from file)</param>
        void CrossThreadAddLog(Log log, bool isToAdd = false);

        /// <summary>
        /// Callback when an Logworker is updating the progress when parsing logs
        /// </summary>
        void LogsLoadingProgressCallback(KeyValuePair<string, int> progress);

        /// <summary>
        /// Cross thread aware method to update GUI depending on the type provided
        /// </summary>
        void CrossThreadUpdateGUI(LogWorker.LoadType? type);
    }
}
