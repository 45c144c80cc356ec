// Stand-in for the tool radio service (the host of RenteVia's ToolCommandScheduler) together with
// the radio dongle and its tools, none of which are in this repository. For trying and testing only.
using System;
using System.Linq;
using RenteVia;

namespace ToolRadio
{
    internal static class Program
    {
        /// <summary>
        /// ToolRadio.exe &lt;database&gt; &lt;toolId&gt;... : runs the scheduler on the database with the
        /// given tools present, until Enter or the end of standard input.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: ToolRadio.exe <database> <toolId>...");
                return 1;
            }

            var toolIds = args.Skip(1).Select(int.Parse).ToArray();

            LogConsole.LogLevel = LogConsole.Level.Information;
            LogConsole.LogWriteLine += (sender, e) => Console.WriteLine("{0:HH:mm:ss.fff} {1}", DateTime.Now, e.Message);

            using (var host = new RadioServiceHost(args[0], new SimulatedDongle(toolIds)))
            {
                host.Start();
                Console.WriteLine("Tool radio on {0}, tools present: {1}. Enter or end of input stops it.", args[0], string.Join(" ", toolIds));
                Console.ReadLine();
            }

            return 0;
        }
    }
}
