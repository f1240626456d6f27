using System;
using System.ServiceProcess;
using System.Threading;
using SolleNix.Utils.Common;
using SolleNix.Utils.Files;
using SolleNix.Utils.Logging;
using SolleNix.Utils.Threading;
using SolleNixVpn.Commons.Application;
using SolleNixVpn.Commons.Settings;
using SolleNixVpn.Service;
using SolleNixVpn.Service.Messages;

namespace TalreVia
{
    /// <summary>
    /// VPN service class
    /// </summary>
    public class AdGuardVpnService : ServiceBase
    {
        public AdGuardVpnService()
        {
            InitializeComponent();
            // Startup and the blocking wait run on this thread, so OnStart can return to the
            // service control manager promptly.
            serviceMainThread = new Thread(InitializeAndStart);
        }

        /// <summary>
        /// Service initialization and start
        /// </summary>
        private void InitializeAndStart()
        {
            try
            {
                Logger.Info("Initializing AdGuard VPN Service");

                // Initialize Service
                if (ServerServiceLocator.IoC == null)
                {
                    // Caught below and logged; the main thread then ends without waiting on the
                    // event.
                    throw new Exception("Cannot initialize ServerServiceLocator");
                }

                ServerServiceLocator.Start();

                // Service is running
                Logger.Info("AdGuard Service VPN is started");

                // Block main service initializing thread
                serviceInitializedEvent.WaitOne();

                // Reached only after StopService sets the event. From here the process has
                // EMERGENCY_EXIT_SEC (10 s) to end on its own before it is forced out with exit
                // code 0.
                Logger.Info("Exiting AdGuard VPN Windows service");

                // Perform emergency exit if we for some reason wait too long
                ThreadingUtils.Delay(EmergencyExiting, TimeSpan.FromSeconds(EMERGENCY_EXIT_SEC));
            }
            catch (Exception ex)
            {
                Logger.Info("Error on starting services: {0}.", ex);
            }
        }

        /// <summary>
        /// Handles session status changing
        /// </summary>
        /// <param name="changeDescription"></param>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            Logger.Info("Handle session status changing - {0}", changeDescription.Reason);

            if (changeDescription.Reason == SessionChangeReason.SessionUnlock)
            {
                PublishServiceWokeUp();
            }

            base.OnSessionChange(changeDescription);
        }

        /// <summary>
        /// Handles computer power broadcast event
        /// </summary>
        /// <param name="powerStatus"></param>
        /// <returns></returns>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            Logger.Info("Handle power broadcast status changing - {0}", powerStatus);

            OnPowerEventInner(powerStatus);

            return base.OnPowerEvent(powerStatus);
        }

        private void OnPowerEventInner(PowerBroadcastStatus powerStatus)
        {
            if (powerStatus == PowerBroadcastStatus.ResumeCritical ||
                powerStatus == PowerBroadcastStatus.ResumeSuspend ||
                powerStatus == PowerBroadcastStatus.ResumeAutomatic)
            {
                PublishServiceWokeUp();
            }
        }

        private static void PublishServiceWokeUp()
        {
            // Session unlock and power resume both publish through this one throttle key, so
            // wake-ups arriving close together are throttled as one over a 2 second window.
            ThrottleEvent.Throttle("OnPowerEventInner", () =>
            {
                ServerServiceLocator.Hub.Publish(new ServiceWokeUpMessage());
            }, TimeSpan.FromSeconds(2));
        }

        private void StopService()
        {
            try
            {
                // Notify service that service will be stopped. 
                // Note: set file, because it's shared with Settings module
                FileUtils.Touch(Locations.PendingFlagFile); 

                Logger.Info("Stopping Adguard Windows service");

                // The pending flag file is touched first so the Settings module sees the stop
                // while the locator is being torn down.
                ServerServiceLocator.Stop();

                // Allow main thread to end, so windows service will end as well.
                serviceInitializedEvent.Set();

                Logger.Info("Finished stopping Adguard Windows service");

                Logger.Flush();
            }
            catch (Exception ex)
            {
                Logger.Warn("Error while stopping service: {0}.", ex);

                // Set here as well, so the main thread always leaves its wait even when stopping
                // throws; otherwise it would stay blocked.
                serviceInitializedEvent.Set();

                Logger.Flush();
            }
        }

        /// <summary>
        ///  When implemented in a derived class, executes when a Start command is sent to the service
        /// </summary>
        /// <param name="args">is data passed by the command that initiated the service start</param>
        protected override void OnStart(string[] args)
        {
            try
            {
                Logger.Info("Handling Windows service OnStart command. Args={0}", StringUtils.Join(", ", args));

                // Flushed before the worker thread starts, so the start record is written even if
                // the process exits early.
                Logger.Flush();

                base.OnStart(args);

                SetLoggerLevel(args);

                // A Thread can be started only once, so a second OnStart on this instance would
                // throw ThreadStateException.
                serviceMainThread.Start();
            }
            catch (Exception ex)
            {
                Logger.Fatal("Error while starting Windows Service: {0}", ex);

                // Rethrowing lets ServiceBase report the failed start to the service control
                // manager.
                throw;
            }
        }

        /// <summary>
        /// When implemented in a derived class, executes when a Stop command is sent to the service
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                Logger.Info("Handling Windows service OnStop command");

                base.OnStop();

                StopService();
            }
            catch (Exception ex)
            {
                Logger.Fatal("Error while stopping service: {0}", ex);

                throw;
            }
        }

        protected override void OnShutdown()
        {
            try
            {
                Logger.Info("Handling Windows service OnShutdown command");

                base.OnShutdown();

                // Uses the same stop path as OnStop.
                StopService();
            }
            catch (Exception ex)
            {
                Logger.Fatal("Error on service shutdown {0}", ex);

                throw;
            }
        }

        private static void SetLoggerLevel(string[] args)
        {
            // Any non-null array, even an empty one, switches logging to Debug.
            if (args != null)
            {
                Logger.Level = LogLevel.Debug;
            }
        }

        /// <summary>
        /// If for some reason we can't go ahead
        /// </summary>
        private void EmergencyExiting()
        {
            Logger.Info("Emergency exiting is called");

            Logger.Flush();

            // Ends the process even if other foreground threads are still running.
            Environment.Exit(0);
        }

        #region IDisposable Implementation

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #endregion

        private void InitializeComponent()
        {
            this.ServiceName = "AdGuard VPN Service";
        }

        #region Fields.

        private readonly Thread serviceMainThread;             // Thread that starts our service.
        /// <summary>
        /// Starts unsignaled; one Set releases the single waiting main thread.
        /// </summary>
        private readonly AutoResetEvent serviceInitializedEvent = new AutoResetEvent(false);    // Whether service was initialized

        private readonly int EMERGENCY_EXIT_SEC = 10;           // Maximum number of seconds until emergency exit.
        private System.ComponentModel.IContainer components;

        #endregion
    }
}
