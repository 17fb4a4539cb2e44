using System.Linq;
using ProfileManager;
using WAFramework;
using Xunit;

namespace ProfileManager.Tests
{
    /// <summary>
    /// The preset list's filters (the window shows what MainWindowViewModel.Filter lets through).
    /// The rest of the program's code reaches App, a WPF Application, which can't be loaded under
    /// Mono, so it can't run here.
    /// </summary>
    public class MainWindowViewModelTests
    {
        private static Preset NewPreset(string name, bool isPrivate)
        {
            Preset preset = new Preset { IsPrivate = isPrivate };
            preset.Metadata.Name = name;
            return preset;
        }

        [Fact]
        public void FiltersKeepThePresetsOfTheChosenVisibilityWhoseNameHoldsTheText()
        {
            MainWindowViewModel model = new MainWindowViewModel();
            model.PresetList.Add(NewPreset("Office letters", false));
            model.PresetList.Add(NewPreset("My letters", true));
            model.PresetList.Add(NewPreset("Invoices", false));

            string[] Shown() => model.PresetList.Where(model.Filter).Select(p => p.Metadata.Name).ToArray();

            Assert.Equal(3, Shown().Length);

            model.NameFilter = "LETTERS";
            Assert.Equal(new[] { "Office letters", "My letters" }, Shown());

            model.PublicFilter = true;
            Assert.Equal(new[] { "Office letters" }, Shown());

            model.PublicFilter = false;
            model.PrivateFilter = true;
            Assert.Equal(new[] { "My letters" }, Shown());

            // Clearing the name with a visibility chosen keeps only that visibility.
            model.NameFilter = null;
            Assert.Equal(new[] { "My letters" }, Shown());
        }
    }
}
