/*
 * Checks that opening the listener deletes the oldest files of its name pattern beyond the count
 * and writes to today's file.
 */
using System;
using System.IO;
using System.Linq;
using SolleNix.Utils.Logging.TraceListeners;
using Xunit;

namespace TalreVia.Tests
{
    public class SimpleFileTraceListenerTests
    {
        [Fact]
        public void OpeningKeepsOnlyTheNewestFilesOfItsPattern()
        {
            string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(directory);
            foreach (string name in new[] { "test_20200103", "test_20200101", "test_20200102", "other" })
            {
                File.WriteAllText(Path.Combine(directory, name + ".log"), "");
            }

            // Today's file is created before cleanup and sorts first as the latest date, so with a
            // count of 3 it and the two newest dated files are kept and the oldest is deleted;
            // other.log does not match test_*.log and stays.
            new SimpleFileTraceListener("test_{0}", directory, 3).WriteLine("line");

            string today = "test_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            Assert.Equal(new[] { "other.log", "test_20200102.log", "test_20200103.log", today },
                Directory.GetFiles(directory).Select(Path.GetFileName).OrderBy(name => name));
            Assert.Equal("line" + Environment.NewLine, File.ReadAllText(Path.Combine(directory, today)));
            Directory.Delete(directory, true);
        }
    }
}
