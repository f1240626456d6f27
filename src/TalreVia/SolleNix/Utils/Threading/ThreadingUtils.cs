using System;
using System.Threading.Tasks;

namespace SolleNix.Utils.Threading
{
    public static class ThreadingUtils
    {
        /// <summary>
        /// Runs the action once after the delay, on a background thread
        /// </summary>
        public static void Delay(Action action, TimeSpan delay)
        {
            // Returns at once, without waiting for the delay or the action.
            Task.Delay(delay).ContinueWith(task => action());
        }
    }
}
