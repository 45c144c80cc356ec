/*
 * Routes log messages to subscribers of a static event, filtered by a process-wide minimum level.
 * Each level method formats its message with two arguments and passes it to WriteLine only when
 * LogLevel is at or below that method's own level. WriteLine wraps the text in event arguments and
 * raises LogWriteLine with the calling instance as sender. Because LogLevel and the event are
 * static, every instance shares the same filter and the same subscribers. The exception overloads
 * append the exception's message to the formatted text.
 */
using System;

namespace RenteVia
{
    public class LogConsole
    {
        /// <summary>
        /// The numeric order matters: the filters compare levels as numbers, so Verbose (0) is the
        /// lowest and Fatal (5) the highest.
        /// </summary>
        public enum Level : byte
        {
            Verbose = 0,
            Debug,
            Information,
            Warning,
            Error,
            Fatal
        }

        public class LogConsoleEventArgs : EventArgs
        {
            public LogConsoleEventArgs(string message)
            {
                this.Message = message;
            }
            public string Message { get; private set; }
        }
        public delegate void LogConsoleEventHandler(object sender, LogConsoleEventArgs e);
        public static event LogConsoleEventHandler LogWriteLine;

        /// <summary>
        /// Starting at Verbose lets every message through until a caller raises LogLevel.
        /// </summary>
        static LogConsole()
        {
            LogLevel = Level.Verbose;
        }
        public static Level LogLevel { get; set; }

        internal void WriteLine(string line)
        {
            LogConsoleEventArgs e = new LogConsoleEventArgs(line);
            // With no subscriber the line is simply dropped.
            if (LogWriteLine != null)
                LogWriteLine(this, e);
        }
        internal void Verbose(string msg, object p1, object p2)
        {
            // With LogLevel set to Warning (3), this test reads 3 <= 0 and fails, so Verbose
            // output is suppressed; Error (4) and Fatal (5) still pass.
            if (LogLevel <= Level.Verbose)
            {
                // The message is formatted only after the level test passes, so suppressed
                // messages pay no formatting cost; null arguments format as empty text.
                WriteLine(String.Format(msg, p1, p2));
            }
        }
        internal void Debug(string msg, object p1, object p2)
        {
            if (LogLevel <= Level.Debug)
            {
                WriteLine(String.Format(msg, p1, p2));
            }
        }
        internal void Information(string msg, object p1, object p2)
        {
            if (LogLevel <= Level.Information)
            {
                WriteLine(String.Format(msg, p1, p2));
            }
        }
        internal void Warning(string msg, object p1, object p2)
        {
            if (LogLevel <= Level.Warning)
            {
                WriteLine(String.Format(msg, p1, p2));
            }
        }
        internal void Error(string msg, object p1, object p2)
        {
            if (LogLevel <= Level.Error)
            {
                WriteLine(String.Format(msg, p1, p2));
            }
        }
        internal void Fatal(string msg, object p1, object p2)
        {
            if (LogLevel <= Level.Fatal)
            {
                WriteLine(String.Format(msg, p1, p2));
            }
        }

        internal void Error(Exception ex, string msg, object p1, object p2)
        {
            if (LogLevel <= Level.Error)
            {
                // The formatted text is followed by " Exception: " and the exception's own
                // message, so a stack trace is not included.
                WriteLine(String.Format(msg, p1, p2) + " Exception: " + ex.Message);
            }
        }
        internal void Fatal(Exception ex, string msg, object p1, object p2)
        {
            if (LogLevel <= Level.Fatal)
            {
                WriteLine(String.Format(msg, p1, p2) + " Exception: " + ex.Message);
            }
        }
    }
}
