/*
 * Turns macro placeholders in settings text into values. MacroTemplates.ExpandMacro fills the
 * macros known before printing from the environment and the clock. For a multi-binding,
 * MacroPreviewConverter first maps the program's own delimiters back to square brackets and gives
 * document macros fixed sample words. It then hands the rest to ExpandMacro. Macros that neither
 * one knows stay in the text unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace NovaPDFUtils.NovaUtil
{
    /// <summary>
    /// The macros a settings text may hold, written "[Name]" (the program may choose other
    /// delimiters: GlobalValues "macroStart"/"macroEnd").
    /// </summary>
    public static class MacroTemplates
    {
        public const string DefaultFiles = "[DefaultFiles]";
        public const string DocumentName = "[DocumentName]";
        public const string DocumentTitle = "[DocumentTitle]";
        public const string DocumentSubject = "[DocumentSubject]";
        public const string DocumentAuthor = "[DocumentAuthor]";
        public const string Application = "[Application]";
        public const string Profile = "[Profile]";

        /// <summary>
        /// Replaces the macros known before printing: the default files folder (under the OEM's
        /// folder on a server), the computer, the user and the date and time.
        /// </summary>
        public static string ExpandMacro(string text, string oemID, bool isServer, string filesPath)
        {
            // Null or empty text comes back as is, so null stays null.
            if (string.IsNullOrEmpty(text))
                return text;
            // The clock is read once, so every date and time macro in one call shows the same
            // instant.
            DateTime now = DateTime.Now;
            // For example, filesPath "C:\Data" and oemID "X1" give "C:\Data\X1\DefaultFiles" on a
            // server and "C:\Data\DefaultFiles" otherwise. The parts are joined with a literal
            // backslash, so a trailing backslash in filesPath is doubled.
            string defaultFiles = isServer ? filesPath + "\\" + oemID + "\\DefaultFiles" : filesPath + "\\DefaultFiles";
            Dictionary<string, string> values = new Dictionary<string, string>
            {
                { DefaultFiles, defaultFiles },
                { "[Workstation]", Environment.MachineName },
                { "[UserName]", Environment.UserName },
                { "[Domain]", Environment.UserDomainName },
                { "[Date]", now.ToString("yyyy-MM-dd") },
                { "[Year]", now.ToString("yyyy") },
                { "[Month]", now.ToString("MM") },
                { "[Day]", now.ToString("dd") },
                { "[Time]", now.ToString("HH-mm-ss") },
                { "[Hour]", now.ToString("HH") },
                { "[Minute]", now.ToString("mm") },
                { "[Second]", now.ToString("ss") }
            };
            // Replacement is case-sensitive and only matches the bracket form, so the text must
            // already use "[" and "]". For example, "[Hour]h" at 9:05 becomes "09h".
            foreach (KeyValuePair<string, string> value in values)
                text = text.Replace(value.Key, value.Value);
            return text;
        }
    }

    /// <summary>
    /// Shows a text with its macros replaced: values[0] the text, values[1] the component's
    /// GlobalValues (delimiters, oemID, isServer, filesPath). Document macros get sample values.
    /// </summary>
    public class MacroPreviewConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A missing or non-string first value is shown as empty text.
            string text = values[0] as string ?? "";
            Dictionary<string, object> globals = values.Length > 1 ? values[1] as Dictionary<string, object> : null;
            // Without the globals dictionary, the text is shown as given: the program's delimiters
            // are untouched and no macro is replaced.
            if (globals == null)
                return text;
            // Delimiters are swapped back to brackets first because every template key uses "["
            // and "]". With "{" and "}", for example, "{Date}" becomes "[Date]". Any other
            // occurrence of those delimiter strings also turns into brackets.
            if (globals.ContainsKey("macroStart") && globals.ContainsKey("macroEnd"))
                text = text.Replace(globals["macroStart"].ToString(), "[").Replace(globals["macroEnd"].ToString(), "]");
            text = text.Replace(MacroTemplates.DocumentName, "Document")
                       .Replace(MacroTemplates.DocumentTitle, "Title")
                       .Replace(MacroTemplates.DocumentSubject, "Subject")
                       .Replace(MacroTemplates.DocumentAuthor, "Author")
                       .Replace(MacroTemplates.Application, "Application")
                       .Replace(MacroTemplates.Profile, "Profile");
            // ExpandMacro runs only when both oemID and filesPath are present; isServer counts as
            // false when it is absent.
            if (globals.ContainsKey("oemID") && globals.ContainsKey("filesPath"))
                text = MacroTemplates.ExpandMacro(text, globals["oemID"].ToString(),
                    globals.ContainsKey("isServer") && System.Convert.ToBoolean(globals["isServer"]), globals["filesPath"].ToString());
            return text;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The preview works one way only; a two-way binding reaches this exception.
            throw new NotSupportedException();
        }
    }
}
