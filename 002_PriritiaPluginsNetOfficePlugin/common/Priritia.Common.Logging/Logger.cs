using System;
using System.Globalization;

namespace Priritia.Common.Logging
{
    /// <summary>
    /// Named logger writing one line per entry to the standard error stream. Entries below
    /// MinimumLevel are dropped.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// Severities, lowest first. The aliases carry the value of the level they stand for.
        /// </summary>
        public enum Level
        {
            NotImportant,
            Debug,
            Info,
            Information = Info,
            Warn,
            Warning = Warn,
            Caution = Warn,
            Error,
            ERROR = Error,
            Exception = Error
        }

        private static readonly string[] LevelNames = { "TRACE", "DEBUG", "INFO", "WARN", "ERROR" };
        private readonly string m_name;

        public Logger(string name)
        {
            m_name = name;
        }

        /// <summary>
        /// Lowest level written, for every logger of the process.
        /// </summary>
        public static Level MinimumLevel { get; set; } = Level.Info;

        public void Log(Level level, string message)
        {
            if (level < MinimumLevel)
                return;

            Console.Error.WriteLine("{0:HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, LevelNames[(int)level], m_name, message);
        }

        public void Error(string message)
        {
            Log(Level.Error, message);
        }

        public void Warn(string message)
        {
            Log(Level.Warn, message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            LogFormat(Level.Debug, format, args);
        }

        public void InfoFormat(string format, params object[] args)
        {
            LogFormat(Level.Info, format, args);
        }

        public void WarnFormat(string format, params object[] args)
        {
            LogFormat(Level.Warn, format, args);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            LogFormat(Level.Error, format, args);
        }

        /// <summary>
        /// The text is formatted only when the entry is written.
        /// </summary>
        private void LogFormat(Level level, string format, object[] args)
        {
            if (level >= MinimumLevel)
                Log(level, string.Format(CultureInfo.InvariantCulture, format, args));
        }
    }
}
