/*
 * Checks the preset classes of the settings library through reflection. PresetTypes yields every
 * concrete Preset subclass whose name ends in Preset, sorted by name, to drive the theories.
 * Filled makes an instance whose simple values all differ from the factory values, and Xml
 * serializes a preset with XmlSerializer, so presets are compared by their XML text.
 * ComponentTests reuses Filled and Xml for its page round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using NovaPDFComponent.AdvancedOptionsComponentNamespace;
using NovaPDFComponent.AfterSaveCopyComponentNamespace;
using NovaPDFComponent.AfterSaveDeleteComponentNamespace;
using NovaPDFComponent.NovaProfileComponentNamespace;
using NovaPDFComponent.SaveOptionsComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using NovaPDFUtils.NovaUtil;
using WAFramework;
using Xunit;

namespace NovaPDFComponent.Tests
{
    /// <summary>The rules every settings record rests on: factory values, copies, the stored XML.</summary>
    public class PresetTests
    {
        /// <summary>Every preset class of the settings library (no WPF type among them).</summary>
        public static IEnumerable<object[]> PresetTypes()
        {
            // GetTypes throws ReflectionTypeLoadException when some type cannot be loaded. The
            // exception's Types array still holds the loaded types, with null for the others, so
            // the nulls are dropped.
            Type[] types;
            try { types = typeof(AdvancedOptionsPreset).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            // Under Mono, IsSubclassOf sets up a component holding WPF resources, which fails, and from then on so
            // does every type with a field of it (the bookmarks' heading definitions): only presets are asked.
            return types.Where(t => t.Name.EndsWith("Preset") && t.IsSubclassOf(typeof(Preset)) && !t.IsAbstract).OrderBy(t => t.Name).Select(t => new object[] { t });
        }

        /// <summary>A preset with its factory values, then every simple value changed, so a value lost on the way shows.</summary>
        internal static Preset Filled(Type type)
        {
            // Default sets the factory values first, so every change below starts from a known
            // value.
            Preset preset = (Preset)Activator.CreateInstance(type);
            preset.Default();
            preset.Metadata.Name = "name";
            preset.Metadata.Description = "description";
            preset.IsPrivate = true;
            // Only readable and writable properties not declared on Preset itself are changed. A
            // bool is flipped, a string gets "changed" appended (a null one becomes "changed"), an
            // int grows by 7 and a double by 1.5. An enum takes its last value that differs from
            // the current one, and an enum with a single value would make Last throw. Properties
            // of any other type keep their factory values.
            foreach (PropertyInfo p in type.GetProperties().Where(p => p.CanRead && p.CanWrite && p.DeclaringType != typeof(Preset)))
            {
                object v = p.GetValue(preset);
                if (p.PropertyType == typeof(bool)) p.SetValue(preset, !(bool)v);
                else if (p.PropertyType == typeof(string)) p.SetValue(preset, v + "changed");
                else if (p.PropertyType == typeof(int)) p.SetValue(preset, (int)v + 7);
                else if (p.PropertyType == typeof(double)) p.SetValue(preset, (double)v + 1.5);
                else if (p.PropertyType.IsEnum) p.SetValue(preset, Enum.GetValues(p.PropertyType).Cast<object>().Last(x => !x.Equals(v)));
            }
            return preset;
        }

        internal static string Xml(Preset preset)
        {
            // The root element is named after the runtime type, so two equal strings mean equal
            // serialized values in the same order.
            StringWriter writer = new StringWriter();
            new XmlSerializer(preset.GetType()).Serialize(writer, preset);
            return writer.ToString();
        }

        /// <summary>
        /// Spot-checks the factory values of several presets. Pages defaults to an empty string,
        /// not null.
        /// </summary>
        [Fact]
        public void Default_gives_the_factory_values()
        {
            AdvancedOptionsPreset advanced = new AdvancedOptionsPreset();
            advanced.Default();
            Assert.True(advanced.CheckCreateFile);
            Assert.Equal("", advanced.Pages);

            SaveOptionsPreset save = new SaveOptionsPreset();
            save.Default();
            Assert.Equal(MacroTemplates.DocumentName, save.FileName);
            Assert.Equal(LocationType.Desktop, save.Location);

            NovaProfilePreset profile = new NovaProfilePreset();
            profile.Default();
            Assert.Equal(PDFVersionListIndex.VERSION1_4, profile.PDFVersion);

            SignaturesPreset signature = new SignaturesPreset();
            signature.Default();
            Assert.Equal(CertificateType.User, signature.CertificateType);
            Assert.Equal("default.png", signature.ImageFileName);

            // After save: copy the saved PDF under its name, delete the saved PDF.
            AfterSaveCopyPreset copy = new AfterSaveCopyPreset();
            copy.Default();
            Assert.True(copy.UseOriginalSourceFile && !copy.UseOriginalDestinationFile && copy.KeepOriginalFileName);
            AfterSaveDeletePreset delete = new AfterSaveDeletePreset();
            delete.Default();
            Assert.True(delete.DeleteOriginalSourceFile);

            // The program refuses to save a text watermark without text.
            TextWatermarksPreset text = new TextWatermarksPreset();
            text.Default();
            Assert.False(string.IsNullOrEmpty(text.WatermarkText));
            Assert.True(text.View && text.Print && text.Export);
        }

        /// <summary>
        /// The one-argument copy constructor must reproduce every serialized value and the Id, but
        /// not the references added to the original. Renaming the copy leaves the original's name
        /// unchanged, so the copy has its own Metadata.
        /// </summary>
        [Theory]
        [MemberData(nameof(PresetTypes))]
        public void Copy_constructor_copies_every_value_and_owns_its_metadata(Type type)
        {
            Preset original = Filled(type);
            // A reference is added so that the copy can be seen to start with none.
            original.AddReference(Semantics.ACTION, new Preset());

            Preset copy = (Preset)Activator.CreateInstance(type, original);

            Assert.Equal(Xml(original), Xml(copy));
            Assert.Equal(original.Id, copy.Id);
            Assert.Empty(copy.References);
            copy.Metadata.Name = "custom";
            Assert.Equal("name", original.Metadata.Name);
        }

        /// <summary>
        /// Serializing, reading back and serializing again must give the same text, with the class
        /// name as the root element. Component must also match after reading.
        /// </summary>
        [Theory]
        [MemberData(nameof(PresetTypes))]
        public void Stored_xml_gives_back_the_same_preset(Type type)
        {
            Preset original = Filled(type);
            string xml = Xml(original);

            Preset read = (Preset)new XmlSerializer(type).Deserialize(new StringReader(xml));

            Assert.Contains("<" + type.Name + " ", xml);
            Assert.Equal(xml, Xml(read));
            Assert.Equal(original.Component, read.Component);
        }
    }
}
