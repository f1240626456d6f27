/*
 * Reads the command line once at start-up; ConsoleMode is true only when an argument exactly
 * equals -console.
 */
using System;

namespace SolleNixVpn.Commons.Application
{
    public static class StartupFlags
    {
        public static bool ConsoleMode { get; private set; }

        public static void Initialize(string[] args)
        {
            ConsoleMode = Array.IndexOf(args, "-console") >= 0;
        }
    }
}
