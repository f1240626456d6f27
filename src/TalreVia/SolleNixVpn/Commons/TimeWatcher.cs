/*
 * Times start-up steps: Start returns a disposable whose stopwatch begins at creation, and
 * disposing it logs the step name and elapsed milliseconds at Info level, so a using block around
 * a step times it.
 */
using System;
using System.Diagnostics;
using SolleNix.Utils.Logging;

namespace SolleNixVpn.Commons
{
    /// <summary>
    /// Logs how long a start-up step took
    /// </summary>
    public static class TimeWatcher
    {
        /// <summary>
        /// Step names passed to Start; each appears in the log as, for instance, "BaseInit took 12
        /// ms".
        /// </summary>
        public const string BaseInit = "BaseInit";
        public const string SelectWorkingType = "SelectWorkingType";

        public static IDisposable Start(string step)
        {
            return new Step(step);
        }

        private class Step : IDisposable
        {
            public Step(string name)
            {
                this.name = name;
            }

            public void Dispose()
            {
                Logger.Info("TimeWatcher: {0} took {1} ms", name, stopwatch.ElapsedMilliseconds);
            }

            private readonly string name;
            private readonly Stopwatch stopwatch = Stopwatch.StartNew();
        }
    }
}
