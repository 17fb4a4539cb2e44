/*
 * Exercises ControlsManagement against the WAF service that ServiceFixture hosts in this process,
 * which xUnit shares across the class's tests. Each test's constructor first deletes every
 * telemetry record stored for the OEM over SOAP, so Stored returns only that test's keys. AppData
 * supplies the app name, OEM, service address, extra info and interaction flag that
 * ControlsManagement reads for each record. Its fields are changed partway through a test to steer
 * what gets recorded and where it is sent.
 */
using System;
using System.Linq;
using System.ServiceModel;
using ServiceClient.WAFService;
using Telemetry;
using Xunit;

namespace Telemetry.Tests
{
    /// <summary>The WAF service in this process, for the tests' OEM.</summary>
    public class ServiceFixture : global::Tests.Shared.InProcessService
    {
        public ServiceFixture() : base(ControlsManagementTests.Oem)
        {
        }
    }

    /// <summary>
    /// Records through ControlsManagement as the programs' windows do, into an emptied telemetry
    /// store of the service, then reads the store back.
    /// </summary>
    public class ControlsManagementTests : IClassFixture<ServiceFixture>
    {
        internal const string Oem = "TestTelemetry";
        private readonly string address;

        private class AppData : IAppData
        {
            /// <summary>
            /// Changed during a test to point records at an unreachable port, or back at the hosted
            /// service.
            /// </summary>
            public string Address;
            public bool Interaction = true;
            public string Info = "";
            public string Predefined = "";

            public string GetAppName() { return "Monitor"; }
            public string GetOemID() { return Oem; }
            public string GetRemoteAddress() { return Address; }
            public string GetAdditionalInfo() { return Info; }
            public string GetSecondAdditionalInfo() { return ""; }
            public string GetPredefinedSelectedValue() { return Predefined; }
            public void SetEmptyPredefinedSelectedValue() { Predefined = ""; }
            public bool IsUserInteraction() { return Interaction; }
        }

        public ControlsManagementTests(ServiceFixture service)
        {
            address = service.Address;
            var client = new WAFServiceContractClient(new BasicHttpBinding(), new EndpointAddress(address));
            var stored = client.GetTelemetryData(Oem);
            if (stored.Count > 0)
                client.DeleteTelemetryData(Oem, stored);
        }

        private string[] Stored()
        {
            // Only each record's Key, the slash-joined path, is compared.
            return new WAFServiceContractClient(new BasicHttpBinding(), new EndpointAddress(address)).GetTelemetryData(Oem).Select(record => record.Key).ToArray();
        }

        [Fact]
        public void RecordsKeptForTheCloseReachTheMainWindowsOemStoreWithTheirInfo()
        {
            var app = new AppData { Address = address, Info = "Watermark", Predefined = "2" };
            var controls = new ControlsManagement(app, true, false);

            controls.Record("MainWindow", "UnitComboBox", "1");
            app.Info = "";
            // An empty control name and empty info leave those parts out of the key; the expected
            // key for this record also has no predefined value.
            controls.Record("PasswordWindow", "", "Save");
            // With these constructor flags, nothing reaches the service before the close.
            Assert.Empty(Stored());
            // Closing sends the kept records in order and adds /Monitor/Program/Close after them.
            controls.CloseHandler.Close();

            // The first key reads app, window, control and value, then the info and predefined
            // value taken from AppData.
            Assert.Equal(new[] { "/Monitor/MainWindow/UnitComboBox/1/Watermark/2", "/Monitor/PasswordWindow/Save", "/Monitor/Program/Close" }, Stored());
        }

        [Fact]
        public void EachRecordIsHandedOnAtOnceAndKeptWhileTheServiceCannotTakeIt()
        {
            var app = new AppData { Address = "http://localhost:1/TestService/Soap" };
            var controls = new ControlsManagement(app, true);

            // Nothing listens for the service on port 1, so this record cannot be handed on and is
            // kept. The next record is sent once the address is restored, and both arrive in
            // order.
            controls.Record("MainWindow", "MainTabControl", "1");
            app.Address = address;
            controls.Record("MainWindow", "MainTabControl", "2");

            Assert.Equal(new[] { "/Monitor/MainWindow/MainTabControl/1", "/Monitor/MainWindow/MainTabControl/2" }, Stored());
        }

        [Fact]
        public void NothingIsRecordedWhileSendingIsOffOrTheProgramChangesItsControls()
        {
            var app = new AppData { Address = address, Interaction = false };
            var controls = new ControlsManagement(app, false, false);

            controls.Record("MainWindow", "A", "Click");
            controls.SetSendingFlag(true);
            // B is still dropped because IsUserInteraction returns false.
            controls.Record("MainWindow", "B", "Click");
            app.Interaction = true;
            // C is also absent from the expected keys, even though sending is on and the
            // interaction flag is back; D is recorded only after the sending flag is switched off
            // and on again.
            controls.Record("MainWindow", "C", "Click");
            controls.SetSendingFlag(false);
            controls.SetSendingFlag(true);
            controls.Record("MainWindow", "D", "Click");
            controls.CloseHandler.Close();

            Assert.Equal(new[] { "/Monitor/MainWindow/D/Click", "/Monitor/Program/Close" }, Stored());
        }
    }
}
