using System;
using System.Collections.Generic;

namespace SolleNix.Utils.Threading
{
    /// <summary>
    /// Drops an action when one with the same key ran less than the interval ago
    /// </summary>
    public static class ThrottleEvent
    {
        public static void Throttle(string key, Action action, TimeSpan interval)
        {
            lock (LastRuns)
            {
                DateTime lastRun;
                DateTime now = DateTime.UtcNow;
                if (LastRuns.TryGetValue(key, out lastRun) && now - lastRun < interval)
                {
                    return;
                }

                // Recorded before the action runs, so a failing action still blocks its key.
                LastRuns[key] = now;
            }

            // Runs outside the lock, so a slow action never blocks other keys.
            action();
        }

        private static readonly Dictionary<string, DateTime> LastRuns = new Dictionary<string, DateTime>();
    }
}
