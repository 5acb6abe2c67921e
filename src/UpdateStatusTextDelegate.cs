namespace Log_DataNet2
{
    /// <summary>
    /// Delegate to update the status text
    /// </summary>
    /// <param name="status">Status to be displayed</param>
    public delegate void UpdateStatusTextDelegate(string status, int progress = 0);
}
