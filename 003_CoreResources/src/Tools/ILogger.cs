namespace Core.Tools
{
    /// <summary>
    /// Receives every log entry, with its level ("DEBUG", "INFO", "WARNING" or "ERROR").
    /// </summary>
    public interface ILogger
    {
        void Write(string level, string message);
    }
}
