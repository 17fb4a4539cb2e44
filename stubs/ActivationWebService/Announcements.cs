// Stand-in for the announcements part of the maker's activation web service (see Program.cs).
// Answers from the announcements file it was started with, read again on every request: one
// announcement a line, "context|code|end_date|display_days|min_height".
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ActivationWebService
{
    public static partial class Operations
    {
        public static string AnnouncementsFile;

        /// <summary>
        /// GetCtxAnnouncements(context, key, trialDay, language, …): the announcements of the
        /// context, as AnnWsdl elements.
        /// </summary>
        public static object GetCtxAnnouncements(string[] args)
        {
            return File.ReadAllLines(AnnouncementsFile)
                .Select(line => line.Split('|'))
                .Where(fields => fields.Length == 5 && fields[0] == args[0])
                .Select(fields => new XElement("AnnWsdl",
                    new XElement("code", fields[1]),
                    new XElement("end_date", fields[2]),
                    new XElement("display_days", fields[3]),
                    new XElement("min_height", fields[4])))
                .ToList();
        }
    }
}
