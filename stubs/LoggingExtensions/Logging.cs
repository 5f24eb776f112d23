// Stand-in for the LoggingExtensions library (namespace LoggingExtensions.Logging), which NuGet
// does not serve: only the members that the project calls. Loggers come from the type given to
// InitializeWith, one per name.
using System;
using System.Collections.Concurrent;

namespace LoggingExtensions.Logging
{
    public interface ILog
    {
        void InitializeFor(string loggerName);
        void Debug(string message, params object[] formatting);
        void Debug(Func<string> message);
        void Info(string message, params object[] formatting);
        void Warn(string message, params object[] formatting);
        void Error(string message, params object[] formatting);
        void Fatal(string message, params object[] formatting);
    }

    public static class Log
    {
        private static Func<ILog> _factory = () => new NullLog();
        private static readonly ConcurrentDictionary<string, ILog> _loggers = new ConcurrentDictionary<string, ILog>();

        public static void InitializeWith<T>() where T : ILog, new()
        {
            _factory = () => new T();
            _loggers.Clear();
        }

        public static ILog GetLoggerFor(string objectName)
        {
            return _loggers.GetOrAdd(objectName ?? string.Empty, name =>
            {
                var log = _factory();
                log.InitializeFor(name);
                return log;
            });
        }
    }

    /// <summary>
    /// Used until InitializeWith names a logger type: drops every message.
    /// </summary>
    public class NullLog : ILog
    {
        public void InitializeFor(string loggerName) { }
        public void Debug(string message, params object[] formatting) { }
        public void Debug(Func<string> message) { }
        public void Info(string message, params object[] formatting) { }
        public void Warn(string message, params object[] formatting) { }
        public void Error(string message, params object[] formatting) { }
        public void Fatal(string message, params object[] formatting) { }
    }
}
