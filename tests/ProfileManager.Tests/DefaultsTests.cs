using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Serialization;
using NovaPDFComponent.NovaProfileComponentNamespace;
using ServiceClient.WAFService;
using WAFramework;
using Xunit;
using Preset = ServiceClient.WAFService.Preset;

namespace ProfileManager.Tests
{
    /// <summary>
    /// The service side of the window's jobs on a fresh installation (App and NovaUtil log through
    /// the WPF App, so they can't run here): the vendor defaults App.CreateDefaults stores through
    /// NovaUtil.SavePreset while App.VendorMode is set, and the default each page's path answers.
    /// </summary>
    public class DefaultsTests : IDisposable
    {
        private const string Oem = "TestDefaults";
        private readonly global::Tests.Shared.InProcessService service;
        private readonly WAFServiceContract client;

        // The semantic NovaUtil.GenerateDictionaries gives each area's view (the area's presets are
        // NovaPDFComponent.<area>ComponentNamespace.<area>Preset).
        private static readonly Dictionary<string, string> Areas = new Dictionary<string, string>
        {
            { Semantics.PROFILE, "NovaProfile" }, { Semantics.BORDER, "Borders" }, { Semantics.LINK, "Links" },
            { Semantics.ADVANCED_OPTION, "AdvancedOptions" }, { Semantics.RUN, "AfterSaveAction" }, { Semantics.BOOKMARKS, "Bookmarks" },
            { Semantics.CONTENT_COMPRESSION, "ContentCompression" }, { Semantics.DOCUMENT_INFO, "DocumentInfo" }, { Semantics.FONT, "Fonts" },
            { Semantics.IMAGE_CONVERSION, "ImageConversion" }, { Semantics.IMAGE_DOWNSAMPLING, "ImageDownsampling" },
            { Semantics.IMAGE_WATERMARK, "ImageWatermarks" }, { Semantics.OVERLAY, "Overlays" }, { Semantics.SAVE, "SaveOptions" },
            { Semantics.SECURITY, "Security" }, { Semantics.SIGNATURE, "Signatures" }, { Semantics.TEXT_WATERMARK, "TextWatermarks" },
            { Semantics.VIEWER_OPTION, "ViewerOptions" }, { Semantics.COPY, "AfterSaveCopy" }, { Semantics.DELETE, "AfterSaveDelete" },
            { Semantics.MAPI, "EmailMapi" }, { Semantics.SMTP, "EmailSmtp" }, { Semantics.OPEN, "OpenViewer" }, { Semantics.FTP, "FTP" },
            { Semantics.SFTP, "SFTP" }, { Semantics.COPYRIGHT, "DocumentRights" }, { Semantics.MERGE, "Merge" }, { Semantics.METADATA, "Metadata" },
            { Semantics.SAVE_RULES, "SaveRules" }, { Semantics.USER_TAGS, "UserTags" }, { Semantics.OUTLOOK, "EmailOutlook" }, { Semantics.OAUTH, "EmailOAuth" }
        };

        public DefaultsTests()
        {
            File.Delete(CreateDatabases.Program.Create(Oem));
            service = new global::Tests.Shared.InProcessService(Oem);
            client = new WAFServiceContractClient(new BasicHttpBinding(), new EndpointAddress(service.Address));
        }

        public void Dispose()
        {
            service.Dispose();
        }

        /// <summary>A default preset of the area, made as App's Create…DefaultPreset helpers make it.</summary>
        private static WAFramework.Preset NewDefault(string area)
        {
            WAFramework.Preset preset = (WAFramework.Preset)Activator.CreateInstance(typeof(NovaProfilePreset).Assembly.GetType("NovaPDFComponent." + area + "ComponentNamespace." + area + "Preset"));
            preset.IsDefault = true;
            preset.IsRoot = area == "NovaProfile";
            preset.Id = Guid.NewGuid();
            preset.Default();
            return preset;
        }

        /// <summary>Stores the preset and its tree as NovaUtil.SavePreset does in vendor mode.</summary>
        private void SaveAsVendor(WAFramework.Preset preset)
        {
            preset.Creator = PresetCreator.Vendor;
            preset.IsPrivate = false;
            PresetTreeData tree = new PresetTreeData { Presets = new Collection<Preset>(), Links = new Collection<Link>(), User = new User { Name = "Vendor", Domain = "", Id = Guid.NewGuid() } };
            Parse(preset, tree, preset.Id, Guid.Empty);
            Assert.Equal("", client.SavePresetTree(tree, Oem));
        }

        private static void Parse(WAFramework.Preset preset, PresetTreeData tree, Guid context, Guid parentLink)
        {
            StringWriter data = new StringWriter();
            new XmlSerializer(preset.GetType()).Serialize(data, preset);
            tree.Presets.Add(new Preset { Data = data.ToString(), Id = preset.Id, IsDefault = preset.IsDefault, IsPrivate = preset.IsPrivate, IsProfile = preset.IsRoot, IsTemporary = preset.IsTemporary, IsVendor = preset.Creator == PresetCreator.Vendor, LastSave = DateTime.UtcNow, TypeGuid = preset.Component, Name = preset.Metadata.Name });
            foreach (KeyValuePair<string, List<WAFramework.Preset>> reference in preset.References)
                foreach (WAFramework.Preset child in reference.Value)
                {
                    Link link = new Link { LinkId = Guid.NewGuid(), ChildId = child.Id, ParentId = preset.Id, ParentLinkId = parentLink, Semantic = reference.Key, Context = context };
                    Parse(child, tree, context, link.LinkId);
                    tree.Links.Add(link);
                }
        }

        [Fact]
        public void FreshDatabaseGetsTheVendorDefaultsOnceAndTheAreaListsThem()
        {
            WAFramework.Preset profile = NewDefault("NovaProfile"), save = NewDefault("SaveOptions");
            // The start creates the defaults only when the service has no vendor default profile.
            Assert.False(client.CheckDefaultPreset(profile.Component, Oem));

            // As an earlier start stored it: without name and description.
            save.Metadata.Name = save.Metadata.Description = null;
            profile.AddReference(Semantics.SAVE, save);
            SaveAsVendor(save);
            SaveAsVendor(profile);

            // A second start finds them and creates nothing.
            Assert.True(client.CheckDefaultPreset(profile.Component, Oem));
            // What RefreshPresetCollection and New look up: the default profile and the area's list.
            Assert.Equal(profile.Id, client.GetDefaultPresetByTypeGuid(profile.Component, Oem).Id);
            Collection<Preset> list = client.GetPresetsByComponent(new PresetsByUserRequest { ComponentId = save.Component, User = new User { Name = Environment.UserName, Domain = Environment.UserDomainName } }, Oem, false, null, false);
            Assert.Contains(list, p => p.Id == save.Id && p.IsVendor && p.IsDefault);
            // Both come back named, so the lists and New have a name to show.
            foreach (KeyValuePair<WAFramework.Preset, Preset> stored in new Dictionary<WAFramework.Preset, Preset> { { profile, client.GetDefaultPresetByTypeGuid(profile.Component, Oem) }, { save, list.Single(p => p.Id == save.Id) } })
            {
                PresetMetadata metadata = ((WAFramework.Preset)new XmlSerializer(stored.Key.GetType()).Deserialize(new StringReader(stored.Value.Data))).Metadata;
                Assert.Equal("Default", metadata.Name);
                Assert.Equal("", metadata.Description);
            }
        }

        [Fact]
        public void ResetToDefaultsForTheUserLeavesTheVendorDefaultProfile()
        {
            WAFramework.Preset profile = NewDefault("NovaProfile"), own = NewDefault("SaveOptions");
            profile.AddReference(Semantics.SAVE, NewDefault("SaveOptions"));
            SaveAsVendor(profile);
            // The user's own preset, stored as NovaUtil.SavePreset does outside vendor mode.
            User user = new User { Name = Environment.UserName, Domain = Environment.UserDomainName };
            own.IsDefault = false;
            PresetTreeData tree = new PresetTreeData { Presets = new Collection<Preset>(), Links = new Collection<Link>(), User = user };
            Parse(own, tree, own.Id, Guid.Empty);
            Assert.Equal("", client.SavePresetTree(tree, Oem));

            // As MainWindow.ResetDefaultOption_Click and NovaUtil.ResetDefaults ask it.
            Assert.Equal("", client.ResetDefaults(user, client.GetPresetsUsedByOtherUsers(user, Oem), Oem));

            Assert.Null(client.GetPreset(own.Id, Oem));
            Assert.Single(client.LoadPresetTree(profile.Id, Oem).Links);
        }

        [Fact]
        public void EachPageIsGivenThePathOfItsAreaWhoseDefaultTheServiceAnswers()
        {
            foreach (string area in Areas.Values)
                SaveAsVendor(NewDefault(area));
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            List<XElement> pages = XDocument.Load(Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "MainWindow.xaml"))
                .Descendants().Where(e => Regex.IsMatch((string)e.Attribute(x + "Name") ?? "", "^Manage.*Page")).ToList();
            Assert.Equal(Areas.Count, pages.Count);

            foreach (XElement page in pages)
            {
                // The page shows the area its type is named after.
                string area = page.Name.LocalName == "ProfilePages" ? "NovaProfile" : page.Name.LocalName.Replace("Group", "");
                string path = (string)page.Attribute("SemanticPath") ?? "";
                Assert.StartsWith(Semantics.PROFILE, path);
                // As NovaUtil.GetCurrentStatePath turns the path into the areas of its segments,
                // which Delete and Cancel hand to the service's contextual lookup.
                Collection<Guid> guids = new Collection<Guid>(path.Split('/').Where(s => s != "").Select(s => NewDefault(Areas[s]).Component).ToList());
                Assert.Equal(NewDefault(area).Component, guids.Last());
                Assert.Equal(guids.Last(), client.GetContextualPreset(new GuidPath { Guids = guids }, Oem).TypeGuid);
            }
        }
    }
}
