using System;
using System.IO;
using System.Linq;

namespace SolleNix.Utils.Logging.TraceListeners
{
    /// <summary>
    /// Writes the log to a file of the day in a directory, keeping the newest files of its name pattern
    /// </summary>
    public class SimpleFileTraceListener : ITraceListener
    {
        public SimpleFileTraceListener(string fileNameFormat, string directory, int filesCount)
        {
            Directory.CreateDirectory(directory);
            // Today's file is opened before the old ones are listed, so filesCount includes it.
            string path = Path.Combine(directory, string.Format(fileNameFormat, DateTime.Now.ToString("yyyyMMdd")) + ".log");
            // Append continues today's file, and FileShare.ReadWrite lets other readers open it
            // meanwhile.
            writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };

            // Dated names sort in date order, so the newest come first
            foreach (string oldFile in Directory.GetFiles(directory, string.Format(fileNameFormat, "*") + ".log")
                .OrderByDescending(file => file, StringComparer.Ordinal).Skip(filesCount))
            {
                File.Delete(oldFile);
            }
        }

        public void WriteLine(string line)
        {
            writer.WriteLine(line);
        }

        public void Flush()
        {
            writer.Flush();
        }

        private readonly StreamWriter writer;
    }
}
