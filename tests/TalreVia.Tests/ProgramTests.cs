/*
 * Launches the built program under mono, once in console mode and twice under mono-service, then
 * reads the daily service log it writes to the Logs folder beside it. Output and log lines are
 * matched as text; service runs poll the log until the start line appears, then signal the process
 * found through mono-service's lock file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace TalreVia.Tests
{
    /// <summary>
    /// Starts the built TalreVia.exe; these tests share its folder, so they never run at once
    /// </summary>
    [Collection("TalreVia.exe folder")]
    public class ProgramTests
    {
        private static readonly string Exe = typeof(AdGuardVpnService).Assembly.Location;
        private static readonly string ExeDirectory = Path.GetDirectoryName(Exe);
        private static readonly string LogDirectory = Path.Combine(ExeDirectory, "Logs");
        private static readonly string PendingFlagFile = Path.Combine(ExeDirectory, "service.pending");

        /// <summary>
        /// xUnit builds a new instance per test, so each test begins with no log folder and ReadLog
        /// sees only this run's file.
        /// </summary>
        public ProgramTests()
        {
            if (Directory.Exists(LogDirectory))
            {
                Directory.Delete(LogDirectory, true);
            }
        }

        [Fact]
        public void ConsoleModeStartsTheCoreAndStopsItOnEnter()
        {
            Process program = Run("mono", Exe + " -console");
            // An empty input line ends console mode; the test then waits up to 30 seconds for the
            // exit.
            program.StandardInput.WriteLine();
            Assert.True(program.WaitForExit(30000));

            Assert.Equal(0, program.ExitCode);
            Assert.Equal("Starting service in console mode ...\nRunning...\nStopping service...\nService has been stopped.\n",
                program.StandardOutput.ReadToEnd());
            string log = ReadLog();
            Assert.Contains("Setting CurrentDir from", log);
            Assert.Contains("TalreVia 1.0.0.0", log);
            Assert.Contains("BaseInit took", log);
            Assert.Contains("SelectWorkingType took", log);
            Assert.Contains("VPN service core started", log);
            Assert.Contains("VPN service core stopped", log);
        }

        [Fact]
        public void ServiceModeStartsTheCoreAndStopsItOnSigterm()
        {
            // Removed first so that finding it afterwards proves the stopping service created it.
            File.Delete(PendingFlagFile);

            string log = RunServiceUntilSigterm();

            Assert.True(File.Exists(PendingFlagFile));
            foreach (string line in new[] { "Run as Windows service.", "Handling Windows service OnStart command. Args=",
                "Initializing AdGuard VPN Service", "VPN service core started", "Handling Windows service OnStop command",
                "Stopping Adguard Windows service", "VPN service core stopped", "Finished stopping Adguard Windows service" })
            {
                Assert.Contains(line, log);
            }
            Assert.DoesNotContain("Emergency exiting is called", log);
        }

        [Fact]
        public void ServiceModeEndsWhenTheFlagFileCannotBeTouched()
        {
            File.Delete(PendingFlagFile);
            // A directory at the flag path makes creating the flag file fail, driving the service
            // into its error path.
            Directory.CreateDirectory(PendingFlagFile);

            string log = RunServiceUntilSigterm();

            // Removed before asserting so a failed assertion does not leave the directory for
            // later tests.
            Directory.Delete(PendingFlagFile);
            Assert.Contains("Error while stopping service", log);
        }

        /// <summary>
        /// Starts the exe under mono-service, stops it with SIGTERM once the core runs, and returns the log
        /// </summary>
        private static string RunServiceUntilSigterm()
        {
            // A unique lock file, into which mono-service writes the process id that kill later
            // reads.
            string lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");
            Process service = Run("mono-service", "--no-daemon -d:" + ExeDirectory + " -l:" + lockFile + " " + Exe);
            Stopwatch waited = Stopwatch.StartNew();
            // Polls every 100 ms, failing after 30 seconds without the start line.
            while (!ReadLog().Contains("AdGuard Service VPN is started"))
            {
                Assert.True(waited.Elapsed < TimeSpan.FromSeconds(30), "The service did not start");
                System.Threading.Thread.Sleep(100);
            }
            // kill with no signal option sends SIGTERM, the default signal.
            Run("kill", File.ReadAllText(lockFile).Trim()).WaitForExit();
            File.Delete(lockFile);
            bool exited = service.WaitForExit(30000);
            if (!exited)
            {
                // Killed on timeout so a hung service does not keep holding the shared folder for
                // the next test.
                service.Kill();
            }
            Assert.True(exited, "The service did not end");
            return ReadLog();
        }

        private static Process Run(string fileName, string arguments)
        {
            return Process.Start(new ProcessStartInfo(fileName, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
        }

        private static string ReadLog()
        {
            // SingleOrDefault throws if more than one log file matches, which the constructor's
            // cleanup normally prevents.
            string file = Directory.Exists(LogDirectory) ? Directory.GetFiles(LogDirectory, "service_*.log").SingleOrDefault() : null;
            if (file == null)
            {
                return "";
            }

            // FileShare.ReadWrite allows reading while a running program still holds the log open
            // for writing, as SimpleFileTraceListener opens it with the same sharing.
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
