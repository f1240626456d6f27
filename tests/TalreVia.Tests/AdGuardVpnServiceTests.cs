/*
 * Checks that a suspend followed by two resume notifications publishes exactly one wake-up
 * message, found by the type name the message hub logs on publishing.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using SolleNix.Utils.Logging;
using Xunit;

namespace TalreVia.Tests
{
    public class AdGuardVpnServiceTests
    {
        [Fact]
        public void ResumePublishesOneWakeUpMessageInTwoSeconds()
        {
            var listener = new LinesListener();
            // Logger is static, so this replaces the listener process-wide; the default Info level
            // lets the hub's line through.
            Logger.SetCustomListener(listener);
            var service = new PoweredService();

            service.Power(PowerBroadcastStatus.Suspend);
            Assert.DoesNotContain(listener.Lines, line => line.Contains("ServiceWokeUpMessage"));
            service.Power(PowerBroadcastStatus.ResumeSuspend);
            service.Power(PowerBroadcastStatus.ResumeAutomatic);
            // Checked right after the calls with no wait, so the line must already be logged.
            Assert.Single(listener.Lines, line => line.Contains("ServiceWokeUpMessage"));
        }

        /// <summary>
        /// Exposes the protected OnPowerEvent so the test can feed power statuses directly.
        /// </summary>
        private class PoweredService : AdGuardVpnService
        {
            public void Power(PowerBroadcastStatus status)
            {
                OnPowerEvent(status);
            }
        }

        private class LinesListener : ITraceListener
        {
            public readonly List<string> Lines = new List<string>();

            public void WriteLine(string line)
            {
                Lines.Add(line);
            }

            public void Flush()
            {
            }
        }
    }
}
