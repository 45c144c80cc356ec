/*
 * Provides static logging calls keyed by EventID. Each call resolves the id to its template
 * through LogEvent and forwards the template and parameters to the matching level method of one
 * shared LogConsole. The type parameter is not used when choosing the logger: EventID<T> returns
 * the same instance whatever id or type is given.
 */
using System;

namespace RenteVia
{
    public static class LogWrapper
    {
        /// <summary>
        /// A single shared instance is the sender of every LogWriteLine event raised through this
        /// class.
        /// </summary>
        private static LogConsole Log = new LogConsole();
        public static LogConsole EventID<T>(EventID id)
        {
            return Log;
        }
        /// <summary>
        /// Both parameters default to null. For example, Error&lt;X&gt;(EventID.TRSComPortError,
        /// "COM3") produces "TRS Com Port error: COM3" when LogLevel is Error or lower.
        /// </summary>
        public static void Verbose<T>(EventID id, object param = null, object param2 = null)
        {
            EventID<T>(id).Verbose(LogEvent.ToString(id), param, param2);
        }
        public static void Debug<T>(EventID id, object param = null, object param2 = null)
        {
            EventID<T>(id).Debug(LogEvent.ToString(id), param, param2);
        }
        public static void Information<T>(EventID id, object param = null, object param2 = null)
        {
            EventID<T>(id).Information(LogEvent.ToString(id), param, param2);
        }
        public static void Warning<T>(EventID id, object param = null, object param2 = null)
        {
            EventID<T>(id).Warning(LogEvent.ToString(id), param, param2);
        }
        public static void Error<T>(EventID id, object param = null, object param2 = null)
        {
            EventID<T>(id).Error(LogEvent.ToString(id), param, param2);
        }
        /// <summary>
        /// The exception overloads let LogConsole append the exception message after the filled
        /// template.
        /// </summary>
        public static void Error<T>(EventID id, Exception ex, object param = null, object param2 = null)
        {
            EventID<T>(id).Error(ex, LogEvent.ToString(id), param, param2);
        }
        public static void Fatal<T>(EventID id, object param = null, object param2 = null)
        {
            EventID<T>(id).Fatal(LogEvent.ToString(id), param, param2);
        }
        public static void Fatal<T>(EventID id, Exception ex, object param = null, object param2 = null)
        {
            EventID<T>(id).Fatal(ex, LogEvent.ToString(id), param, param2);
        }
    }
}
