using System.Collections.Concurrent;
using Core.Tools;

namespace Core.Tests
{
    /// <summary>
    /// Keeps each entry as "LEVEL: message".
    /// </summary>
    public class CapturingLogger : ILogger
    {
        public readonly ConcurrentQueue<string> Entries = new ConcurrentQueue<string>();

        public void Write(string level, string message)
        {
            Entries.Enqueue(level + ": " + message);
        }
    }
}
