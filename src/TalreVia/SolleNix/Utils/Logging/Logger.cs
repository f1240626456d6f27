/*
 * Every level method funnels into Write, which drops messages more verbose than Level, formats the
 * rest and hands one timestamped line to the single listener set by SetCustomListener. One lock
 * guards the listener for setting, writing and flushing, so lines from different threads are not
 * interleaved and a swap never lands mid-write. With no listener set, messages are discarded.
 */
using System;

namespace SolleNix.Utils.Logging
{
    /// <summary>
    /// Writes the messages up to <see cref="Level"/> to the listener, one line each
    /// </summary>
    public static class Logger
    {
        public static LogLevel Level { get; set; } = LogLevel.Info;

        public static void SetCustomListener(ITraceListener traceListener)
        {
            lock (SyncRoot)
            {
                listener = traceListener;
            }
        }

        public static void Info(string format, params object[] args)
        {
            Write(LogLevel.Info, format, args);
        }

        public static void Warn(string format, params object[] args)
        {
            Write(LogLevel.Warn, format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write(LogLevel.Error, format, args);
        }

        public static void Fatal(string format, params object[] args)
        {
            Write(LogLevel.Fatal, format, args);
        }

        public static void Flush()
        {
            lock (SyncRoot)
            {
                listener?.Flush();
            }
        }

        private static void Write(LogLevel level, string format, object[] args)
        {
            // Enum values rise with verbosity, so with Level at Info (3), Warn (2) passes while a
            // Debug (4) message is dropped.
            if (level > Level)
            {
                return;
            }

            // Without arguments the format is used verbatim, so braces in a plain message are not
            // parsed as placeholders.
            string message = args == null || args.Length == 0 ? format : string.Format(format, args);
            lock (SyncRoot)
            {
                listener?.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message));
            }
        }

        #region Fields.

        private static readonly object SyncRoot = new object();
        private static ITraceListener listener;

        #endregion
    }
}
