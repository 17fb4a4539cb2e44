/*
 * Takes the text after the first '=' in the first argument as the ID, sends that ID's telemetry,
 * then exits.
 */
using System;
using System.Linq;

namespace GoogleAnalytics
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Count() == 0) return;
            var oemID = args[0].Split('=')[1];

            Protocol chunk = new Protocol();
            chunk.TrySendData(oemID);
            Environment.Exit(0);
        }
    }
}
