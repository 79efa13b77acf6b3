namespace ELVIRIA.Windows.Client.Infrastructure.Log
{
    /// <summary>
    /// Writes entries to the program's log file.
    /// </summary>
    public interface ILogger
    {
        void LogInfo(string message);
        void LogError(string message);
        void LogDebug(string message);
    }
}
