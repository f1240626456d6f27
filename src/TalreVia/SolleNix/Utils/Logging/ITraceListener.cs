namespace SolleNix.Utils.Logging
{
    /// <summary>
    /// Receives the lines that Logger writes
    /// </summary>
    public interface ITraceListener
    {
        /// <summary>
        /// Logger calls both members under one lock, one at a time.
        /// </summary>
        void WriteLine(string line);

        void Flush();
    }
}
