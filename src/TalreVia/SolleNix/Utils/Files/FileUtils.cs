using System;
using System.IO;

namespace SolleNix.Utils.Files
{
    public static class FileUtils
    {
        /// <summary>
        /// Creates the file, or sets its write time to now
        /// </summary>
        public static void Touch(string path)
        {
            File.Open(path, FileMode.OpenOrCreate).Dispose();
            // Opening alone leaves an existing file's write time unchanged.
            File.SetLastWriteTimeUtc(path, DateTime.UtcNow);
        }
    }
}
