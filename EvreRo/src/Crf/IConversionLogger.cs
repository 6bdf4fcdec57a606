namespace EvreRo.Crf
{
    /// <summary>
    /// Receives messages produced while converting a file; overloads with a line number and line
    /// text point to the offending input line.
    /// </summary>
    public interface IConversionLogger
    {
        /// <summary>
        /// Logs the informational message.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        void LogInfo(string msg);

        /// <summary>
        /// Logs the error.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="lineText">The text of the line in the file being parsed.</param>
        void LogError(string msg, int lineNumber, string lineText);

        /// <summary>
        /// Logs the warning.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        /// <param name="lineNumber">The line number.</param>
        /// <param name="lineText">The text of the line in the file being parsed.</param>
        void LogWarning(string msg, int lineNumber, string lineText);
        /// <summary>
        /// Overloads for messages not tied to a particular line of the parsed file.
        /// </summary>
        void LogWarning(string msg);
        void LogError(string msg);
    }
}
