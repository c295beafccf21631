// Stand-in for a SATO GL printer: plays one printer per "address mac name type" group of arguments
// until the process is stopped, writing what it prints to stdout.
using System;
using System.Collections.Generic;
using System.Threading;

namespace SatoPrinterStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0 || args.Length % 4 != 0)
            {
                Console.Error.WriteLine("usage: SatoPrinter.exe <address> <mac, 12 hex digits> <name> <type> [...]");
                return 2;
            }
            List<SatoGLPrinter> printers = new List<SatoGLPrinter>();
            for (int i = 0; i < args.Length; i += 4)
            {
                SatoGLPrinter printer = new SatoGLPrinter(args[i], args[i + 1], args[i + 2], args[i + 3], Console.Out);
                printer.Start();
                printers.Add(printer);
                Console.WriteLine("SATO GL printer stand-in {0} ({1}) listening on {2}", args[i + 2], args[i + 1], args[i]);
            }
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
