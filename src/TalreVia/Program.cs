/*
 * Entry point for the service process. It parses startup flags, sends logs to a file listener at
 * full verbosity, checks assembly dependencies and moves the working directory to the executable's
 * folder. With the console flag it starts the service locator interactively and reads a line of
 * input before deciding whether to stop it. Otherwise it hands the service class to the Windows
 * service dispatcher. The small wrapper methods carry most of the console, logging and locator
 * calls on these paths.
 */
using System;
using System.ServiceProcess;
using SolleNix.Utils.Common;
using SolleNix.Utils.Logging;
using SolleNix.Utils.Logging.TraceListeners;
using SolleNixVpn.Commons;
using SolleNixVpn.Commons.Application;
using SolleNixVpn.Commons.Settings;
using TalreVia;
using SolleNixVpn.Service;

namespace ServiceHosting
{
    internal static class ServiceHost
    {
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void Main(string[] args) {
			// Flags are parsed before anything else because ConsoleMode is read later to choose
			// how the process runs.
			StartupFlags.Initialize(args);
			InitializeLogging();
			ApplicationUtils.CheckCurrentAssemblyDependencyTree();

			using (TimeWatcher.Start(TimeWatcher.BaseInit)) {
				// Placeholder {1} is the old directory and {0} the new one, so the message reads
				// from old to new.
				Logger.Info("Setting CurrentDir from {1} to {0}",
					AppDomain.CurrentDomain.BaseDirectory,
					Environment.CurrentDirectory);
				Logger.Info(ApplicationUtils.GetFullInfoAboutSubModules());
				Logger.Flush();
				// Relative paths now resolve against the executable's folder rather than wherever
				// the process was launched from.
				System.Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			}

			using (TimeWatcher.Start(TimeWatcher.SelectWorkingType)) {
				if (StartupFlags.ConsoleMode) {
					// RunConsoleMode runs inside this using block, so the timed SelectWorkingType
					// scope covers the whole interactive session.
					RunConsoleMode();
					return;
				}
			}

			Logger.Info("Run as Windows service.");
			// ServiceBase.Run blocks while the service control manager drives the service, and it
			// only succeeds when the process is started by that manager.
			ServiceBase.Run(new AdGuardVpnService());
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void RunConsoleMode() {
			try {
				WriteConsole("Starting service in console mode ...");
				// A null container is only logged. Startup still goes on to Start, and any
				// exception it throws is printed by the catch below.
				if (GetIoC() == null) {
					LogError("Cannot initialize IOC", new object[0]);
				}
				StartServiceLocator();
				WriteConsole("Running...");
			}
			catch (Exception ex) {
				WriteException(ex);
			}

			if (!IsNotEqualString(ReadInput(), "close")) {
				return;
			}

			try {
				WriteConsole("Stopping service...");
				StopServiceLocator();
				WriteConsole("Service has been stopped.");
			}
			catch (Exception ex) {
				WriteConsole("Stopping service has been failed with error:");
				WriteException(ex);
				// This waits for one more line so the error stays visible before the method
				// returns.
				ReadInput();
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void InitializeLogging() {
			string logDirectory = GetServiceLogDirectory();
			// Log files are named from the service_{0} pattern and placed in the service log
			// directory.
			SetCustomListener(new SimpleFileTraceListener("service_{0}", logDirectory, 3));
			SetLogLevel(LogLevel.Everything);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void WriteConsole(string message) {
			Console.WriteLine(message);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object GetIoC() {
			return ServerServiceLocator.IoC;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void LogError(string format, object[] args) {
			Logger.Error(format, args);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void StartServiceLocator() {
			ServerServiceLocator.Start();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void WriteException(object exception) {
			Console.WriteLine(exception);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void StopServiceLocator() {
			ServerServiceLocator.Stop();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static string ReadInput() {
			return Console.ReadLine();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static bool IsNotEqualString(string left, string right) {
			// The operator compares strings by ordinal value and is case-sensitive. A null left
			// side, such as ReadLine returns at end of input, counts as not equal to any non-null
			// string.
			return left != right;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static string GetServiceLogDirectory() {
			return Locations.ServiceLogDirectory;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetCustomListener(ITraceListener listener) {
			Logger.SetCustomListener(listener);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetLogLevel(LogLevel level) {
			Logger.Level = level;
		}
    }
}
