/*
 * Runs the auto-tune back end either as a Windows service or, when launched from a console, as an
 * interactive process that uses the same start and stop code. Main builds one instance and either
 * hands it to the service control manager or calls OnStart itself, waits for Enter or Escape, then
 * calls OnStop. OnStart installs the shared logger, clears the MATLAB Runtime cache for the
 * running account, creates the MATLAB manager and only then starts the pipe servers; OnStop stops
 * them. The logger and pipe-server manager are static, so the unhandled-exception handler can
 * reach them without an instance.
 */
using LORDETRO;
using System;
using System.ServiceProcess;
using System.IO;

using SELTAVAN.Properties;

using LogManager = LORDETRO.LogManager;

namespace SELTAVAN
{
    internal class BRARETEC_AutoTuneService : ServiceBase
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Source name passed on every log call from this class, so all of its entries share one
        /// source.
        /// </summary>
        private const string EVENT_SOURCE = "BRARETEC_AutoTuneService";

        // Constructor
        public BRARETEC_AutoTuneService()
        {
            components = new System.ComponentModel.Container();
            // Read from the same setting the installer uses, so the name registered at install
            // time and the name the running service reports stay equal.
            ServiceName = Settings.Default.ServiceName;
        }

        // Dispose
        protected override void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases the container; when disposing is false,
            // managed members are left alone.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // OnStart
        protected override void OnStart(string[] args)
        {
            // Subscribed first, so a crash on any thread during or after start still stops the
            // pipe servers and logs the exception.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(ProcessUnhandledException);
            try
            {
                // Must be set before the first log call below, since every later LogManager call
                // goes through this logger, which also echoes to the console in interactive mode.
                LogManager.Logger = mgrLogger;
                LogManager.LogInformationAsync(EVENT_SOURCE, "Service starting...", false);
                // An I/O failure here, such as a locked file in the cache folder, jumps to the
                // catch, so the MATLAB instance is not created and the pipe servers are not
                // started.
                PrepareMatlabCacheLocation();
                /* WORK ARROUND : matlab can't find its .ctf file when the service in launched by SCManager,
                 * it can when launched in interactive mode (Matlab use working directory (which is different ))
                 * the service is not in the PATH environment variable
                 */
                MatlabManagerNET.CreateInstance();
                // Started last, so client requests cannot arrive before the MATLAB instance
                // exists.
                mgrPipeServers.Start();
            }
            catch (Exception e)
            {
                // Start errors are logged, not rethrown, so the service control manager still sees
                // OnStart return normally.
                LogManager.LogErrorAsync(EVENT_SOURCE, ExceptionManager.CustomizeException(e).ErrorMessage("(OnStart)", true));
            }
            // Runs after the try/catch, so this message is written on both the success path and
            // the failure path.
            LogManager.LogInformationAsync(EVENT_SOURCE, "Service started", true);
        }

        // OnStop
        protected override void OnStop()
        {
            try
            {
                LogManager.LogInformationAsync(EVENT_SOURCE, "Service stopping...", false);
                // Errors here are caught, so the stop message and the handler removal below still
                // run.
                mgrPipeServers.Stop("Service.OnStop", "Service stopping");
            }
            catch (Exception e)
            {
                LogManager.LogErrorAsync(EVENT_SOURCE, ExceptionManager.CustomizeException(e).ErrorMessage("(OnStop)", true));
            }
            LogManager.LogInformationAsync(EVENT_SOURCE, "Service stopped", false);
            // A new delegate for the same static method compares equal to the one added in
            // OnStart, so this removes that subscription.
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(ProcessUnhandledException);
        }

        //----------------------------------------------------------
        // Manager
        //----------------------------------------------------------
        private static BRARETEC_AutoTuneService_Logger mgrLogger = new BRARETEC_AutoTuneService_Logger(Settings.Default.EventLogName);
        /// <summary>
        /// Shared by OnStart, OnStop and the static unhandled-exception handler; being static lets
        /// the handler stop the servers without a service instance.
        /// </summary>
        private static PipeServersManager mgrPipeServers = new PipeServersManager();

        //----------------------------------------------------------
        // Service process starts here
        //----------------------------------------------------------
        private static void Main(string[] args)
        {
            BRARETEC_AutoTuneService service = new BRARETEC_AutoTuneService();
            // The service control manager starts the process without a user desktop, which takes
            // the else branch; launching from a console takes this branch.
            if (Environment.UserInteractive)
            {
                // the service is run in interactive mode, a better name would be "console", but "interactive" shows the real intent
                Console.WriteLine("Press Enter to stop...\n");
                // OnStart and OnStop are protected; Main can call them because it is a member of
                // the same class.
                service.OnStart(args);
                while (true)
                {
                    // Polling KeyAvailable means the loop never blocks on a key read, and the 100
                    // ms sleep keeps it from spinning.
                    if (Console.KeyAvailable)
                    {
                        ConsoleKey key = Console.ReadKey().Key;
                        // Any other key is consumed and ignored, and the loop keeps waiting.
                        if (ConsoleKey.Enter == key || ConsoleKey.Escape == key)
                            break;
                    }
                    System.Threading.Thread.Sleep(100);
                }
                Console.WriteLine("\nShutting down...\n");
                service.OnStop();
                Console.WriteLine("\nPress Enter to exit...\n");
                // Keeps the console window open so the stop messages can be read before the
                // process exits.
                Console.ReadLine();
            }
            else
            {
                // the service is loaded by the SCM
                Run(service);
            }
        }
        //----------------------------------------------------------
        // events catchers
        //----------------------------------------------------------
        // unhandled exceptions
        private static void ProcessUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // The servers are stopped before logging, so no further client requests are handled
            // once the process is going down.
            mgrPipeServers.Stop("Service.ProcessUnhandledException", "Unhandled exception");
            LogManager.LogInformationAsync(EVENT_SOURCE, ExceptionManager.CustomizeException((Exception)args.ExceptionObject).ErrorMessage("Unhandled exception", true), false);
        }
        private void PrepareMatlabCacheLocation()
        {
            // matlab cache must be cleaned before dll invoking (service in propagnation mode use LocalSystem, ie repo in .../systemprofile/AppData/Local/Temp/)
            string user = Environment.UserName;
            LogManager.LogInformationAsync(EVENT_SOURCE, "Account: " + user, true);
            // Per-account cache path: a temp path of C:\Temp\ and user svc give
            // C:\Temp\svc\mcrCache9.4; GetTempPath ends with a separator, so none is added before
            // the user name.
            string mcrCacheLocation = Path.GetTempPath() + user + "\\mcrCache9.4"; 
            if (Directory.Exists(mcrCacheLocation))
            {
                // The recursive delete removes the folder with all its contents; a file still in
                // use makes it throw, which ends OnStart's try block.
                Directory.Delete(mcrCacheLocation, true);
                // Interactive output keeps the path on the same line; otherwise the path starts on
                // a new line of the entry.
                LogManager.LogInformationAsync(EVENT_SOURCE,"MATLAB Runtime cache cleaned:" + (Environment.UserInteractive ? " " : "\n") + mcrCacheLocation, true);
            }
            else
            {
                LogManager.LogInformationAsync(EVENT_SOURCE, "MATLAB Runtime cache not found:" + (Environment.UserInteractive ? " " : "\n") + mcrCacheLocation + "\n\n(It is normal, if MATLAB Runtime has never been used on this PC.)", true);
            }

        }
    }
}
