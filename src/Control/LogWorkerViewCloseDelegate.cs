namespace Log_DataNet2.Control
{
    /// <summary>
    /// The close event when a log view has been clicked on closed
    /// </summary>
    /// <param name="lw">The logworker from that control</param>
    public delegate void LogWorkerViewCloseDelegate(LogWorker lw, bool mustClose);
}
