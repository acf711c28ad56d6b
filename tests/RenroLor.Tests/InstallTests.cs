/*
 * Runs the launcher's installers on files served by the StandIn fixture and checks where each file
 * lands: the game jar under the profile's bin folder, libraries in the shared library cache,
 * natives unpacked into bin/natives without META-INF entries, and assets under the profile's
 * assets folder. Further tests check three cases: files in the local game folder replace bad local
 * copies, an unchanged library is not fetched again while a changed one is, and a missing game jar
 * or mod raises InstallException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RenroLor.Logics;
using RenroLor.Logics.Managers;
using RenroLor.Models.Profiles;
using RenroLor.minecraft.version;
using Xunit;

namespace RenroLor.Tests
{
    [Collection("StandIn")]
    public class InstallTests
    {
        /// <summary>
        /// An install profile laid out as a Forge installer carries it: install names the version
        /// and the universal jar inside the installer, and versionInfo is the launch profile with
        /// Forge's own library.
        /// </summary>
        private const string ForgeProfile = @"{
  ""install"": { ""path"": ""net.minecraftforge:forge:1.7.10-10.13.4.1614-1.7.10"", ""version"": ""1.7.10-Forge10.13.4.1614-1.7.10"",
               ""filePath"": ""forge-universal.jar"", ""minecraft"": ""1.7.10"" },
  ""versionInfo"": { ""id"": ""1.7.10-Forge10.13.4.1614-1.7.10"", ""mainClass"": ""net.minecraft.launchwrapper.Launch"",
                   ""libraries"": [ { ""name"": ""net.minecraftforge:forge:1.7.10-10.13.4.1614-1.7.10"", ""url"": ""http://forge.example/maven/"" } ] }
}";

        /// <summary>
        /// The fixture deletes Folder when it starts, and each test instance gets its own profile
        /// folder under it.
        /// </summary>
        private readonly string location = Path.Combine(StandIn.Folder, "profile-" + Guid.NewGuid());

        private static ForgeVersion Forge()
        {
            return JsonConvert.DeserializeObject<ForgeVersion>(ForgeProfile);
        }

        /// <summary>
        /// A bare game version holding only the given libraries, so the library installer sees
        /// nothing else.
        /// </summary>
        private static VersionInfo Minecraft(params Library[] libraries)
        {
            return new VersionInfo() { Libraries = new List<Library>(libraries) };
        }

        [Fact]
        public void ForgeInstallerIsRegisteredWhereTheLaunchLooksForIt()
        {
            string installer = Path.Combine(StandIn.Folder, "forge-installer.jar");
            // The installer zip holds install_profile.json and the jar named by install.filePath;
            // that jar's text, universal, is later expected in the library cache.
            File.WriteAllBytes(installer, StandIn.Zip("install_profile.json", ForgeProfile, "forge-universal.jar", "universal"));

            ForgeInstallManager.Current.AddForgeInstall(installer);

            var install = ForgeInstallManager.Current.Get("10.13.4.1614-1.7.10");
            Assert.Equal("Forge 10.13.4.1614-1.7.10", install.Version);
            Assert.Same(install, ForgeInstallManager.Current.Get("Forge 10.13.4.1614-1.7.10"));
            var version = JsonConvert.DeserializeObject<ForgeVersion>(File.ReadAllText(install.JsonLocation));
            Assert.Equal("1.7.10-Forge10.13.4.1614-1.7.10", version.VersionInfo.ID);
            // The universal jar is copied to the cache path of versionInfo's first library, which
            // is Forge's own coordinate.
            Assert.Equal("universal", File.ReadAllText(MCPaths.getLibraryCache() + "/" + version.VersionInfo.Libraries[0].GetArtifactPath()));
        }

        [Fact]
        public async Task GameJarLibrariesNativesAndAssetsAreInstalled()
        {
            StandIn.Put("versions/1.7.10/1.7.10.jar", "game");
            StandIn.Put("libraries/org/example/plain/1.0/plain-1.0.jar", "plain");
            // The expected file name puts 64 or 32 in place of ${arch} in the
            // natives-windows-${arch} classifier; the jar is a zip holding lwjgl.dll and a
            // manifest.
            StandIn.Put("libraries/org/example/natives/1.0/natives-1.0-natives-windows-" + (Environment.Is64BitOperatingSystem ? "64" : "32") + ".jar",
                StandIn.Zip("lwjgl.dll", "dll", "META-INF/MANIFEST.MF", "manifest"));
            // The legacy index lists one object with hash ab12cd, which is served from
            // assets/ab/ab12cd, the first two characters of the hash being the folder.
            StandIn.Put("indexes/legacy.json", "{\"objects\":{\"sounds/a.ogg\":{\"hash\":\"ab12cd\",\"size\":5}}}");
            StandIn.Put("assets/ab/ab12cd", "sound");
            var forge = Forge();
            // The third library has an allow rule followed by a disallow rule, and no file is
            // served for it; the test expects the install to go through without it.
            var minecraft = Minecraft(new Library() { Name = "org.example:plain:1.0" },
                new Library() { Name = "org.example:natives:1.0", Natives = new Native() { Windows = "natives-windows-${arch}" } },
                new Library() { Name = "org.example:blocked:1.0", Rules = new List<LibraryRule>() { new LibraryRule() { Action = "allow" }, new LibraryRule() { Action = "disallow" } } });

            await new InstallMCJar(forge, location).Run(false, null, CancellationToken.None);
            await new InstallLibraries(forge, minecraft, location).Run(false, null, CancellationToken.None);
            await new InstallAssets(forge, location).Run(false, null, CancellationToken.None);

            Assert.Equal("game", File.ReadAllText(location + "/bin/minecraft.jar"));
            Assert.Equal("plain", File.ReadAllText(MCPaths.getLibraryCache() + "/org/example/plain/1.0/plain-1.0.jar"));
            Assert.Equal("dll", File.ReadAllText(location + "/bin/natives/lwjgl.dll"));
            // The manifest is not unpacked with the dll, and the last assertion separately checks
            // that an extract rule excluding the META-INF/ prefix refuses it.
            Assert.False(File.Exists(location + "/bin/natives/META-INF/MANIFEST.MF"));
            Assert.True(File.Exists(location + "/assets/indexes/legacy.json"));
            Assert.Equal("sound", File.ReadAllText(location + "/assets/objects/ab/ab12cd"));
            Assert.False(JsonConvert.DeserializeObject<Library>("{\"extract\":{\"exclude\":[\"META-INF/\"]}}").Extract.ShouldExtract("META-INF/MANIFEST.MF"));
        }

        [Fact]
        public async Task CopiesFromTheGameFolderReplaceBadLocalFiles()
        {
            string appData = Path.Combine(StandIn.Folder, "appdata");
            Directory.CreateDirectory(appData + "/.minecraft/assets/objects/cd");
            File.WriteAllText(appData + "/.minecraft/assets/objects/cd/cd34ef", "copied");
            Directory.CreateDirectory(appData + "/.minecraft/libraries/org/example/copied/1.0");
            File.WriteAllText(appData + "/.minecraft/libraries/org/example/copied/1.0/copied-1.0.jar", "copied");
            StandIn.Put("indexes/legacy.json", "{\"objects\":{\"sounds/b.ogg\":{\"hash\":\"cd34ef\",\"size\":6}}}");
            // The local asset and the cached library hold bad, which differs from the copies in
            // the game folder, and the test expects both to be overwritten.
            Directory.CreateDirectory(location + "/assets/objects/cd");
            File.WriteAllText(location + "/assets/objects/cd/cd34ef", "bad");
            string cache = MCPaths.getLibraryCache() + "/org/example/copied/1.0/copied-1.0.jar";
            Directory.CreateDirectory(Path.GetDirectoryName(cache));
            File.WriteAllText(cache, "bad");

            // On Unix, .NET takes the ApplicationData folder from XDG_CONFIG_HOME, so
            // appData/.minecraft is where the installers look; the finally block clears the
            // variable so that later tests see the default.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            try
            {
                await new InstallLibraries(Forge(), Minecraft(new Library() { Name = "org.example:copied:1.0" }), location).Run(false, null, CancellationToken.None);
                await new InstallAssets(Forge(), location).Run(false, null, CancellationToken.None);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            }

            Assert.Equal("copied", File.ReadAllText(cache));
            Assert.Equal("copied", File.ReadAllText(location + "/assets/objects/cd/cd34ef"));
        }

        [Fact]
        public async Task ValidLibraryIsNotFetchedAgainButAChangedOneIs()
        {
            StandIn.Put("libraries/org/example/cached/1.0/cached-1.0.jar", "first");
            var minecraft = Minecraft(new Library() { Name = "org.example:cached:1.0" });
            string cache = MCPaths.getLibraryCache() + "/org/example/cached/1.0/cached-1.0.jar";
            await new InstallLibraries(Forge(), minecraft, location).Run(false, null, CancellationToken.None);
            // An old write time marks the cached file, so a second run that rewrote it would
            // change the time.
            var written = new DateTime(2000, 1, 1);
            File.SetLastWriteTime(cache, written);

            await new InstallLibraries(Forge(), minecraft, location).Run(false, null, CancellationToken.None);
            Assert.Equal(written, File.GetLastWriteTime(cache));

            // Changing the served content makes the cached copy differ, so the third run fetches
            // it again.
            StandIn.Put("libraries/org/example/cached/1.0/cached-1.0.jar", "second");
            await new InstallLibraries(Forge(), minecraft, location).Run(false, null, CancellationToken.None);
            Assert.Equal("second", File.ReadAllText(cache));
        }

        [Fact]
        public async Task MissingGameJarOrModFailsTheInstall()
        {
            var forge = Forge();
            // No game jar is served for version 0.0.0, so the jar installer has nothing to fetch.
            forge.VersionInfo.ID = "0.0.0";
            await Assert.ThrowsAsync<InstallException>(() => new InstallMCJar(forge, location).Run(false, null, CancellationToken.None));
            // Nothing is served under this name on the fixture's server, so the mod install fails
            // as well.
            var mod = new ModData() { Filename = "missing.jar", Min_version = "4.0.0", DownloadURL = "http://127.0.0.1:48123/velrora/sidemods/missing.jar" };
            await Assert.ThrowsAsync<InstallException>(() => mod.Install(null, new ProfileData() { Location = location }, CancellationToken.None));
        }
    }
}
