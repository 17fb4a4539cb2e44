// Stand-in for printerutils.exe, the utility of the product's printer driver that installs and
// removes the product's virtual printers (a device's installer, not part of this build). It takes
// the same arguments, "/key=value" separated by spaces (values may hold spaces):
//     /op=2 /pn=<printer> /po=<port> /dn=<driver> /oem=<oem> [/pg=<{guid}>] [other settings]   adds
//     /op=5 /pn=<printer> /oem=<oem> /dn=<driver>                                              removes
// Instead of the spooler it keeps a record of the printers, at NovaUtil.PrinterUtils.RecordPath
// (<CommonApplicationData>/printerutils/printers.txt): one printer a line, its name, then the other
// arguments as key=value, separated by tabs. An added printer keeps the /pg GUID it is given, else
// gets a new one; adding a name that is recorded replaces it; one added as the default printer (/dp=Yes)
// is the only one. PrinterUtils reads its printer list, their OEM ids, GUIDs, ports and settings from
// this record where there is no spooler.
// Exit code 0 when done, 1 when the operation is unknown, has no printer name, or removes a printer
// that is not recorded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PrinterUtilsStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var values = new Dictionary<string, string>();
            foreach (string part in (" " + string.Join(" ", args)).Split(new[] { " /" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int pos = part.IndexOf('=');
                if (pos > 0)
                    values[part.Substring(0, pos).ToLower()] = part.Substring(pos + 1).Trim().Replace("\t", " ");
            }

            string op, printer;
            values.TryGetValue("op", out op);
            if (!values.TryGetValue("pn", out printer) || printer.Length == 0)
                return 1;

            string record = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "printerutils", "printers.txt");
            Directory.CreateDirectory(Path.GetDirectoryName(record));
            List<string> lines = File.Exists(record) ? File.ReadAllLines(record).ToList() : new List<string>();
            int removed = lines.RemoveAll(line => line.Split('\t')[0] == printer);

            if (op == "2")
            {
                string guid;
                if (!values.TryGetValue("pg", out guid) || guid.Length == 0)
                    values["pg"] = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
                string dp;
                if (values.TryGetValue("dp", out dp) && dp == "Yes")
                    lines = lines.Select(line => line.Replace("\tdp=Yes", "\tdp=No")).ToList();
                lines.Add(printer + "\t" + string.Join("\t", values.Where(v => v.Key != "op" && v.Key != "pn").Select(v => v.Key + "=" + v.Value)));
            }
            else if (op != "5" || removed == 0)
                return 1;

            File.WriteAllLines(record, lines);
            return 0;
        }
    }
}
