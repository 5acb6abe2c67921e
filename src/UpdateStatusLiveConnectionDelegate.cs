namespace Log_DataNet2
{
    /// <summary>
    /// Delegate to update the connection of the live logs
    /// </summary>
    /// <param name="status">The connection status</param>
    public delegate void UpdateStatusLiveConnectionDelegate(string status);
}
