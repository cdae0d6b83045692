using System.Diagnostics;
using System.Reflection;
using System;

namespace LORDETRO
{
    /// <summary>Manages event log and defines log levels (Information, Warning, Error)</summary>
    public class LogManagerEventViewer : ILogger
    {
        /// <summary>Event Viewer event log name where to save events</summary>
        private string eventLogName;

        /// <summary>
        /// EventLogManager constructor
        /// </summary>
        /// <param name="eventLogName">Event Viewer event log name where to save events</param>
        public LogManagerEventViewer(string eventLogName)
        {
            // This log name is only used when a source is first registered. An existing source
            // stays bound to whichever log it was created in.
            this.eventLogName = eventLogName;
        }

        /// <summary>
        /// Saves error message in Windows Event Viewer
        /// </summary>
        /// <param name="source">source of the event</param>
        /// <param name="description">description of the event</param>
        public virtual void LogError(string source, string description)
        {
            // The Async variants below call the same synchronous SaveEventLog, so every method
            // here writes before returning.
            SaveEventLog(source, description, EventLogEntryType.Error);
        }

        /// <summary>
        /// Saves warning message in Windows Event Viewer
        /// </summary>
        /// <param name="source">source of the event</param>
        /// <param name="description">description of the event</param>
        /// <param name="saveEventLog">Indicates if what will be saved in event log</param>
        public virtual void LogWarning(string source, string description, bool saveEventLog = true)
        {
            SaveEventLog(source, description, EventLogEntryType.Warning);
        }

        /// <summary>
        /// Saves information message in Windows Event Viewer
        /// </summary>
        /// <param name="source">source of the event</param>
        /// <param name="description">description of the event</param>
        /// <param name="saveEventLog">Indicates if what will be saved in event log</param>
        public virtual void LogInformation(string source, string description, bool saveEventLog = true)
        {
            SaveEventLog(source, description, EventLogEntryType.Information);
        }

        /// <summary>
        /// Saves error async message in Windows Event Viewer
        /// </summary>
        /// <param name="source">source of the event</param>
        /// <param name="description">description of the event</param>
        public virtual void LogErrorAsync(string source, string description)
        {
            SaveEventLog(source, description, EventLogEntryType.Error);
        }

        /// <summary>
        /// Saves warning async message in Windows Event Viewer
        /// </summary>
        /// <param name="source">source of the event</param>
        /// <param name="description">description of the event</param>
        /// <param name="saveEventLog">Indicates if what will be saved in event log</param>
        public virtual void LogWarningAsync(string source, string description, bool saveEventLog = true)
        {
            SaveEventLog(source, description, EventLogEntryType.Warning);
        }

        /// <summary>
        /// Saves information async message in Windows Event Viewer
        /// </summary>
        /// <param name="source">source of the event</param>
        /// <param name="description">description of the event</param>
        /// <param name="saveEventLog">Indicates if what will be saved in event log</param>
        public virtual void LogInformationAsync(string source, string description, bool saveEventLog = true)
        {
            SaveEventLog(source, description, EventLogEntryType.Information);
        }

        /// <summary>
        /// Saves event in event log
        /// </summary>
        /// <param name="source">event source name</param>
        /// <param name="description">event descriptiom</param>
        /// <param name="typeEntry">event type</param>
        private void SaveEventLog(string source, string description, EventLogEntryType typeEntry)
        {
            try
            {
                // Removes a single pair of surrounding double quotes, which some callers add.
                // Strings shorter than 2 characters are left as they are.
                if (description.Length >= 2 && description[0] == '"' && description[description.Length - 1] == '"')
                    description = description.Substring(1, description.Length - 2);

                // Converts the markup tokens used in descriptions into plain line breaks for the
                // Event Viewer. "<TC>" becomes a blank line and "</TC>" is dropped.
                description = description.Replace("<BR>", "\n");
                description = description.Replace("<TC>", "\n\n");
                description = description.Replace("</TC>", "");

                // Creating an event source needs administrative rights. When it fails, the catch
                // below reports the failure instead.
                if (EventLog.SourceExists(source) == false)
                    EventLog.CreateEventSource(source, eventLogName);

                // Caps the entry at 24000 characters. For example, a 30000-character text keeps
                // its first 23985 characters, and the 15-character suffix brings the total back to
                // exactly 24000.
                if (description.Length > 24000)
                {
                    string truncatedMsg = "... (truncated)";
                    description = description.Substring(0, 24000 - truncatedMsg.Length);
                    description += truncatedMsg;
                }

                EventLog.WriteEntry(source, description, typeEntry);
            }
            catch (Exception saveException)
            {
                // Logging must never throw into the caller. A failure is reported under the
                // "Application Error" source, and if that also fails it is silently dropped.
                try
                {
                    EventLog.WriteEntry("Application Error", string.Format("Assembly: {0}\n\nLogging error: {1}", Assembly.GetExecutingAssembly().GetName().Name, saveException.Message), EventLogEntryType.Error);
                }
                catch{}
            }
        }
    }
}
