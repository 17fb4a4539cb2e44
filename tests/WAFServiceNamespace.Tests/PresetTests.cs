/*
 * xUnit tests that run a WafService against an installation made by Installation.Fresh and check
 * how presets are stored. They cover one preset added, updated and removed; a three-level tree
 * saved and loaded with its links; a removed preset handing its links to a replacement; the two
 * resets; and the deletion of per-preset tokens. NewPreset and NewTree build the test data, and
 * the settings tests reuse NewTree.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xunit;

namespace WAFServiceNamespace.Tests
{
    public class PresetTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so Installation.Fresh runs once
        /// per test; its result is the OEM value that every service call takes.
        /// </summary>
        private readonly string Oem = Installation.Fresh("Presets");
        // The type of the vendor's OAuth e-mail presets, which the service adds to a 10.0 database.
        private static readonly Guid OAuthType = new Guid("24b5c88421b84825a400f9e3e3c969b0");
        private readonly WafService service = new WafService();
        private readonly User user = new User { Name = "ann", Domain = "office" };

        /// <summary>
        /// The name is the text before the first '&gt;' with the leading '&lt;' removed, so
        /// "&lt;EmailSmtpPreset&gt;..." is named EmailSmtpPreset. A profile comes out default and
        /// not temporary, and any other preset comes out temporary and not default. Each call gets
        /// a new Id and TypeGuid.
        /// </summary>
        internal static Preset NewPreset(string data, bool isProfile = false)
        {
            return new Preset { Id = Guid.NewGuid(), TypeGuid = Guid.NewGuid(), Name = data.Split('>')[0].TrimStart('<'), Data = data, IsProfile = isProfile, IsTemporary = !isProfile, IsDefault = isProfile, LastSave = DateTime.UtcNow };
        }

        /// <summary>A default public profile with an e-mail preset below it and an action below that.</summary>
        internal static PresetTreeData NewTree(User user)
        {
            // Only the profile passes true, which makes it the default, non-temporary root of the
            // tree.
            Preset profile = NewPreset("<NovaProfilePreset>\n  <Name>Office</Name>\n  <IsRoot>true</IsRoot>\n</NovaProfilePreset>", true);
            Preset email = NewPreset("<EmailSmtpPreset>\n  <To>a@b.c</To>\n</EmailSmtpPreset>");
            Preset action = NewPreset("<ActionPreset>\n  <Index>1</Index>\n</ActionPreset>");
            Link emailLink = new Link { LinkId = Guid.NewGuid(), ParentId = profile.Id, ChildId = email.Id, Semantic = "email smtp", Context = profile.Id };
            // ParentLinkId chains this link under the e-mail link, and both links carry the
            // profile's Id as Context, so the three presets form one path: profile, then e-mail,
            // then action.
            Link actionLink = new Link { LinkId = Guid.NewGuid(), ParentId = email.Id, ChildId = action.Id, ParentLinkId = emailLink.LinkId, Semantic = "action", Context = profile.Id };
            return new PresetTreeData { User = user, Presets = new Collection<Preset> { profile, email, action }, Links = new Collection<Link> { emailLink, actionLink } };
        }

        [Fact]
        public void PresetIsAddedUpdatedAndRemoved()
        {
            Preset preset = NewPreset("<Preset><Quality>90</Quality></Preset>");
            preset.Owner = Guid.NewGuid();
            preset.IsPrivate = true;

            // The service's write methods report success with an empty string, and the tests
            // compare against that instead of expecting exceptions.
            Assert.Equal("", service.AddPreset(preset, Oem));
            preset.Name = "Letters";
            preset.IsDefault = true;
            Assert.Equal("", service.UpdatePreset(preset, Oem));
            Preset loaded = service.GetPreset(preset.Id, Oem);

            Assert.Equal("Letters", loaded.Name);
            Assert.Equal(preset.Data, loaded.Data);
            Assert.Equal(preset.Owner, loaded.Owner);
            // IsTemporary is still true from NewPreset, because only Name and IsDefault changed
            // before the update.
            Assert.True(loaded.IsPrivate && loaded.IsDefault && loaded.IsTemporary && !loaded.IsProfile);
            Assert.Equal("", service.RemovePresetNoReplacement(preset.Id, Oem));
            Assert.Null(service.GetPreset(preset.Id, Oem));
        }

        [Fact]
        public void SavedTreeLoadsWithItsLinksAndContext()
        {
            PresetTreeData tree = NewTree(user);
            Preset profile = tree.Presets[0], email = tree.Presets[1];

            Assert.Equal("", service.SavePresetTree(tree, Oem));
            PresetTreeData loaded = service.LoadPresetTree(profile.Id, Oem);

            Assert.Equal(tree.Presets.Select(p => p.Id).OrderBy(id => id), loaded.Presets.Select(p => p.Id).OrderBy(id => id));
            Assert.Equal(2, loaded.Links.Count);
            Assert.Equal("ann", service.GetUser(loaded.Presets[0].Owner, Oem).Name);
            Assert.Equal(email.Id, service.GetAllChildren(profile.Id, Oem).Single().Id);
            Assert.Equal("email smtp", service.GetPresetLinksByChild(email.Id, Oem).Single().Semantic);
            Assert.True(service.CheckForPublicParent(email.Id, Oem));
            // The saved default profile is the root that contextual lookups walk from.
            GuidPath path = new GuidPath { Guids = new Collection<Guid> { profile.TypeGuid, email.TypeGuid } };
            // The path lists type GUIDs from the root down, the profile's type first, and resolves
            // to the e-mail preset.
            Assert.Equal(email.Id, service.GetContextualPreset(path, Oem).Id);
        }

        [Fact]
        public void RemovedPresetHandsItsLinksToTheReplacement()
        {
            PresetTreeData tree = NewTree(user);
            service.SavePresetTree(tree, Oem);
            Preset replacement = NewPreset("<EmailSmtpPreset>\n  <To>x@y.z</To>\n</EmailSmtpPreset>");
            service.AddPreset(replacement, Oem);

            // ParentId names the preset to remove and ChildId names its replacement; the profile's
            // link moves to the replacement, so the replacement becomes the profile's only child.
            Assert.Equal("", service.RemovePreset(new Link { ParentId = tree.Presets[1].Id, ChildId = replacement.Id }, Oem));

            Assert.Null(service.GetPreset(tree.Presets[1].Id, Oem));
            Assert.Equal(replacement.Id, service.GetAllChildren(tree.Presets[0].Id, Oem).Single().Id);
        }

        [Fact]
        public void VendorDefaultsStayWhenUserPresetsAreReset()
        {
            // The asserts after this call expect database version 10.1 and a default preset of the
            // OAuth type.
            service.LoadPresetTree(Guid.Empty, Oem);
            Assert.Equal("10.1", service.GetDBVersion(Oem));
            Assert.True(service.CheckDefaultPreset(OAuthType, Oem));
            Guid vendorDefault = service.GetDefaultPresetByTypeGuid(OAuthType, Oem).Id;
            PresetTreeData tree = NewTree(user);
            service.SavePresetTree(tree, Oem);

            // With a null list, the reset removes the user's profile, as the next assert checks.
            Assert.Equal("", service.ResetDefaults(user, null, Oem));
            Assert.Null(service.GetPreset(tree.Presets[0].Id, Oem));
            service.SavePresetTree(NewTree(user), Oem);
            // After the factory reset with true, no profiles are listed and the tree's user is
            // gone, but the vendor's OAuth default keeps the same Id.
            Assert.Equal("", service.ResetFactory(Oem, true));

            Assert.Empty(service.GetAllProfiles(Oem, false));
            Assert.Equal(vendorDefault, service.GetDefaultPresetByTypeGuid(OAuthType, Oem).Id);
            Assert.Null(service.GetUser(tree.User.Id, Oem));
        }

        [Fact]
        public void ResetDeletesTheTokensOfOnlyThisUsersPresets()
        {
            PresetTreeData mine = NewTree(user), other = NewTree(new User { Name = "bob", Domain = "office" });
            service.SavePresetTree(mine, Oem);
            service.SavePresetTree(other, Oem);
            service.SetPresetTokens(Oem, mine.Presets[1].Id, "a", "r");
            service.SetPresetTokens(Oem, other.Presets[1].Id, "b", "s");

            // The list holds profile Ids in the 32-digit "N" format; tokens are deleted only for
            // presets under these profiles, and the other user's tokens stay.
            Assert.Equal("", service.ResetDefaults(user, new System.Collections.Generic.List<string> { mine.Presets[0].Id.ToString("N") }, Oem));

            Assert.Null(service.GetPresetTokens(Oem, mine.Presets[1].Id));
            Assert.Equal("b", service.GetPresetTokens(Oem, other.Presets[1].Id).Value.Key);
        }
    }
}
