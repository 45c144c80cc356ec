/*
 * Starts the main form only when no other process already holds a mutex named from the assembly's
 * GUID attribute; otherwise it shows a message and exits.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace ActiveNet
{
    internal static class Program
    {
        /// <summary>
        ///     The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Requires a GuidAttribute on the assembly; without one, GetValue(0) on the empty
            // array throws.
            var appGuid = ((GuidAttribute) (Assembly.GetExecutingAssembly()
                .GetCustomAttributes(typeof(GuidAttribute), false)
                .GetValue(0))).Value;
            // The Global prefix makes the mutex name visible across all sessions on the machine,
            // so a second instance is detected even from another user's session.
            using (var mutex = new Mutex(false, "Global\\" + appGuid))
            {
                if (!mutex.WaitOne(0, false))
                {
                    MessageBox.Show("Instance of ActiveNet already running.", "ActiveNet");
                    return;
                }

                using (var mainform = new MainForm())
                {
                    Application.Run(mainform);
                }
            }
        }
    }
}
