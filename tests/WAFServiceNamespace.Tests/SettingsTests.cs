/*
 * xUnit tests of the service's stored settings: admin password, users, printer data, proxy and
 * HTTP setting, general settings, tokens, database version and telemetry. Each instance works on
 * an installation made by Installation.Fresh. Some tests also call CreateDatabases.Program.Create
 * and pass the returned .prf path to the CustomPath methods, which take a file path where the
 * other methods take the OEM. The telemetry test writes under HKEY_LOCAL_MACHINE and deletes that
 * key in a finally block, so it needs write access there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace WAFServiceNamespace.Tests
{
    public class SettingsTests
    {
        private readonly string Oem = Installation.Fresh("Settings");
        private readonly WafService service = new WafService();
        private readonly User ann = new User { Name = "ann", Domain = "office" };

        [Fact]
        public void AdminPasswordChangesOnlyWithTheOldOne()
        {
            // The programs send the SHA-1 of the password; a fresh installation holds that of an empty one.
            const string empty = "da39a3ee5e6b4b0d3255bfef95601890afd80709";
            Assert.True(service.CheckAdminPassword(empty, Oem));
            // The first change succeeds because the old value matches the stored hash; the second
            // fails with a message because "wrong" does not match, and it leaves "s3cret" in
            // place.
            Assert.Equal("", service.SetAdminPassword(new PasswordPair { OldPassword = empty, NewPassword = "s3cret" }, Oem));
            Assert.Equal("passwords don't match", service.SetAdminPassword(new PasswordPair { OldPassword = "wrong", NewPassword = "x" }, Oem));

            Assert.True(service.CheckAdminPassword("s3cret", Oem));
            // The stored value comes back exactly as it was set.
            Assert.Equal("s3cret", service.GetAdminPassword(Oem));
        }

        [Fact]
        public void UsersOwningPresetsAreListedAndRemoved()
        {
            // Create fills only database files that are missing or empty, and it returns the .prf
            // path that the CustomPath calls below take.
            string prf = CreateDatabases.Program.Create(Oem);
            Assert.Equal("", service.AddUser(ann, Oem));
            PresetTreeData tree = PresetTests.NewTree(ann);
            service.SavePresetTree(tree, Oem);

            // The vendor, owner of the vendor presets, is there from the start but not listed.
            Assert.NotNull(service.GetUser(new Guid("e631aa7dd6bb489c8f25cfdb1b4fd367"), Oem));
            // Only one user is listed, even though the vendor user exists as well.
            Assert.Equal("ann", service.GetAllUsers(prf).Single().Name);
            Assert.Equal("office", service.GetUserCustomPath(tree.User.Id, prf).Domain);
            Assert.Equal("", service.RemoveUser(tree.User.Id, Oem));
            Assert.Null(service.GetUser(tree.User.Id, Oem));
        }

        [Fact]
        public void PrinterKeepsItsProfileFlagsAndHiddenProfiles()
        {
            PresetTreeData tree = PresetTests.NewTree(ann);
            service.SavePresetTree(tree, Oem);
            string profile = tree.Presets[0].Id.ToString();

            // An unknown printer gets the default settings.
            PrinterProfilesData data = service.GetPrinterData("pdf", Oem);
            Assert.True(data.AllowPrivateProfiles == true && data.ShowSelectProfile == false && data.AllowHideDialog == true);
            // Both printers get the same active profile, passed as the Guid's default "D" string
            // and compared later as that string.
            Assert.Equal("", service.UpdatePrintersActiveProfile(new List<string> { "pdf", "fax" }, profile, Oem));
            // The assert below reads the three flags as AllowPrivateProfiles, ShowSelectProfile
            // and AllowHideDialog, in that order.
            Assert.Equal("", service.UpdateFlagsPrinterData("pdf", false, true, false, Oem));
            // Hiding the public profile applies to pdf only, so fax still reports the profile as
            // visible.
            Assert.Equal("", service.SetPrinterPublicProfileVisibility("pdf", profile, false, Oem));

            Assert.Equal(new[] { "fax", "pdf" }, service.GetPrintersForActiveProfile(profile, Oem).OrderBy(p => p));
            data = service.GetPrinterData("pdf", Oem);
            Assert.True(data.ActiveProfile == profile && data.AllowPrivateProfiles == false && data.ShowSelectProfile == true && data.AllowHideDialog == false);
            Assert.False(service.GetPrinterPublicProfilesInfo("pdf", Oem).Single().IsVisible);
            Assert.True(service.GetPrinterPublicProfilesInfo("fax", Oem).Single().IsVisible);
            Assert.Equal("", service.DeletePrinterActiveProfileData("pdf", Oem));
            // After deletion the active profile reads back as an empty string, not null.
            Assert.Equal("", service.GetPrinterData("pdf", Oem).ActiveProfile);
        }

        [Fact]
        public void ProxyGeneralSettingsTokensAndVersionAreKept()
        {
            string prf = CreateDatabases.Program.Create(Oem);
            // A fresh database holds no proxy settings, so the service returns null.
            Assert.Null(service.GetProxySettings(Oem));
            Assert.Equal("", service.SetProxySettings(Oem, new ProxyData { UseProxy = true, Server = "proxy.lan", Port = 3128, RequireAuthentication = true, Username = "u", Password = "p" }));
            service.SetUseHttpSetting(Oem, true);
            service.SetGeneralSettings(Oem, new GeneralSettings { HideVendorPresets = true });
            Guid preset = Guid.NewGuid();
            service.SetPresetTokens(Oem, preset, "access", "refresh");
            // The second call replaces the first pair for the same preset, so the stored tokens
            // amount to this preset plus the one from SaveTokens, two in all.
            service.SetPresetTokens(Oem, preset, "access2", "refresh2");
            service.SaveTokens(Oem, new List<TokenData> { new TokenData { PresetGuid = Guid.NewGuid(), AccessToken = "a" } });

            ProxyData proxy = service.GetProxySettings(Oem);
            Assert.True(proxy.UseProxy && proxy.RequireAuthentication && proxy.Port == 3128 && proxy.Server == "proxy.lan" && proxy.Password == "p");
            Assert.True(service.GetUseHttpSetting(Oem));
            GeneralSettings settings = service.GetGeneralSettings(Oem);
            Assert.True(settings.HideVendorPresets && !settings.OpenInAdminMode);
            Assert.Equal(new KeyValuePair<string, string>("access2", "refresh2"), service.GetPresetTokens(Oem, preset));
            Assert.Equal(2, service.GetAllTokensCustomPath(prf).Count);
            Assert.Equal("10.0", service.GetDBVersion(Oem));
            // The version is read once by OEM and once by the .prf path, and both must report
            // 10.0.
            Assert.Equal("10.0", service.GetDBVersionCustomPath(prf));
        }

        [Fact]
        public void SavingTheProxyKeepsTheHttpConnectionSetting()
        {
            service.SetUseHttpSetting(Oem, true);
            // The proxy is saved after the HTTP setting, and the asserts below check that saving
            // the proxy left the HTTP setting unchanged.
            Assert.Equal("", service.SetProxySettings(Oem, new ProxyData { Server = "proxy.lan", Port = 3128 }));

            Assert.True(service.GetUseHttpSetting(Oem));
            Assert.Equal("proxy.lan", service.GetProxySettings(Oem).Server);
        }

        [Fact]
        public void TelemetryStaysUntilSentOrTooOld()
        {
            // The time is cut to the whole hour, so 14:37 becomes 14:00, and the recent entry must
            // come back with exactly that value; the entry five days older is not returned.
            DateTime now = DateTime.Today.AddHours(DateTime.Now.Hour);
            KeyValuePair<string, DateTime> recent = new KeyValuePair<string, DateTime>("event=start", now);
            service.AddTelemetryData(Oem, new List<KeyValuePair<string, DateTime>> { recent, new KeyValuePair<string, DateTime>("event=old", now.AddDays(-5)) });

            Assert.Equal(new[] { recent }, service.GetTelemetryData(Oem));
            service.DeleteTelemetryData(Oem, new List<KeyValuePair<string, DateTime>> { recent });
            Assert.Empty(service.GetTelemetryData(Oem));

            // The installer's per-machine choice, under a product name of the test's own.
            string product = "Telemetry " + Assembly.GetEntryAssembly().GetName().Version.Major;
            // The key path uses the entry assembly's major version, the same rule CreateDatabases
            // uses for its product folder.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Prilaria\" + product + @"\" + Oem))
                key.SetValue("SendTelemetry", "1");
            try
            {
                // Only SendTelemetry was written, so the pair holds its value "1" and, for the
                // absent LastInstall value, DateTime.MinValue as text.
                Assert.Equal(new KeyValuePair<string, string>("1", DateTime.MinValue.ToString()), service.GetLocalMachineTelemetrySettings(Oem, "SendTelemetry", "LastInstall", "Telemetry"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Prilaria\" + product);
            }
        }
    }
}
