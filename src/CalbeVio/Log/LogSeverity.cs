namespace CalbeVio.Log
{
    /// <summary>
    /// The level of a log entry.
    /// </summary>
    public enum LogSeverity
    {
        Error,
        Warn,
        Info,
        Debug
    }
}
