using System;

namespace Core.Tools
{
    /// <summary>
    /// Writes each entry as "LEVEL: message" to standard error.
    /// </summary>
    public class StandardErrorLogger : ILogger
    {
        public void Write(string level, string message)
        {
            Console.Error.WriteLine("{0}: {1}", level, message);
        }
    }
}
