using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using Ops;

namespace Startup
{
    /// <summary>
    /// What PrintingSettingsWindow shows and edits: where the settings come from (a profile, the
    /// default settings or a profile asked for at print time), merging or converting each document,
    /// the output folder and file name, the profile's file-name preview, and the macro delimiters.
    /// </summary>
    public class SettingsViewModel : INotifyPropertyChanged
    {
        private bool showSelectProfile, useDefaultSettings, useProfile, mergeAllDocs, convertEachDoc, showName;
        private string selectedProfileGuid, fileNameView, folderName, fileName;

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, string name)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public bool ShowSelectProfile { get { return showSelectProfile; } set { Set(ref showSelectProfile, value, "ShowSelectProfile"); } }
        public bool UseDefaultSettings { get { return useDefaultSettings; } set { Set(ref useDefaultSettings, value, "UseDefaultSettings"); } }
        public bool UseProfile { get { return useProfile; } set { Set(ref useProfile, value, "UseProfile"); } }
        public bool MergeAllDocs { get { return mergeAllDocs; } set { Set(ref mergeAllDocs, value, "MergeAllDocs"); } }
        public bool ConvertEachDoc { get { return convertEachDoc; } set { Set(ref convertEachDoc, value, "ConvertEachDoc"); } }
        /// <summary>The chosen profile's id as Guid.ToString() gives it (lower case, no braces).</summary>
        public string SelectedProfileGuid { get { return selectedProfileGuid; } set { Set(ref selectedProfileGuid, value, "SelectedProfileGuid"); } }
        /// <summary>The chosen profile's file name, shown when the profile saves without asking.</summary>
        public string FileNameView { get { return fileNameView; } set { Set(ref fileNameView, value, "FileNameView"); } }
        public bool ShowName { get { return showName; } set { Set(ref showName, value, "ShowName"); } }
        public string FolderName { get { return folderName; } set { Set(ref folderName, value, "FolderName"); } }
        public string FileName { get { return fileName; } set { Set(ref fileName, value, "FileName"); } }
        /// <summary>The OEM's macro delimiters, "macroStart" and "macroEnd", when its customization sets them.</summary>
        public Dictionary<string, object> Macros { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Keeps the choice for the printer where PrintingSettingsWindow reads it back and the
        /// Profile Manager shares it, HKCU SOFTWARE\Prilaria\&lt;product&gt; &lt;major&gt;\&lt;oem&gt;\&lt;printer,
        /// its backslashes as commas&gt;: ShowSelectProfileDialog "1" to ask each time, else "0";
        /// ActiveProfileGUID the profile chosen ("{id}"), or empty for the default settings, which
        /// keep MergeAllDocs and ConvertEachDoc ("1" or "0"), FolderName and FileName beside it.
        /// </summary>
        public void SavePrinterChoice(string oemID, string printerName)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(PrinterKey(oemID, printerName)))
            {
                key.SetValue("ShowSelectProfileDialog", ShowSelectProfile ? "1" : "0");
                if (UseProfile)
                    key.SetValue("ActiveProfileGUID", "{" + SelectedProfileGuid + "}");
                else if (UseDefaultSettings)
                {
                    key.SetValue("ActiveProfileGUID", string.Empty);
                    key.SetValue("MergeAllDocs", MergeAllDocs ? "1" : "0");
                    key.SetValue("ConvertEachDoc", ConvertEachDoc ? "1" : "0");
                    key.SetValue("FolderName", FolderName ?? string.Empty);
                    key.SetValue("FileName", FileName ?? string.Empty);
                }
            }
        }

        /// <summary>Gives back the default settings SavePrinterChoice kept for the printer; unset when it kept none.</summary>
        public void LoadPrinterChoice(string oemID, string printerName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(PrinterKey(oemID, printerName)))
            {
                MergeAllDocs = key?.GetValue("MergeAllDocs") as string == "1";
                ConvertEachDoc = key?.GetValue("ConvertEachDoc") as string == "1";
                FolderName = key?.GetValue("FolderName") as string;
                FileName = key?.GetValue("FileName") as string;
            }
        }

        private static string PrinterKey(string oemID, string printerName)
        {
            string product = Path.GetFileName(Path.GetDirectoryName(UtilOps.GetOemFolder(oemID)));
            return @"SOFTWARE\Prilaria\" + product + "\\" + oemID + "\\" + printerName.Replace('\\', ',');
        }
    }
}
