namespace SolleNix.Utils.Logging
{
    /// <summary>
    /// Log levels, from the least to the most verbose
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Logger drops messages ranked after its Level, so order matters.
        /// </summary>
        Fatal,
        Error,
        Warn,
        Info,
        Debug,
        Everything
    }
}
