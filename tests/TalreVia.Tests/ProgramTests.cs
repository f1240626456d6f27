using System;
using System.Diagnostics;
using System.IO;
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

        public ProgramTests()
        {
            string logs = Path.Combine(ExeDirectory, "Logs");
            if (Directory.Exists(logs))
            {
                Directory.Delete(logs, true);
            }
        }

        [Fact]
        public void ConsoleModeStartsTheCoreAndStopsItOnEnter()
        {
            Process program = Run("mono", Exe + " -console");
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
            string[] files = Directory.GetFiles(Path.Combine(ExeDirectory, "Logs"), "service_*.log");
            using (var reader = new StreamReader(new FileStream(Assert.Single(files), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
