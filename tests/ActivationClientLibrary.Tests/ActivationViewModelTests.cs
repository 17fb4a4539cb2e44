using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using CryptUtil;
using Ops;
using ServiceClient.ActivationWebService;
using Xunit;

namespace ActivationClientLibrary.Tests
{
    /// <summary>
    /// The activation window's data and its talks with the activation web service, without the
    /// window (WPF does not run here): the stand-in of the licence server runs in this process.
    /// </summary>
    public class ActivationViewModelTests : IDisposable
    {
        private readonly string file = Path.GetTempFileName();
        private readonly HttpListener service;
        private readonly ActivationAPIService client;

        public ActivationViewModelTests()
        {
            // Listening on port 0 makes the system assign a free port. The probe is stopped at
            // once so that the service can bind the same number.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            service = ActivationWebService.Program.Start(port, file);
            client = new ActivationAPIService { Url = "http://localhost:" + port + "/" };
        }

        public void Dispose()
        {
            service.Stop();
            File.Delete(file);
        }

        [Fact]
        public void CustomizationFileGivesProductNameAndAnnouncementsLink()
        {
            // The file holds the CTM_START_NUMBER prefix followed by the encrypted key=value
            // lines, written as UTF-16. CPN becomes ProductName and CAU becomes AnnouncementsLink,
            // while the CMI line leaves Oem unchanged.
            File.WriteAllText(file, UtilOps.CTM_START_NUMBER + NovaCryptUtil.EncryptString("CPN=Writer\r\nCAU=http://localhost/ann/\r\nCMI=other\r\n", NovaCryptUtil.FILE_ENCRYPTION_PASSWORD), Encoding.Unicode);
            ActivationViewModel viewModel = new ActivationViewModel { Oem = "oem1" };

            Assert.True(viewModel.LoadCTMData(file));
            Assert.Equal("Writer", viewModel.ProductName);
            Assert.Equal("http://localhost/ann/", viewModel.AnnouncementsLink);
            // The OEM stays the one the program was started for.
            Assert.Equal("oem1", viewModel.Oem);

            // Plain text without the prefix and a path that does not exist are both rejected with
            // false.
            File.WriteAllText(file, "CPN=Writer", Encoding.Unicode);
            Assert.False(new ActivationViewModel().LoadCTMData(file));
            Assert.False(new ActivationViewModel().LoadCTMData("no-such-oem"));
        }

        [Fact]
        public void OnlineActivationReactivationAndDeactivationAreRefusedByTheLicenceServer()
        {
            ActivationViewModel viewModel = new ActivationViewModel();
            string[] registration = { "RegistrationFirstName=Ann", "SKU=" + UtilOps.GetSystemDescription(), "Version=" + UtilOps.GetProductVersion() };
            string hardwareId = UtilOps.GetHardwareId();

            // ReadActivationResponse returns the ResponseCode of the service's answer, and a
            // refused activation leaves ActivationFile null.
            Assert.Equal((int)ActivationResponses.INVALID_STICKER, viewModel.ReadActivationResponse(client.Activate("AAAA-BBBB", "oem1", hardwareId, 1, registration, false)));
            Assert.Null(viewModel.ActivationFile);
            Assert.Equal((int)ActivationResponses.INVALID_STICKER, viewModel.ReadActivationResponse(client.Activate("AAAA-BBBB", "oem1", hardwareId, 1, registration, true)));
            Assert.Equal((int)ActivationResponses.STICKER_NOT_FOUND_ACT, viewModel.ReadActivationResponse(client.ChangeActivation("OLD", "AAAA-BBBB", "oem1", hardwareId, 1, registration)));
            Assert.Equal((int)ActivationResponses.STICKER_NOT_FOUND_DEACT, viewModel.ReadActivationResponse(client.Deactivate("OLD", "oem1", hardwareId)));
            Assert.NotEqual((int)ActivationResponses.SUCCESS, viewModel.ReadActivationResponse(client.GetActivationInfo("AAAA-BBBB", "oem1", hardwareId, "install")));
        }

        [Fact]
        public void AcceptedResponseNotSignedByTheMakerIsRefused()
        {
            string body = Convert.ToBase64String(Encoding.UTF8.GetBytes("StickerCode=AAAA-BBBB\r\nHWIDKey=" + UtilOps.GetHardwareId() + "\r\n"));
            string signature = Convert.ToBase64String(new byte[256]);
            ActivationViewModel viewModel = new ActivationViewModel();

            // Accepted (code 0), signed with some other key.
            string response = new XElement("ActivationResponse", new XElement("ResponseCode", 0),
                new XElement("Activation", new XElement("File", UtilOps.SIGNED_START_NUMBER + body), new XElement("Signature", signature))).ToString();
            // A ResponseCode of 0 is returned and the File text is stored as ActivationFile
            // despite the foreign signature; only ActivationFileVerifies checks the signature, and
            // it refuses it.
            Assert.Equal(0, viewModel.ReadActivationResponse(response));
            Assert.Equal(UtilOps.SIGNED_START_NUMBER + body, viewModel.ActivationFile);
            Assert.False(viewModel.ActivationFileVerifies());

            // Not a response at all.
            Assert.Equal(-1, viewModel.ReadActivationResponse("<Activation><File/></Activation>"));
            Assert.False(viewModel.ActivationFileVerifies());
        }
    }
}
