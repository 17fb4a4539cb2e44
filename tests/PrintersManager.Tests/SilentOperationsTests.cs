using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using NovaPDFUtils.NovaUtil;
using ServiceClient.WAFService;
using Xunit;

namespace PrintersManager.Tests
{
    /// <summary>The WAF service in this process, for the tests' OEM.</summary>
    public class ServiceFixture : global::Tests.Shared.InProcessService
    {
        public ServiceFixture() : base(SilentOperationsTests.Oem)
        {
        }
    }

    /// <summary>
    /// The silent runs of the printers manager (App.Application_Startup: /add, /set, /remove) live in
    /// WPF classes, which cannot run under Mono. These follow their steps outside them: the driver
    /// utility (its stand-in) started with the arguments App and PrinterAction build, the printer
    /// read back through PrinterUtils, and its profile data stored in the WAF service; so also the
    /// printer's settings as the main window lists them for the Modify dialog.
    /// </summary>
    public class SilentOperationsTests : IClassFixture<ServiceFixture>
    {
        internal const string Oem = "TestPrinters";
        private readonly WAFServiceContract client;

        public SilentOperationsTests(ServiceFixture service)
        {
            client = new WAFServiceContractClient(new BasicHttpBinding(), new EndpointAddress(service.Address));
        }

        /// <summary>Starts the utility from the folder beside the program, as App and PrinterAction do, and waits for it.</summary>
        private static int RunPrinterUtils(string arguments)
        {
            string path = Path.Combine(Path.GetDirectoryName(typeof(SilentOperationsTests).Assembly.Location), "printerutils.exe");
            Process process = Process.Start(new ProcessStartInfo { FileName = path, Arguments = arguments, UseShellExecute = true });
            process.WaitForExit(10000);
            return process.ExitCode;
        }

        /// <summary>The arguments of App's silent /add (the driver's name and the service port are examples).</summary>
        private static int Add(string printer, string port)
        {
            return RunPrinterUtils("/op=2 /po=" + port + " /dn=Driver 10  /pn=" + printer + " /oem=" + Oem + " /sp=8501");
        }

        /// <summary>The arguments of PrinterAction.DeletePrinter.</summary>
        private static int Remove(string printer)
        {
            return RunPrinterUtils("/op=5 /pn=" + printer + " /oem=" + Oem + " /dn=Driver 10");
        }

        [Fact]
        public void AddedPrinterBelongsToItsOemWithAGuidUntilItIsRemoved()
        {
            string printer = "Test Printer " + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                Assert.Equal(0, Add(printer, "TestPort1"));

                Assert.Contains(printer, PrinterUtils.GetPrinters());
                Assert.True(PrinterUtils.IsPrinterOemId(printer, Oem));
                Assert.False(PrinterUtils.IsPrinterOemId(printer, "OtherOem"));
                Assert.Equal("TestPort1", PrinterUtils.GetPrinterInfo(printer).pPortName);
                // App drops the braces before the GUID goes to the service.
                string guid = PrinterUtils.GetPrinterGUID(printer);
                Assert.Matches("^\\{[0-9A-F-]{36}\\}$", guid);

                Assert.Equal(0, Remove(printer));
                Assert.DoesNotContain(printer, PrinterUtils.GetPrinters());
                Assert.False(PrinterUtils.IsPrinterOemId(printer, Oem));
            }
            finally
            {
                Remove(printer);
            }
        }

        [Fact]
        public void ListedPrinterCarriesTheSettingsItWasAddedWith()
        {
            string printer = "Test Printer " + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                // The arguments of PrinterAction.AddPrinter for a printer with other values than a new one's.
                Assert.Equal(0, RunPrinterUtils("/op=2 /po=TestPort3 /dn=Driver 10 /pn=" + printer + " /oem=" + Oem + " /sp=8501 /dp=Yes"
                    + " /dps=8 /dpn=Poster /dpd=A poster /dpl=" + (5940 / (double)100) + " /dpw=" + (4200 / (double)100)
                    + " /dpr=300 /dco=3 /dor=2 /dcl=1 /dsc=80 /mco=50 /acp=0 /acr=0 /acc=1 /acl=0 /acs=0 /aco=0 /shp=0 /shn="));

                // As MainWindow.GetPrintersByOEMID fills it, so that Modify sends these values again.
                PrinterData data = new PrinterData { Printer = printer }.ReadSettings(PrinterUtils.GetPrinterSettings(printer));
                Assert.True(data.DefaultPrinter);
                Assert.Equal(8, data.PageSizeID);
                Assert.True(data.UseCustomPageSize);
                Assert.Equal("Poster", data.PageName);
                Assert.Equal("A poster", data.PageDescription);
                Assert.Equal(5940, data.PageHeight);
                Assert.Equal(4200, data.PageWidth);
                Assert.Equal(300, data.SelectedPageResolution);
                Assert.Equal(3, data.Copies);
                Assert.Equal(PaperOrientation.Landscape, data.Orientation);
                Assert.True(data.Collate);
                Assert.Equal(80, data.Scale);
                Assert.Equal(50, data.MaxCopies);
                Assert.Equal(new[] { false, false, true, false, false, false }, new[] { data.AllowPaperChange, data.AllowResolutionChange,
                    data.AllowCopiesChange, data.AllowCollateChange, data.AllowScaleChange, data.AllowOrientationChange });

                // Modify back to an existing size: the name stays in its disabled box, yet the printer reopens with that size.
                data.UseCustomPageSize = false;
                data.PageSizeID = 9;
                Assert.Equal(0, RunPrinterUtils("/op=2 /po=TestPort3 /dn=Driver 10 /pn=" + printer + " /oem=" + Oem + data.PageSizeArguments()));
                data = new PrinterData { Printer = printer }.ReadSettings(PrinterUtils.GetPrinterSettings(printer));
                Assert.False(data.UseCustomPageSize);
                Assert.Equal(9, data.PageSizeID);
            }
            finally
            {
                Remove(printer);
            }
        }

        [Fact]
        public void SilentSetStoresTheActiveProfileAndDialogFlagsOfTheOemsPrinter()
        {
            string printer = "Test Printer " + Guid.NewGuid().ToString("N").Substring(0, 8);
            string profile = Guid.NewGuid().ToString();
            try
            {
                Assert.Equal(0, Add(printer, "TestPort2"));

                // /set as App runs it: only for a printer of this OEM, the GUID without its braces.
                Assert.True(PrinterUtils.IsPrinterOemId(printer, Oem));
                string printerGUID = PrinterUtils.GetPrinterGUID(printer);
                printerGUID = printerGUID.Substring(1, printerGUID.Length - 2);
                Assert.Equal("", client.UpdatePrinterData(new PrinterProfilesData
                {
                    PrinterGuid = printerGUID,
                    ActiveProfile = profile,
                    AllowPrivateProfiles = false,
                    ShowSelectProfile = true,
                    AllowHideDialog = false
                }, Oem));

                PrinterProfilesData stored = client.GetPrinterData(printerGUID, Oem);
                Assert.Equal(profile, stored.ActiveProfile);
                Assert.Equal(false, stored.AllowPrivateProfiles);
                Assert.Equal(true, stored.ShowSelectProfile);
                Assert.Equal(false, stored.AllowHideDialog);
            }
            finally
            {
                Remove(printer);
            }
        }
    }
}
