/*
 * Writes debug trace lines to a fixed log file. Both methods are Conditional on DEBUG_LOGGING, so
 * calls to them vanish unless that symbol is defined. ResetLog overwrites the file with a start
 * header, and LogLine appends "time : class : function : message".
 */
namespace ActiveNet
{
    using System;
    using System.Diagnostics;
    using System.IO;

    internal sealed class Logging
    {
        [Conditional("DEBUG_LOGGING")]
        internal static void ResetLog()
        {
            StreamWriter sw = File.CreateText(@"C:\Documents and Settings\user.EXAMPLE\Desktop\Test\ActiveNet Log.txt");
            sw.WriteLine("Started: " + DateTime.Now.ToLongTimeString());
            sw.WriteLine("========================================================================");
            sw.Close();
        }

        [Conditional("DEBUG_LOGGING")]
        internal static void LogLine(string className, string function, string message)
        {
            StreamWriter sw = File.AppendText(@"C:\Documents and Settings\user.EXAMPLE\Desktop\Test\ActiveNet Log.txt");
            sw.WriteLine(DateTime.Now.ToLongTimeString() + " : " + className + " : " + function + " : " + message);
            sw.Close();
        }
    }
}
