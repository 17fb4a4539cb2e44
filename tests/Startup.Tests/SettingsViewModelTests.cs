/*
 * Checks that SettingsViewModel.SavePrinterChoice stores a printer's profile and output choices in
 * the current user's registry, and that LoadPrinterChoice restores them for the same OEM and
 * printer. The constructor creates the OEM folder under ProgramData/Prilaria/<product>. Dispose
 * removes that folder and the product's registry tree, so each test starts with nothing stored,
 * since xUnit runs each test on a new instance. Stored reads one value straight from the printer's
 * subkey to see exactly what a save wrote.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Startup.Tests
{
    /// <summary>
    /// Stores a printer's choice as the main window does once PrintingSettingsWindow is confirmed,
    /// under an installed OEM's product folder, and reads it where that window reads it back.
    /// </summary>
    public class SettingsViewModelTests : IDisposable
    {
        private const string Oem = "StartupTestOem";
        private const string Printer = @"\\server\Office PDF";
        /// <summary>
        /// Used by both the folder path and the registry key, so the constructor, Stored and
        /// Dispose all address the same product.
        /// </summary>
        private readonly string product = "StartupTests " + Assembly.GetEntryAssembly().GetName().Version.Major;
        private readonly string productFolder;

        public SettingsViewModelTests()
        {
            productFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prilaria", product);
            Directory.CreateDirectory(Path.Combine(productFolder, Oem));
        }

        public void Dispose()
        {
            Directory.Delete(productFolder, true);
            // Passing false keeps this from throwing when a test wrote nothing under the product
            // key.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Prilaria\" + product, false);
        }

        private object Stored(string name)
        {
            // The printer's subkey is its name with each backslash turned into a comma, so
            // \\server\Office PDF becomes ,,server,Office PDF.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Prilaria\" + product + @"\" + Oem + @"\,,server,Office PDF"))
                return key.GetValue(name);
        }

        [Fact]
        public void AskingEachTimeKeepsTheProfileChosenBefore()
        {
            Guid profile = Guid.NewGuid();
            var settings = new SettingsViewModel { UseProfile = true, SelectedProfileGuid = profile.ToString() };
            settings.SavePrinterChoice(Oem, Printer);
            // Switching to ask-each-time and saving again must leave the GUID from the first save
            // in place; the asserts show it is stored wrapped in braces.
            settings.UseProfile = false;
            settings.ShowSelectProfile = true;
            settings.SavePrinterChoice(Oem, Printer);

            Assert.Equal("1", Stored("ShowSelectProfileDialog"));
            Assert.Equal("{" + profile + "}", Stored("ActiveProfileGUID"));
        }

        [Fact]
        public void DefaultSettingsStopAskingAndDropTheProfile()
        {
            var settings = new SettingsViewModel { ShowSelectProfile = true };
            settings.SavePrinterChoice(Oem, Printer);
            settings = new SettingsViewModel { UseProfile = true, SelectedProfileGuid = Guid.NewGuid().ToString() };
            settings.SavePrinterChoice(Oem, Printer);
            settings.UseProfile = false;
            settings.UseDefaultSettings = true;
            settings.SavePrinterChoice(Oem, Printer);

            // Choosing default settings turns the dialog flag back to 0 and also empties the
            // stored GUID, even though a profile was saved before.
            Assert.Equal("0", Stored("ShowSelectProfileDialog"));
            Assert.Equal("", Stored("ActiveProfileGUID"));
        }

        [Fact]
        public void DefaultSettingsComeBackForTheSamePrinter()
        {
            new SettingsViewModel { UseDefaultSettings = true, MergeAllDocs = true, FolderName = @"C:\out", FileName = "report" }.SavePrinterChoice(Oem, Printer);
            // ConvertEachDoc is set before loading and is overwritten by the stored merge choice,
            // so loading replaces these fields rather than combining them with what is already
            // set.
            var settings = new SettingsViewModel { ConvertEachDoc = true };
            settings.LoadPrinterChoice(Oem, Printer);

            Assert.True(settings.MergeAllDocs);
            Assert.False(settings.ConvertEachDoc);
            Assert.Equal(@"C:\out", settings.FolderName);
            Assert.Equal("report", settings.FileName);
        }
    }
}
