namespace Log_DataNet2
{
    /// <summary>
    /// Delegate to update grid with a log while checking for accessibility
    /// </summary>
    /// <param name="log">Log to add to grid</param>
    /// <param name="isToAdd">If its a new log (not read from file)</param>
    public delegate void UpdateGridWithLogDelegate(Log log, bool isToAdd);
}
