using System;
using LoggingExtensions.Logging;

namespace GaldaLor.RecoveryManager.Log
{
    /// <summary>
    /// The logger for an object's type, a Type, or a name.
    /// </summary>
    public static class LogExtensions
    {
        public static ILog Log<T>(this T obj)
        {
            var type = obj as Type ?? (obj == null ? typeof(T) : obj.GetType());
            return type.FullName.Log();
        }

        public static ILog Log(this string objectName)
        {
            return LoggingExtensions.Logging.Log.GetLoggerFor(objectName);
        }
    }
}
