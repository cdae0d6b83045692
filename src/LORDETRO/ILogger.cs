namespace LORDETRO
{
    /// <summary>Common interface for loggers</summary>
    public interface ILogger
    {
        /// <summary>
        /// Saves error message in log
        /// </summary>
        /// <param name="source">source of the log</param>
        /// <param name="description">description of the log</param>
        void LogError(string source, string description);

        /// <summary>
        /// Saves warning message in log
        /// </summary>
        /// <param name="source">source of the log</param>
        /// <param name="description">description of the log</param>
        /// <param name="saveEventLog">Indicates if what will be saved in event log</param>
        void LogWarning(string source, string description, bool saveEventLog);

        /// <summary>
        /// Saves information message in log
        /// </summary>
        /// <param name="source">source of the log</param>
        /// <param name="description">description of the log</param>
        /// <param name="saveEventLog">Indicates if what will be saved in event log</param>
        void LogInformation(string source, string description, bool saveEventLog);

        /// <summary>
        /// Saves error async message in log
        /// </summary>
        /// <param name="source">source of the log</param>
        /// <param name="description">description of the log</param>
        void LogErrorAsync(string source, string description);

        /// <summary>
        /// Saves warning async message in log
        /// </summary>
        /// <param name="source">source of the log</param>
        /// <param name="description">description of the log</param>
        /// <param name="saveEventLog">Indicates if what will be saved in event log</param>
        void LogWarningAsync(string source, string description, bool saveEventLog);

        /// <summary>
        /// Saves information async message in log
        /// </summary>
        /// <param name="source">source of the log</param>
        /// <param name="description">description of the log</param>
        /// <param name="saveEventLog">Indicates if what will be saved in event log</param>
        void LogInformationAsync(string source, string description, bool saveEventLog);
    }
}
