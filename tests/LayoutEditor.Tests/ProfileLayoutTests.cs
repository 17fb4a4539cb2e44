/*
 * Tests ProfileLayout, the Layout tab's editor, against a fresh database served by the WAF service
 * in this process, with this class answering the editor's ILayoutEditorData calls. The constructor
 * creates the databases and stores the default profile tree: a root profile, its content, and an
 * A4 layout whose creator is read from App.xaml.cs. Save and Parse flatten a preset tree into
 * presets plus parent-child links for SavePresetTree. Load rebuilds such a tree and can give it
 * new ids. Each test loads a profile, drives the editor, saves and reloads it, then checks what
 * was stored. featuresOff decides which licence features report as off.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using LayoutEditor;
using NovaPDFComponent.ContentComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFComponent.NovaProfileComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using ServiceClient.WAFService;
using WAFramework;
using Xunit;
using Preset = WAFramework.Preset;

namespace LayoutEditor.Tests
{
    /// <summary>
    /// The Layout tab's work on a profile, followed on a fresh database with the WAF service in the
    /// process. ProfilePages (the editor's host) and NovaUtil run in the WPF App, so the host's
    /// answers and the program's loads and saves are replayed here over the service, as they make them.
    /// </summary>
    public class ProfileLayoutTests : IDisposable, ILayoutEditorData
    {
        private const string Oem = "TestLayoutEditor";
        /// <summary>
        /// Maps each component guid to its preset type for Deserialize and for creating a preset
        /// per kind; ToDictionary throws if two presets share a component.
        /// </summary>
        private static readonly Dictionary<Guid, Type> PresetTypes = new Preset[] { new NovaProfilePreset(), new ContentPreset(), new LayoutsPreset(),
            new TextWatermarksPreset(), new ImageWatermarksPreset(), new OverlaysPreset(), new SignaturesPreset() }.ToDictionary(p => p.Component, p => p.GetType());
        /// <summary>
        /// Static, so every test in the run saves and queries as the same user.
        /// </summary>
        private static readonly User CurrentUser = new User { Name = Environment.UserName, Domain = Environment.UserDomainName, Id = Guid.NewGuid() };
        private readonly global::Tests.Shared.InProcessService service;
        private readonly WAFServiceContract client;
        /// <summary>
        /// GetLicFeature answers "0" for features in this set and "1" for all others.
        /// </summary>
        private readonly HashSet<LicFeatureType> featuresOff = new HashSet<LicFeatureType>();
        private readonly Guid defaultProfileId;
        private Preset profile;

        public ProfileLayoutTests()
        {
            File.Delete(CreateDatabases.Program.Create(Oem));
            service = new global::Tests.Shared.InProcessService(Oem);
            client = new WAFServiceContractClient(new BasicHttpBinding(), new EndpointAddress(service.Address));
            // The defaults the program's first start stores (App.CreateDefaults, in vendor mode): the
            // default profile with its content, placed by the default layout (A4). SavePreset makes
            // the presets it is given the vendor's; the layout, stored only in the content's tree,
            // keeps the creator CreateDefaults gives it.
            string app = File.ReadAllText(Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "App.xaml.cs"));
            // Reads the creator's enum member name from the source line that sets it; if the line
            // is not found, Enum.Parse gets an empty string and the constructor throws.
            PresetCreator layoutCreator = (PresetCreator)Enum.Parse(typeof(PresetCreator), Regex.Match(app, @"layPreset1\.Creator = PresetCreator\.(\w+);").Groups[1].Value);
            NovaProfilePreset root = new NovaProfilePreset { IsRoot = true, IsDefault = true, Creator = PresetCreator.Vendor };
            ContentPreset content = new ContentPreset { IsDefault = true, IsTemporary = true, Creator = PresetCreator.Vendor };
            LayoutsPreset page = new LayoutsPreset { IsDefault = true, IsTemporary = true, Creator = layoutCreator };
            root.Default();
            page.Default();
            // In thousandths of a millimetre: 210000 by 297000 is 210 by 297 mm.
            page.FormWidth = 210000;
            page.FormHeight = 297000;
            root.AddReference(Semantics.CONTENT, content);
            content.AddReference(Semantics.LAYOUT, page);
            // Saved as a separate vendor user, not as CurrentUser.
            Save(root, new User { Name = "Vendor", Domain = "", Id = Guid.NewGuid() });
            defaultProfileId = root.Id;
        }

        public void Dispose()
        {
            service.Dispose();
        }

        // ILayoutEditorData, as ProfilePages answers it.
        public Preset GetCurrentProfile() => profile;

        // NovaUtil.RefreshPresetCollection: the area's presets the user may use.
        public Collection<Preset> GetPresetsForComponent(Guid guid) => new Collection<Preset>(client.GetPresetsByComponent(
            new PresetsByUserRequest { ComponentId = guid, User = CurrentUser }, Oem, false, null, false).Select(p => Deserialize(p, guid)).ToList());

        // NovaUtil.CreateNewContextualPreset: the contextual preset of the path's areas, regenerated.
        public Preset RequestNewContextualPreset(string semanticPath)
        {
            // Maps each semantic of the path to its component, adding the profile and layout
            // areas; a segment not in the map throws KeyNotFoundException.
            Dictionary<string, Guid> areas = ProfileLayout.Kinds.ToDictionary(k => k.Semantic, k => k.Component);
            areas[Semantics.PROFILE] = new NovaProfilePreset().Component;
            areas[Semantics.LAYOUT] = new LayoutsPreset().Component;
            Collection<Guid> path = new Collection<Guid>(semanticPath.Split('/').Select(s => areas[s]).ToList());
            // Loaded with regenerate, so the contextual preset comes back under a new id.
            return Load(client.GetContextualPreset(new GuidPath { Guids = path }, Oem).Id, true);
        }

        /// <summary>
        /// Throws, so a test fails if the editor calls this.
        /// </summary>
        public void SendObjectRequest(Guid component, Preset preset, bool createNew, string semanticPath) => throw new NotSupportedException();

        public string GetLicFeature(LicFeatureType featureType) => featuresOff.Contains(featureType) ? "0" : "1";

        public void RegisterComponentToGlobal(Component component) => throw new NotSupportedException();

        [Fact]
        public void AddedObjectsComeBackPlacedAndStackedAfterSaveAndARemovedOneIsGone()
        {
            // Two user presets, each saved alone before the profile uses them.
            Preset draft = SaveAreaPreset(new TextWatermarksPreset(), "Draft"), logo = SaveAreaPreset(new ImageWatermarksPreset(), "Logo");
            // A new profile, as New makes it from the default profile.
            profile = Load(defaultProfileId, true);
            ProfileLayout editor = new ProfileLayout { Data = this };
            int changes = 0;
            // Counts PreModify events; the assertion below expects 3 for two adds and one move, so
            // the direct Layout property changes raise none.
            editor.PreModify += () => changes++;
            editor.Load();
            // A fresh profile shows only the default content.
            LayoutObject content = Assert.Single(editor.Objects);

            LayoutObject text = editor.Add(ProfileLayout.TextWatermark, editor.PresetsOf(ProfileLayout.TextWatermark).Single(p => p.Id == draft.Id));
            LayoutObject image = editor.Add(ProfileLayout.ImageWatermark, editor.PresetsOf(ProfileLayout.ImageWatermark).Single(p => p.Id == logo.Id));
            // Placed in the panel: LayoutComponent stores a left anchor of 20 mm in thousandths of a
            // millimetre and 45° in radians.
            text.Layout.LeftAnchor = new Anchor(true, false, 20000);
            text.Layout.Width = text.Layout.Height = 0.2;
            text.Layout.Rotation = Math.PI / 4;
            // The image goes behind the text.
            editor.Move(image, false);
            Assert.Equal(3, changes);
            SaveAsTheSaveButton(editor);

            profile = Load(profile.Id, false);
            editor.Load();
            // After reload the order is content, image, text, since the image was moved behind the
            // text.
            Assert.Equal(new[] { content.Layout.Id, image.Layout.Id, text.Layout.Id }, editor.Objects.Select(o => o.Layout.Id));
            // The stored z-indexes are renumbered in steps of 5 in stacking order.
            Assert.Equal(new[] { 5, 10, 15 }, editor.Objects.Select(o => o.Layout.ZIndex));
            LayoutObject storedText = editor.Objects[2];
            // Each area's reference points at the preset saved earlier, not at a copy.
            Assert.Equal(new Guid?[] { draft.Id, logo.Id }, new[] { Semantics.TEXT_WATERMARK, Semantics.IMAGE_WATERMARK }.Select(s => profile.References[s].SingleOrDefault()?.Id));
            Assert.True(storedText.Layout.LeftAnchor.IsUsed);
            Assert.Equal(20000, storedText.Layout.LeftAnchor.Offset);
            Assert.Equal(Math.PI / 4, storedText.Layout.Rotation, 9);
            // On the page the turned watermark's left-most point is 20 mm from the left edge.
            double[] bounds = ProfileLayout.PageBounds(storedText.Layout);
            // Index 4 holds the rotation in degrees: π/4 gives 45.
            Assert.Equal(45, bounds[4], 9);
            // The centre x is left plus half the width; a w×h rectangle turned 45° reaches
            // (w+h)·√0.5/2 to each side, so for w = h = 1 that is about 0.707, half the diagonal.
            double leftMost = bounds[0] + bounds[2] / 2 - (bounds[2] + bounds[3]) * Math.Sqrt(0.5) / 2;
            // 20 of the page's 210 mm, in the editor's page units.
            Assert.Equal(20.0 / 210 * ProfileLayout.PageWidth, leftMost, 6);

            editor.Remove(storedText);
            SaveAsTheSaveButton(editor);
            profile = Load(profile.Id, false);
            editor.Load();
            Assert.Equal(new[] { content.Layout.Id, image.Layout.Id }, editor.Objects.Select(o => o.Layout.Id));
            // Removing the object drops the profile's reference and deletes its layout preset.
            Assert.False(profile.References.ContainsKey(Semantics.TEXT_WATERMARK));
            Assert.Null(client.GetPreset(text.Layout.Id, Oem));
            // The watermark itself stays, for other profiles.
            Assert.NotNull(client.GetPreset(draft.Id, Oem));
        }

        [Fact]
        public void AKindOrACertificateWhoseLicenceFeatureIsOffIsNotAdded()
        {
            Preset logo = SaveAreaPreset(new ImageWatermarksPreset(), "Logo");
            Preset fromFile = SaveAreaPreset(new SignaturesPreset { CertificateType = CertificateType.File }, "From file");
            Preset fromSystem = SaveAreaPreset(new SignaturesPreset { CertificateType = CertificateType.System }, "From system");
            // With these two features off, image watermarks and file certificates become
            // unavailable.
            featuresOff.Add(LicFeatureType.IMAGE_WATERMARKS);
            featuresOff.Add(LicFeatureType.FILE_CERTIFICATE);
            profile = Load(defaultProfileId, true);
            ProfileLayout editor = new ProfileLayout { Data = this };
            int changes = 0;
            editor.PreModify += () => changes++;
            editor.Load();

            // The kind is refused outright: it is not offered, lists no presets, and Add returns
            // null.
            Assert.False(editor.CanAdd(ProfileLayout.ImageWatermark));
            Assert.Empty(editor.PresetsOf(ProfileLayout.ImageWatermark));
            Assert.Null(editor.Add(ProfileLayout.ImageWatermark, logo));
            // Of the signatures only the system-certificate preset is offered, and adding the file
            // one returns null.
            Assert.Equal(new[] { fromSystem.Id }, editor.PresetsOf(ProfileLayout.Signature).Select(p => p.Id));
            Assert.Null(editor.Add(ProfileLayout.Signature, fromFile));
            // Refused adds raise no PreModify and leave the profile with only its content
            // reference.
            Assert.Equal(0, changes);
            Assert.Equal(new[] { Semantics.CONTENT }, profile.References.Keys);
            Assert.NotNull(editor.Add(ProfileLayout.Signature, fromSystem));
        }

        [Fact]
        public void EveryKindCanBeAddedOnTheProgramsDefaultsAlsoAfterAFactoryReset()
        {
            // ResetFactory reports success as an empty string.
            Assert.Equal("", client.ResetFactory(Oem, true));
            profile = Load(defaultProfileId, true);
            ProfileLayout editor = new ProfileLayout { Data = this };
            editor.Load();
            // Kinds with no Feature, such as the content, are skipped.
            foreach (LayoutKind kind in ProfileLayout.Kinds.Where(k => k.Feature != null))
            {
                // A preset of the kind's type, created from PresetTypes and named after the kind's
                // label.
                LayoutObject added = editor.Add(kind, SaveAreaPreset((Preset)Activator.CreateInstance(PresetTypes[kind.Component]), kind.Label));
                // Each added layout takes the 297000 height of the profile's default A4 layout.
                Assert.Equal(297000, added.Layout.FormHeight);
            }
        }

        /// <summary>What the Save button does: the editor's SaveTransforms and CheckZIndexes, then NovaUtil.SavePreset(profile, true).</summary>
        private void SaveAsTheSaveButton(ProfileLayout editor)
        {
            // The transforms are written before z-indexes are checked, and both happen before the
            // profile is saved.
            editor.SaveTransforms();
            editor.CheckZIndexes();
            Save(profile, CurrentUser);
        }

        /// <summary>A preset made on its area's page, stored alone.</summary>
        private Preset SaveAreaPreset(Preset preset, string name)
        {
            preset.Metadata.Name = name;
            preset.Creator = PresetCreator.User;
            Save(preset, CurrentUser);
            return preset;
        }

        /// <summary>NovaUtil.SavePreset: the preset and its tree, linked in its context.</summary>
        private void Save(Preset preset, User user)
        {
            // Both lists start empty and Parse fills them through the whole tree.
            PresetTreeData tree = new PresetTreeData { Presets = new Collection<ServiceClient.WAFService.Preset>(), Links = new Collection<Link>(), User = user };
            // The root's own id serves as the context of every link, and Guid.Empty marks it as
            // having no parent link.
            Parse(preset, tree, preset.Id, Guid.Empty);
            Assert.Equal("", client.SavePresetTree(tree, Oem));
        }

        private static void Parse(Preset preset, PresetTreeData tree, Guid context, Guid parentLink)
        {
            StringWriter data = new StringWriter();
            new XmlSerializer(preset.GetType()).Serialize(data, preset);
            // IsVendor is derived from Creator, and LastSave is the current UTC time.
            tree.Presets.Add(new ServiceClient.WAFService.Preset { Data = data.ToString(), Id = preset.Id, IsDefault = preset.IsDefault, IsPrivate = preset.IsPrivate, IsProfile = preset.IsRoot,
                IsTemporary = preset.IsTemporary, IsVendor = preset.Creator == PresetCreator.Vendor, LastSave = DateTime.UtcNow, TypeGuid = preset.Component, Name = preset.Metadata.Name });
            foreach (KeyValuePair<string, List<Preset>> reference in preset.References)
                foreach (Preset child in reference.Value)
                {
                    // The child's links carry this link's new id as their parent link, so nested
                    // links form a chain; a link is added to the list after all of its children's
                    // links.
                    Link link = new Link { LinkId = Guid.NewGuid(), ChildId = child.Id, ParentId = preset.Id, ParentLinkId = parentLink, Semantic = reference.Key, Context = context };
                    Parse(child, tree, context, link.LinkId);
                    tree.Links.Add(link);
                }
        }

        /// <summary>NovaUtil.LoadPreset: the tree of the preset; regenerated, it and its temporary presets are new ones.</summary>
        private Preset Load(Guid id, bool regenerate)
        {
            PresetTreeData tree = client.LoadPresetTree(id, Oem);
            // ToDictionary throws if the tree holds an id twice.
            Dictionary<Guid, Preset> presets = tree.Presets.ToDictionary(p => p.Id, p => Deserialize(p, p.TypeGuid));
            // References are rebuilt from the links, so a tree without links gives presets with no
            // references.
            foreach (Link link in tree.Links)
                presets[link.ParentId].AddReference(link.Semantic, presets[link.ChildId]);
            // When regenerating, only the root and the temporary presets get new ids, and vendor
            // ones become the user's. Presets that are not temporary, such as saved watermarks,
            // keep their ids so the profile still points at the shared ones.
            foreach (Preset preset in presets.Values.Where(p => regenerate && (p.IsTemporary || p.Id == id)))
            {
                preset.Id = Guid.NewGuid();
                if (preset.Creator == PresetCreator.Vendor)
                    preset.Creator = PresetCreator.User;
            }
            if (regenerate)
            {
                // The dictionary is keyed by the ids as loaded, so presets[id] still finds the
                // root after its Id was replaced.
                presets[id].IsDefault = false;
                presets[id].Creator = PresetCreator.User;
                presets[id].IsPrivate = true;
            }
            return presets[id];
        }

        private static Preset Deserialize(ServiceClient.WAFService.Preset stored, Guid component)
        {
            // A component missing from PresetTypes throws KeyNotFoundException.
            return (Preset)new XmlSerializer(PresetTypes[component]).Deserialize(new StringReader(stored.Data));
        }
    }
}
