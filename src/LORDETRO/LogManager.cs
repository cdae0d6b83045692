namespace LORDETRO
{
    /// <summary>Defines a manager for event logs</summary>
    public static class LogManager
    {   
        /// <summary>Event logger member</summary>
        public static ILogger Logger { private get; set; }

        /// <summary>
        /// Saves error message in event
        /// </summary>
        /// <param name="source">source of the event</param>
        /// <param name="description">description of the event</param>
        public static void LogError(string source, string description)
        {
            // Logger must be assigned, usually once at service start, before any of these methods
            // is called. Only LogErrorAsync checks for null itself.
            Logger.LogError(source, description);
        }

        /// <summary>
        /// Saves warning message in event
        /// </summary>
        /// <param name="source">source of the event</param>
        /// <param name="description">description of the event</param>
        /// <param name="saveEventLog">Indicates if what will be saved in event log</param>
        public static void LogWarning(string source, string description, bool saveEventLog = false)
        {
            // The saveEventLog default here is false, while LogManagerEventViewer declares true.
            // The value passed on is always the one given at this call site, because the call goes
            // through ILogger.
            Logger.LogWarning(source, description, saveEventLog);
        }

        /// <summary>
        /// Saves information message in event
        /// </summary>
        /// <param name="source">source of the event</param>
        /// <param name="description">description of the event</param>
        /// <param name="saveEventLog">Indicates if what will be saved in event log</param>
        public static void LogInformation(string source, string description, bool saveEventLog = false)
        {
            Logger.LogInformation(source, description, saveEventLog);
        }

        /// <summary>
        /// Saves error async message in log
        /// </summary>
        /// <param name="source">source of the log</param>
        /// <param name="description">description of the log</param>
        public static void LogErrorAsync(string source, string description)
        {
            // When no logger has been set, this throws an explicit exception with a readable
            // message rather than failing on the null member.
            if (Logger != null)
                Logger.LogErrorAsync(source, description);
             else
                throw new System.Exception("Logger is null");
       }

        /// <summary>
        /// Saves warning async message in log
        /// </summary>
        /// <param name="source">source of the log</param>
        /// <param name="description">description of the log</param>
        /// <param name="saveEventLog">Indicates if what will be saved in event log</param>
        public static void LogWarningAsync(string source, string description, bool saveEventLog = false)
        {
            Logger.LogWarningAsync(source, description, saveEventLog);
        }

        /// <summary>
        /// Saves information async message in log
        /// </summary>
        /// <param name="source">source of the log</param>
        /// <param name="description">description of the log</param>
        /// <param name="saveEventLog">Indicates if what will be saved in event log</param>
       public static void LogInformationAsync(string source, string description, bool saveEventLog = false)
        {
            Logger.LogInformationAsync(source, description, saveEventLog);
        }
    }
}
