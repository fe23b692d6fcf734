/*
 * Hands the arguments to ConsoleActivator and returns its result as exit code.
 */
using System;
using soldera.Extractor.Util;

namespace soldera.Extractor
{
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            return GeneralResAdapter.ConsoleActivator(args);
        }
    }
}
