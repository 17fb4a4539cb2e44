using System;
using System.IO;
using WAFServiceNamespace;
using Xunit;

namespace WAFServiceNamespace.Tests
{
    public class PresetTests
    {
        private const string Oem = "TestPresets";

        public PresetTests()
        {
            string prf = CreateDatabases.Program.Create(Oem);
            File.Delete(prf);
            CreateDatabases.Program.Create(Oem);
        }

        [Fact]
        public void AddedPresetComesBackFromGetPreset()
        {
            WafService service = new WafService();
            Preset preset = new Preset
            {
                Id = Guid.NewGuid(),
                Owner = Guid.NewGuid(),
                TypeGuid = Guid.NewGuid(),
                Name = "Letters",
                Data = "<Preset><Quality>90</Quality></Preset>",
                IsProfile = true,
                IsPrivate = true
            };

            Assert.Equal("", service.AddPreset(preset, Oem));
            Preset loaded = service.GetPreset(preset.Id, Oem);

            Assert.Equal("Letters", loaded.Name);
            Assert.Equal(preset.Data, loaded.Data);
            Assert.Equal(preset.Owner, loaded.Owner);
            Assert.True(loaded.IsProfile);
            Assert.True(loaded.IsPrivate);
            Assert.False(loaded.IsDefault);
        }
    }
}
