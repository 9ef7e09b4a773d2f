using System.Collections.Generic;

namespace Core.Tools
{
    /// <summary>
    /// Hands each entry to every logger it holds. A message given with values is formatted with
    /// string.Format; a message alone is written as it is, so braces in it are kept.
    /// </summary>
    public class LoggersComposite
    {
        private readonly object syncRoot = new object();
        private List<ILogger> loggers = new List<ILogger>();

        public LoggersComposite(params ILogger[] loggers)
        {
            this.loggers.AddRange(loggers);
        }

        /// <summary>
        /// The list is replaced, not changed, so an entry being written keeps the loggers it
        /// started with.
        /// </summary>
        public void AddLogger(ILogger logger)
        {
            lock (syncRoot)
            {
                loggers = new List<ILogger>(loggers) { logger };
            }
        }

        public void RemoveLogger(ILogger logger)
        {
            lock (syncRoot)
            {
                var copy = new List<ILogger>(loggers);
                copy.Remove(logger);
                loggers = copy;
            }
        }

        public void LogDebug(string message, params object[] values)
        {
            Write("DEBUG", message, values);
        }

        public void LogInfo(string message, params object[] values)
        {
            Write("INFO", message, values);
        }

        public void LogWarning(string message, params object[] values)
        {
            Write("WARNING", message, values);
        }

        public void LogError(string message, params object[] values)
        {
            Write("ERROR", message, values);
        }

        private void Write(string level, string message, object[] values)
        {
            string text = values == null || values.Length == 0 ? message : string.Format(message, values);
            foreach (ILogger logger in loggers)
            {
                logger.Write(level, text);
            }
        }
    }
}
