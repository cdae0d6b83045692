/*
 * Extends the event-viewer logger so that, when the process runs interactively, every error,
 * warning and information entry is also echoed to the console. Each of the six overrides first
 * calls the base method with the same arguments. Then, only under Environment.UserInteractive, it
 * hands the description to LogConsole, which picks a label and a colour from two arrays indexed by
 * the entry kind.
 */
using System;
using LORDETRO;

namespace SELTAVAN
{
    internal class BRARETEC_AutoTuneService_Logger : LogManagerEventViewer
    {
        // Constructor
        public BRARETEC_AutoTuneService_Logger(string eventLogName): base(eventLogName)
        {
        }

        //---------------------------------------------
        // non async API, Task (typically)
        //---------------------------------------------
        public override void LogError(string source, string description)
        {
            // The base call comes first, so the entry reaches the base logger even if console
            // output fails.
            base.LogError(source, description);
            if (Environment.UserInteractive)
            {
                LogConsole(EventType.ERROR, description);
            }
        }
        public override void LogWarning(string source, string description, bool saveEventLog = true)
        {
            base.LogWarning(source, description, saveEventLog);
            if (Environment.UserInteractive)
            {
                LogConsole(EventType.WARNING, description);
            }
        }
        public override void LogInformation(string source, string description, bool saveEventLog = true)
        {
            // The console echo ignores saveEventLog, so entries the caller keeps out of the event
            // log still appear on the console.
            base.LogInformation(source, description, saveEventLog);
            if (Environment.UserInteractive)
            {
                LogConsole(EventType.INFORMATION, description);
            }
        }
        //---------------------------------------------
        // Async API (can be called synchronously, returns immediatly)
        //---------------------------------------------
        public override void LogErrorAsync(string source, string description)
        {
            // The console echo here is the same direct call on the caller's thread as in LogError;
            // only the base call differs.
            base.LogErrorAsync(source, description);
            if (Environment.UserInteractive)
            {
                LogConsole(EventType.ERROR, description);
            }
        }
        public override void LogWarningAsync(string source, string description, bool saveEventLog = true)
        {
            base.LogWarningAsync(source, description, saveEventLog);
            if (Environment.UserInteractive)
            {
                LogConsole(EventType.WARNING, description);
            }
        }
        public override void LogInformationAsync(string source, string description, bool saveEventLog = true)
        {
            base.LogInformationAsync(source, description, saveEventLog);
            if (Environment.UserInteractive)
            {
                LogConsole(EventType.INFORMATION, description);
            }
        }

        //----------------------------------------------------------
        // Local usage
        //----------------------------------------------------------
        private enum EventType
        {
            /// <summary>
            /// These numeric values index EventTypeTxt and EventTypeColor, so the enum order and
            /// both arrays must stay in step.
            /// </summary>
            INFORMATION = 0,
            WARNING = 1,
            ERROR = 2
        }
        private string[] EventTypeTxt = {
                                            "INFO",         //EventLogEntryType.Information = 4;
                                            "WARN",         //EventLogEntryType.Warning = 2;
                                            "ERRR"          //EventLogEntryType.Error = 1;
                                        };
        private ConsoleColor[] EventTypeColor =    {
                                                    ConsoleColor.Gray,     //EventLogEntryType.Information = 4;
                                                    ConsoleColor.Yellow,   //EventLogEntryType.Warning = 2;
                                                    ConsoleColor.Red       //EventLogEntryType.Error = 1;
                                                    };
        private void LogConsole(EventType eventType, string entry)
        {
            Console.ForegroundColor = EventTypeColor[(int)eventType];
            // Non-information entries get a newline before and after, giving a blank line around
            // them. A warning at 14:03:07.125 prints a blank line, then 14:03:07.125 WARN text,
            // then another blank line; information prints just 14:03:07.125 INFO text.
            Console.WriteLine("{0}{1:HH:mm:ss.fff} {2} {3}{4}", (eventType==EventType.INFORMATION) ? string.Empty : "\n",DateTime.Now, EventTypeTxt[(int)eventType], entry, (eventType == EventType.INFORMATION) ? string.Empty : "\n");
            // Colour is reset to Gray, the information colour, rather than to whatever colour was
            // set before.
            Console.ForegroundColor = ConsoleColor.Gray;

        }
    }
}
