/*
 * Drives the settings pages the way the program does: create a page, call InitView, assign a
 * preset to CurrentPreset so its values load into the view properties, then set view properties
 * and check what each setter or StoreData writes back. The round-trip theory reuses
 * PresetTests.Filled and PresetTests.Xml to give every simple value a non-default value and
 * compare the serialized XML before and after. Passwords are encrypted on the way in and decrypted
 * before comparing, because presets hold them encrypted while pages show them plain. The other
 * tests cover the shared global values, unit and anchor conversions, macro expansion, cloning of
 * reflection-built heading definitions and the embedded shader resource.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization;
using CryptUtil;
using NovaPDFComponent.AfterSaveActionComponentNamespace;
using NovaPDFComponent.AfterSaveCopyComponentNamespace;
using NovaPDFComponent.AfterSaveDeleteComponentNamespace;
using NovaPDFComponent.BookmarksComponentNamespace.BookmarkDefinition;
using NovaPDFComponent.BordersComponentNamespace;
using NovaPDFComponent.DocumentRightsComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;
using NovaPDFComponent.MergeComponentNamespace;
using NovaPDFComponent.MetadataComponentNamespace;
using NovaPDFComponent.OpenViewerComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using NovaPDFComponent.UserTagsComponentNamespace;
using NovaPDFComponent.ViewerOptionsComponentNamespace;
using NovaPDFUtils.NovaUtil;
using WAFramework;
using Xunit;

namespace NovaPDFComponent.Tests
{
    /// <summary>How the program drives a settings page: load a preset, edit views, store back.</summary>
    public class ComponentTests
    {
        /// <summary>
        /// The page is built and initialized before the preset exists. Assigning CurrentPreset only
        /// loads the views, so no modify event fires. Each view setter wraps its store in one
        /// pre/post pair, so two edits give four events. With StoreEnabled false a setter still
        /// changes the view, but the preset keeps its value.
        /// </summary>
        [Fact]
        public void Page_loads_the_preset_and_stores_each_edit_between_the_modify_events()
        {
            AfterSaveActionComponent page = new AfterSaveActionComponent();
            page.InitView();
            AfterSaveActionPreset preset = (AfterSaveActionPreset)page.CreateDefaultPresetInstance();
            preset.ApplicationFile = "viewer.exe";
            // The preset holds the password encrypted with the shared string key, so PasswordView
            // must read back the decrypted text.
            preset.Password = NovaCryptUtil.EncryptString("secret", NovaCryptUtil.STRING_ENCRYPTION_PASSWORD);
            preset.Metadata.Name = "Open in viewer";
            List<string> events = new List<string>();
            page.PreModifyEvent += () => events.Add("pre");
            page.PostModifyEvent += () => events.Add("post");

            // Loading must leave the events list empty, so a load is not counted as a user edit.
            page.CurrentPreset = preset;

            Assert.Equal("viewer.exe", page.ApplicationFileView);
            Assert.Equal("secret", page.PasswordView);
            Assert.Equal("Open in viewer", page.PresetNameView);
            Assert.Empty(events);

            // Each of these setters writes straight into the preset, raising PreModifyEvent before
            // the write and PostModifyEvent after it.
            page.PasswordView = "changed";
            page.PresetNameView = "Renamed";

            Assert.Equal(new[] { "pre", "post", "pre", "post" }, events);
            // The page encrypts the typed password again before storing it, so the stored value
            // differs from the text but decrypts to it.
            Assert.NotEqual("changed", preset.Password);
            Assert.Equal("changed", NovaCryptUtil.DecryptString(preset.Password, NovaCryptUtil.STRING_ENCRYPTION_PASSWORD));
            Assert.Equal("Renamed", preset.Metadata.Name);

            // Turning StoreEnabled off keeps view edits out of the preset, so ApplicationFile
            // stays at its loaded value.
            page.StoreEnabled = false;
            page.ApplicationFileView = "other.exe";
            Assert.Equal("viewer.exe", preset.ApplicationFile);
        }

        /// <summary>
        /// SelectedPreset raises only PropertyChanged. Neither a pick nor the null written when the
        /// list is refilled raises the modify events, so choosing a preset never looks like an
        /// edit.
        /// </summary>
        [Fact]
        public void A_pick_in_the_preset_chooser_only_notifies_and_stores_nothing()
        {
            AfterSaveActionComponent page = new AfterSaveActionComponent();
            page.InitView();
            // The preset is loaded before the handlers are attached, so that load adds nothing to
            // the list.
            page.CurrentPreset = page.CreateDefaultPresetInstance();
            List<string> events = new List<string>();
            page.PreModifyEvent += () => events.Add("pre");
            page.PostModifyEvent += () => events.Add("post");
            page.PropertyChanged += (s, e) => events.Add(e.PropertyName);

            // The chooser's two-way SelectedItem binding writes the pick, then clears it when the list is refilled.
            page.SelectedPreset = page.CreateDefaultPresetInstance();
            page.SelectedPreset = null;

            Assert.Equal(new[] { "SelectedPreset", "SelectedPreset" }, events);
        }

        /// <summary>The pages whose load and store need no WPF object.</summary>
        public static IEnumerable<object[]> Pages()
        {
            // Each page type becomes one theory row, wrapped in an object array as MemberData
            // expects.
            return new[] { typeof(AfterSaveCopyComponent), typeof(AfterSaveDeleteComponent), typeof(OpenViewerComponent), typeof(MergeComponent),
                typeof(BordersComponent), typeof(DocumentRightsComponent), typeof(ViewerOptionsComponent), typeof(TextWatermarksComponent),
                typeof(MetadataComponent), typeof(AfterSaveActionComponent), typeof(DocumentInfoComponentNamespace.DocumentInfoComponent),
                typeof(LinksComponentNamespace.LinksComponent), typeof(EmailSmtpComponentNamespace.EmailSmtpComponent),
                typeof(EmailMapiComponentNamespace.EmailMapiComponent) }.Select(t => new object[] { t });
        }

        /// <summary>
        /// A filled preset is loaded into the page and then reset to defaults underneath it, and
        /// StoreData refills it from the views. Identical XML before and after shows that every
        /// loaded value has a view that stores it back.
        /// </summary>
        [Theory]
        [MemberData(nameof(Pages))]
        public void Page_stores_back_every_value_it_loaded(Type type)
        {
            Component page = (Component)Activator.CreateInstance(type);
            page.InitView();
            Preset preset = PresetTests.Filled(page.GetPresetType());
            if (preset is EmailSmtpComponentNamespace.EmailSmtpPreset smtp)
                smtp.RequiresSSL = false; // one security choice at a time: TLS
            // The expected XML is taken while the passwords are still plain, which matches the
            // state after they are decrypted again below.
            string expected = PresetTests.Xml(preset);
            // Every public property whose name ends in Password counts as an encrypted value. The
            // array is kept so that the same properties are decrypted after the store.
            PropertyInfo[] passwords = preset.GetType().GetProperties().Where(p => p.Name.EndsWith("Password")).ToArray();
            foreach (PropertyInfo p in passwords)
                p.SetValue(preset, NovaCryptUtil.EncryptString((string)p.GetValue(preset), NovaCryptUtil.STRING_ENCRYPTION_PASSWORD));

            page.CurrentPreset = preset;
            // Default resets the preset in place after the page has loaded it, so whatever
            // StoreData writes must come from the page's views and not from values left over.
            preset.Default();
            page.StoreData();

            foreach (PropertyInfo p in passwords)
                p.SetValue(preset, NovaCryptUtil.DecryptString((string)p.GetValue(preset), NovaCryptUtil.STRING_ENCRYPTION_PASSWORD));
            Assert.Equal(expected, PresetTests.Xml(preset));
        }

        /// <summary>
        /// SelectedTagIndex 0 points at the only tag. After RemoveTag, the same preset must load
        /// again with an empty tag list and no selected tag.
        /// </summary>
        [Fact]
        public void Removing_the_only_user_tag_stores_a_preset_that_loads_again()
        {
            UserTagsComponent page = new UserTagsComponent { FontListView = new ObservableCollection<FontData> { new FontData("Arial", FontType.Normal) },
                TagsView = new ObservableCollection<TagDefinition>() }; // InitView would read the installed fonts
            UserTagsPreset preset = (UserTagsPreset)page.CreateDefaultPresetInstance();
            preset.Tags.Add(new TagDefinition { Name = "Tag1" });
            preset.SelectedTagIndex = 0;
            page.CurrentPreset = preset;

            page.RemoveTag();
            // Loading the same preset a second time reads back what RemoveTag stored into it.
            page.CurrentPreset = preset;

            Assert.Empty(page.TagsView);
            Assert.Null(page.SelectedTagView);
        }

        /// <summary>
        /// Setting one radio view to true clears the other option in both the preset and the view.
        /// The pair counts as a single store, so PostModifyEvent fires once.
        /// </summary>
        [Fact]
        public void Choosing_the_other_radio_button_stores_the_choice_once()
        {
            AfterSaveCopyComponent page = new AfterSaveCopyComponent();
            AfterSaveCopyPreset preset = (AfterSaveCopyPreset)page.CreateDefaultPresetInstance();
            page.CurrentPreset = preset;
            int stores = 0;
            page.PostModifyEvent += () => stores++;

            page.UseCustomSourceFileView = true;

            Assert.False(preset.UseOriginalSourceFile);
            Assert.False(page.UseOriginalSourceFileView);
            Assert.Equal(1, stores);
        }

        /// <summary>
        /// A page sees values set on the shared WafGlobalInformation instance whether they were set
        /// before or after its construction. That instance is process-wide, so these values stay
        /// set for any later test.
        /// </summary>
        [Fact]
        public void Program_values_reach_the_page_made_before_or_after_they_are_set()
        {
            WafGlobalInformation.Instance.SetValue("oemID", "oem1");
            AfterSaveActionComponent page = new AfterSaveActionComponent();

            WafGlobalInformation.Instance.SetValue("macroStart", "[");

            Assert.Equal("oem1", page.GlobalValues["oemID"]);
            Assert.Equal("[", page.GlobalValues["macroStart"]);
            // A value not set yet (the e-mail atoms' "action") reads as null.
            Assert.Null(page.GlobalValues["action"]);
        }

        [Fact]
        public void Layout_units_and_anchors_convert_both_ways()
        {
            // At this scale 210000 is 210 mm. Half of it in centimetres is 21 / 2 = 10.5, and 10.5
            // cm converts back to 0.5.
            const double a4Width = 210000; // thousandths of a millimetre
            Assert.Equal(2.54, Convertors.ConvertValueInUnit(MeasurementUnit.Inch, MeasurementUnit.Centimeter, 1), 6);
            // 25.4 mm is one inch, which is 96 device-independent pixels.
            Assert.Equal(96, Convertors.MillimetersToDIP(25.4), 6);
            Assert.Equal(10.5, Convertors.PercentToOffset(MeasurementUnit.Centimeter, 0.5, a4Width), 6);
            Assert.Equal(0.5, Convertors.OffsetToPercent(MeasurementUnit.Centimeter, 10.5, a4Width), 6);
            // With the first flag true, the anchor is a percentage: 25 gives the fraction 0.25. A
            // position of 52.5 mm in DIPs, a quarter of 210 mm, converts back to 25.
            Assert.Equal(0.25, Convertors.GetAnchorValue(true, 25, a4Width, MeasurementUnit.Inch), 6);
            Assert.Equal(25, Convertors.GetConvertedAnchorValue(Convertors.MillimetersToDIP(52.5), true, MeasurementUnit.Inch, a4Width), 6);
        }

        /// <summary>
        /// With the flag true, the OEM name is inserted between the root folder and DefaultFiles.
        /// With it false, the macro expands directly under the root.
        /// </summary>
        [Fact]
        public void Macros_of_a_path_expand_to_the_default_files_folder()
        {
            Assert.Equal(@"C:\files\DefaultFiles\a.png", MacroTemplates.ExpandMacro(MacroTemplates.DefaultFiles + @"\a.png", "oem1", false, @"C:\files"));
            Assert.Equal(@"C:\files\oem1\DefaultFiles", MacroTemplates.ExpandMacro(MacroTemplates.DefaultFiles, "oem1", true, @"C:\files"));
        }

        /// <summary>
        /// Bookmarks → Copy clones the selected heading definition (BookmarksComponent.CopyHeadingDefinition; the
        /// component holds WPF resources, so it can't be made here). The definition is built field by field, as
        /// its constructor saves through that component.
        /// </summary>
        [Fact]
        public void Copy_of_a_heading_definition_clones_its_level_and_options()
        {
            // Make skips the constructors, so the fields are set directly. The detection options
            // point back to their definition through _parent.
            HeadingDefinition definition = Make<HeadingDefinition>(("_name", "Definition01"), ("_headingLevel", new ComboData(2, "Heading 3")));
            Set(definition, "_detectionOptions", Make<HeadingDefinitionDetectionOptions>(("_parent", definition), ("_detectionFont", new FontData("Arial", FontType.Normal))));
            Set(definition, "_displayOptions", Make<HeadingDefinitionDisplayOptions>(("_bold", true)));

            // Clone must copy deeply: the level becomes a new ComboData with the same index, and
            // the copied options' Parent is the copy itself, not the original definition.
            HeadingDefinition copy = ObjectCopier.Clone(definition);

            Assert.NotSame(definition.HeadingLevel, copy.HeadingLevel);
            Assert.Equal(2, copy.HeadingLevel.Index);
            Assert.Same(copy, copy.DetectionOptions.Parent);
            Assert.Equal("Arial", copy.DetectionOptions.DetectionFont.FontName);
            Assert.True(copy.DisplayOptions.Bold);
        }

        /// <summary>
        /// GetUninitializedObject creates T without running any constructor, so every field starts
        /// at its zero value until the named fields are assigned.
        /// </summary>
        static T Make<T>(params (string Field, object Value)[] fields)
        {
            T made = (T)FormatterServices.GetUninitializedObject(typeof(T));
            foreach (var f in fields)
                Set(made, f.Field, f.Value);
            return made;
        }

        /// <summary>
        /// Looks up a private instance field on the runtime type. GetField returns null for an
        /// unknown name, so a misspelt field makes SetValue's call throw a NullReferenceException.
        /// </summary>
        static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        /// <summary>The image watermark preview's effect loads its pixel shader from this resource path.</summary>
        [Fact]
        public void The_preview_shader_ships_as_a_ps_2_0_program()
        {
            // The library's compiled resources sit in the NovaPDFComponent.g.resources manifest
            // stream, and the entry is looked up by its lower-case path.
            Assembly library = typeof(ImageWatermarksPreset).Assembly;
            using (ResourceReader reader = new ResourceReader(library.GetManifestResourceStream("NovaPDFComponent.g.resources")))
            {
                reader.GetResourceData("imagewatermarkscomponent/thresholdeffect.ps", out string type, out byte[] data);
                byte[] program = data.Skip(4).ToArray(); // a stream resource: its length, then its bytes
                // Checks the program's first and last 32-bit words, which BitConverter reads in
                // the machine's byte order.
                Assert.Equal(0xFFFF0200, BitConverter.ToUInt32(program, 0));
                Assert.Equal(0x0000FFFFu, BitConverter.ToUInt32(program, program.Length - 4));
            }
        }
    }
}
