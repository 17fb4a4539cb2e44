/*
 * Saves a preset tree through the client the programs use and checks that it loads back with its
 * presets and link intact. Each test instance gets a fresh database for its OEM and its own
 * in-process service, which Dispose closes.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using ServiceClient.WAFService;
using Xunit;

namespace ServiceClient.Tests
{
    /// <summary>
    /// Runs the WAF service in this process, opened as the host opens it (BasicHttpBinding
    /// endpoint "Soap" under the base address), and calls it through the client the programs use.
    /// </summary>
    public class WAFServiceClientTests : IDisposable
    {
        private const string Oem = "TestClient";
        private readonly global::Tests.Shared.InProcessService service;
        private readonly string address;

        public WAFServiceClientTests()
        {
            // Deletes the file Create returns before the service opens, whose constructor calls
            // Create again for the same OEM.
            System.IO.File.Delete(CreateDatabases.Program.Create(Oem));
            service = new global::Tests.Shared.InProcessService(Oem);
            address = service.Address;
        }

        public void Dispose()
        {
            service.Dispose();
        }

        [Fact]
        public void SavedPresetTreeLoadsBackThroughTheClient()
        {
            // A plain BasicHttpBinding matches the "Soap" endpoint the service adds.
            WAFServiceContract client = new WAFServiceContractClient(new BasicHttpBinding(), new EndpointAddress(address));
            User user = new User { Id = Guid.NewGuid(), Name = "ann", Domain = "office" };
            Preset root = new Preset { Id = Guid.NewGuid(), Owner = user.Id, TypeGuid = Guid.NewGuid(), Name = "Letters", Data = "<Profile><IsRoot/></Profile>", IsProfile = true, IsPrivate = true, LastSave = DateTime.Now };
            Preset child = new Preset { Id = Guid.NewGuid(), Owner = user.Id, TypeGuid = Guid.NewGuid(), Name = "Quality", Data = "<Quality>90</Quality>", IsTemporary = true, LastSave = DateTime.Now };
            // The link joins root to child, and its Context is the root's Id.
            Link link = new Link { LinkId = Guid.NewGuid(), ParentId = root.Id, ChildId = child.Id, Semantic = "Quality", Context = root.Id };

            string error = client.SavePresetTree(new PresetTreeData
            {
                User = user,
                Presets = new Collection<Preset> { root, child },
                Links = new Collection<Link> { link }
            }, Oem);
            // Loading by the root's Id alone must bring back the child too, reached through the
            // link, so the tree holds two presets.
            PresetTreeData loaded = client.LoadPresetTree(root.Id, Oem);

            Assert.Equal("", error);
            Assert.Equal(2, loaded.Presets.Count);
            // Assert.Single with a predicate fails unless exactly one preset has the child's Id,
            // and returns that preset.
            Preset loadedChild = Assert.Single(loaded.Presets, p => p.Id == child.Id);
            Assert.Equal("<Quality>90</Quality>", loadedChild.Data);
            Assert.Equal(child.TypeGuid, loadedChild.TypeGuid);
            Link loadedLink = Assert.Single(loaded.Links);
            Assert.Equal(root.Id, loadedLink.ParentId);
            Assert.Equal("Quality", loadedLink.Semantic);
        }
    }
}
