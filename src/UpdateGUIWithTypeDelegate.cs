namespace Log_DataNet2
{
    /// <summary>
    /// Delegate to update GUI components depending on the <see cref="LogWorker.LoadType"/>
    /// </summary>
    public delegate void UpdateGUIWithTypeDelegate(LogWorker.LoadType type);
}
