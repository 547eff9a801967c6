/*
 * Tests ModsService against the temporary folders that TestDirs.Reset recreates before each case.
 * Each test builds a service over the folders left by Reset, acts on profiles and mods, and checks
 * both the profile folders and .minecraft/mods. Building a second ModsService checks what was
 * saved.
 */
using System;
using System.IO;
using Xunit;

namespace ModsSync.Tests
{
    public class ModsServiceTests
    {
        [Fact]
        public void FirstRun_CopiesOnlyTheJarsIntoDefault_Sorted()
        {
            // notes.txt is not a .jar, so the first run is expected to leave it out of Default.
            TestDirs.Reset("b.jar", "a.jar", "notes.txt");
            var mods = new ModsService();

            Assert.Equal(new[] { "a.jar", "b.jar" }, TestDirs.Files(mods.ProfileModsPath("Default")));
            // The files were written as b then a, yet GetMods must return them sorted.
            Assert.Equal(new[] { "a.jar", "b.jar" }, mods.GetMods("Default"));
        }

        [Fact]
        public void SwitchProfile_ReplacesOnlyTheJars_IsSaved_AndRefusesUnknownProfiles()
        {
            TestDirs.Reset("old.jar", "notes.txt");
            var mods = new ModsService();
            mods.CreateProfile("Fabric");
            mods.AddMod("Fabric", TestDirs.Jar("sodium.jar"));

            mods.SwitchProfile("Fabric");
            // old.jar is gone but notes.txt stays, because the switch only touches .jar files.
            Assert.Equal(new[] { "notes.txt", "sodium.jar" }, TestDirs.Files(TestDirs.MinecraftMods));
            Assert.Equal("Fabric", new ModsService().ActiveProfile);

            // A failed switch must leave the active profile and the game folder as they were.
            Assert.Throws<ArgumentException>(() => mods.SwitchProfile("Nope"));
            Assert.Equal("Fabric", mods.ActiveProfile);
            Assert.Equal(new[] { "notes.txt", "sodium.jar" }, TestDirs.Files(TestDirs.MinecraftMods));
        }

        [Fact]
        public void AddAndRemoveMod_ReachMinecraftOnlyForTheActiveProfile()
        {
            TestDirs.Reset();
            var mods = new ModsService();
            mods.CreateProfile("Otro");

            // Only the mod added to the active Default profile is expected to reach
            // .minecraft/mods.
            mods.AddMod("Default", TestDirs.Jar("iris.jar"));
            mods.AddMod("Otro", TestDirs.Jar("lithium.jar"));
            Assert.Equal(new[] { "lithium.jar" }, mods.GetMods("Otro"));
            Assert.Equal(new[] { "iris.jar" }, TestDirs.Files(TestDirs.MinecraftMods));

            mods.RemoveMod("Otro", "lithium.jar");
            mods.RemoveMod("Default", "iris.jar");
            Assert.Empty(mods.GetMods("Otro"));
            Assert.Empty(mods.GetMods("Default"));
            Assert.Empty(TestDirs.Files(TestDirs.MinecraftMods));
        }

        [Fact]
        public void Profiles_CreateRenameDelete()
        {
            TestDirs.Reset("a.jar");
            var mods = new ModsService();
            mods.CreateProfile("Fabric");
            Assert.Throws<ArgumentException>(() => mods.CreateProfile("Fabric"));
            mods.AddMod("Fabric", TestDirs.Jar("sodium.jar"));
            mods.SwitchProfile("Fabric");

            // Renaming the active profile keeps it active under its new name, together with its
            // mods.
            mods.RenameProfile("Fabric", "Forge");
            Assert.Equal("Forge", mods.ActiveProfile);
            Assert.Equal(new[] { "sodium.jar" }, mods.GetMods("Forge"));
            Assert.Equal(new[] { "Default", "Forge" }, mods.Config.Profiles);

            // Default cannot be deleted. Deleting the active Forge profile falls back to Default
            // and puts a.jar back in the game folder.
            Assert.Throws<InvalidOperationException>(() => mods.DeleteProfile("Default"));
            mods.DeleteProfile("Forge");
            Assert.Equal("Default", mods.ActiveProfile);
            Assert.Equal(new[] { "a.jar" }, TestDirs.Files(TestDirs.MinecraftMods));
            Assert.Equal(new[] { "Default" }, new ModsService().Config.Profiles);
        }

        [Fact]
        public void BrokenConfig_GivesTheDefaults()
        {
            TestDirs.Reset();
            Directory.CreateDirectory(TestDirs.Data);
            // Invalid JSON must not throw; Load falls back to the defaults checked below.
            File.WriteAllText(Path.Combine(TestDirs.Data, "config.json"), "{ roto");

            var config = Config.Load();
            Assert.Equal("Default", config.ActiveProfile);
            Assert.True(config.AutoStart);
            Assert.Equal(new[] { "Default" }, config.Profiles);
        }
    }
}
