namespace Core.Tools
{
    /// <summary>
    /// The process-wide log. By default it writes to standard error; callers add their own loggers
    /// to Instance.
    /// </summary>
    public static class Log
    {
        private static readonly LoggersComposite instance = new LoggersComposite(new StandardErrorLogger());

        public static LoggersComposite Instance
        {
            get { return instance; }
        }
    }
}
