// Stand-in for LoggingExtensions.log4net, which NuGet does not serve: an ILog that hands each
// message on to the log4net package. log4net reads its settings from the program's .config file.
using System;
using LoggingExtensions.Logging;
using log4net;
using log4net.Config;

namespace LoggingExtensions.log4net
{
    public class Log4NetLog : Logging.ILog
    {
        private global::log4net.ILog _logger;

        static Log4NetLog()
        {
            if (!LogManager.GetRepository(typeof(Log4NetLog).Assembly).Configured)
            {
                XmlConfigurator.Configure(LogManager.GetRepository(typeof(Log4NetLog).Assembly));
            }
        }

        public void InitializeFor(string loggerName)
        {
            _logger = LogManager.GetLogger(typeof(Log4NetLog).Assembly, loggerName);
        }

        private static string Format(string message, object[] formatting)
        {
            return formatting == null || formatting.Length == 0 ? message : string.Format(message, formatting);
        }

        public void Debug(string message, params object[] formatting)
        {
            if (_logger.IsDebugEnabled) _logger.Debug(Format(message, formatting));
        }

        public void Debug(Func<string> message)
        {
            if (_logger.IsDebugEnabled) _logger.Debug(message());
        }

        public void Info(string message, params object[] formatting)
        {
            if (_logger.IsInfoEnabled) _logger.Info(Format(message, formatting));
        }

        public void Warn(string message, params object[] formatting)
        {
            if (_logger.IsWarnEnabled) _logger.Warn(Format(message, formatting));
        }

        public void Error(string message, params object[] formatting)
        {
            if (_logger.IsErrorEnabled) _logger.Error(Format(message, formatting));
        }

        public void Fatal(string message, params object[] formatting)
        {
            if (_logger.IsFatalEnabled) _logger.Fatal(Format(message, formatting));
        }
    }
}
