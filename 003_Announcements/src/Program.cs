/*
 * Reads the oem, key and link settings from the command line and, only when all three are present,
 * fetches and saves announcements, then exits with code 0.
 */
using System;

namespace Announcements
{
    class Program
    {
        static void Main(string[] args)
        {
            string arg = string.Empty;
            string oemID = null;
            string key = null;
            string annLink = null;

            // Arguments are rejoined with spaces, so oem=A*key=B and *link=C given as two
            // arguments still split on '*' into three pairs once trimmed.
            foreach (string item in args)
            {
                arg += item + " ";
            }

            arg = arg.TrimEnd();


            foreach (var item in arg.Split('*'))
            {
                var kval = item.Trim().Split('=');
                // Names match case-insensitively, unknown names are ignored and a repeated name
                // keeps its last value.
                switch (kval[0].ToLower())
                {
                    case "oem":
                        oemID = kval[1];
                        break;
                    case "key":
                        key = kval[1];
                        break;
                    case "link":
                        annLink = kval[1];
                        break;
                }
            }

            if (!string.IsNullOrEmpty(oemID) && !string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(annLink))
            {
                Announcements ann = new Announcements(key, oemID, annLink);
                ann.ReadAnnouncements();
            }
            Environment.Exit(0);
        }
    }
}
