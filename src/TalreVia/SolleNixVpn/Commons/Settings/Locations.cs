using System;
using System.IO;

namespace SolleNixVpn.Commons.Settings
{
    public static class Locations
    {
        /// <summary>
        /// Based on the program's folder, whatever the current directory is.
        /// </summary>
        public static string ServiceLogDirectory => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

        /// <summary>
        /// Tells the other modules that the service is stopping
        /// </summary>
        public static string PendingFlagFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "service.pending");
    }
}
