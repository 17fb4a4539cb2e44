using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using NovaPDFComponent.AfterSaveActionComponentNamespace;
using ServiceClient.WAFService;
using WAFramework;
using Xunit;
using Preset = ServiceClient.WAFService.Preset;

namespace ProfileManager.Tests
{
    /// <summary>
    /// The lists the window fills by an area's GUID, replayed against the service as the program
    /// asks them (ActionsPage and NovaUtil run inside the WPF App, so they can't run here).
    /// </summary>
    public class PresetListsTests : IDisposable
    {
        private const string Oem = "TestPresetLists";
        private readonly global::Tests.Shared.InProcessService service;
        private readonly WAFServiceContract client;

        public PresetListsTests()
        {
            File.Delete(CreateDatabases.Program.Create(Oem));
            service = new global::Tests.Shared.InProcessService(Oem);
            client = new WAFServiceContractClient(new BasicHttpBinding(), new EndpointAddress(service.Address));
        }

        public void Dispose()
        {
            service.Dispose();
        }

        /// <summary>Stores the preset for the user as NovaUtil.SavePreset does (the user named its author).</summary>
        private void Store(WAFramework.Preset preset, string user)
        {
            preset.Metadata.Author = user;
            StringWriter data = new StringWriter();
            new XmlSerializer(preset.GetType()).Serialize(data, preset);
            Preset stored = new Preset { Data = data.ToString(), Id = preset.Id, IsDefault = preset.IsDefault, IsVendor = user == "Vendor", LastSave = DateTime.UtcNow, TypeGuid = preset.Component, Name = preset.Metadata.Name };
            User owner = new User { Name = user, Domain = user == "Vendor" ? "" : Environment.UserDomainName, Id = Guid.NewGuid() };
            Assert.Equal("", client.SavePresetTree(new PresetTreeData { Presets = new Collection<Preset> { stored }, Links = new Collection<Link>(), User = owner }, Oem));
        }

        /// <summary>What NovaUtil.RefreshPresetCollection asks for the Windows user's list of an area.</summary>
        private Collection<Preset> List(Guid component)
        {
            return client.GetPresetsByComponent(new PresetsByUserRequest { ComponentId = component, User = new User { Name = Environment.UserName, Domain = Environment.UserDomainName } }, Oem, false, null, false);
        }

        [Fact]
        public void EachAreaTheProgramNamesByGuidListsItsStoredDefault()
        {
            // One vendor default of every area, as App.CreateDefaults stores them.
            Type[] types;
            try { types = typeof(AfterSaveActionPreset).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; } // the areas' WPF views don't load here
            foreach (Type type in types.Where(t => t != null && Regex.IsMatch(t.FullName, @"^NovaPDFComponent\.(\w+)ComponentNamespace\.\1Preset$")))
            {
                WAFramework.Preset preset = (WAFramework.Preset)Activator.CreateInstance(type);
                preset.IsDefault = true;
                preset.Id = Guid.NewGuid();
                preset.Default();
                Store(preset, "Vendor");
            }
            // The Actions tab's drop-downs (ActionsPage, by GUID) and the areas NovaUtil.SavePreset
            // scales the layout of after saving.
            string dir = Path.GetDirectoryName(GetType().Assembly.Location);
            string code = File.ReadAllText(Path.Combine(dir, "ActionsPage.xaml.cs")) + File.ReadAllText(Path.Combine(dir, "NovaUtil.cs"));
            MatchCollection named = Regex.Matches(code, @"(?:GetPresetsForComponent\(|preset\.Component == )Guid\.Parse\(""([^""]+)""\)");
            Assert.Equal(12, named.Count);
            foreach (Match guid in named)
                Assert.True(List(Guid.Parse(guid.Groups[1].Value)).Count == 1, guid.Value + " lists no area's preset");
        }
    }
}
