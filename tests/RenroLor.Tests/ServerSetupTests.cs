/*
 * Checks how the server setup view model writes a pack's servers and resource packs into a profile
 * folder. One test builds servers.dat with fNbt types, installs the pack's servers and reads the
 * file back: old entries that match by name or by address are updated in place and keep their
 * other tags, unmatched old entries stay, and new ones are appended. The other test checks that
 * only resource packs present in the resourcepacks folder are written into options.txt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using fNbt;
using RenroLor.Models.Profiles;
using RenroLor.Models.ServerSetup;
using RenroLor.ViewModels;
using Xunit;

namespace RenroLor.Tests
{
    public class ServerSetupTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own profile folder.
        /// </summary>
        private readonly ProfileData profile = new ProfileData() { Location = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid()) };

        /// <summary>
        /// Wraps the lists in a view model with empty requirements; a test passes null for the list
        /// it does not install.
        /// </summary>
        private ServerSetupViewModel Pack(List<ServerInfoData> servers, List<ResourcePackData> resourcePacks)
        {
            return new ServerSetupViewModel()
            {
                Data = new ServerSetupData() { Requirements = new RequirementsData(), Servers = servers, ResourcePacks = resourcePacks }
            };
        }

        private static NbtCompound Server(string name, string ip)
        {
            // Items of an NBT list are unnamed, so the compound is built without a name.
            var server = new NbtCompound();
            server.Add(new NbtString("name", name));
            server.Add(new NbtString("ip", ip));
            return server;
        }

        [Fact]
        public void PackServersAreMergedIntoServersDat()
        {
            Directory.CreateDirectory(profile.Location);
            var file = new NbtFile();
            var servers = new NbtList("servers");
            var alpha = Server("Alpha", "old.example");
            alpha.Add(new NbtString("icon", "png"));
            servers.Add(alpha);
            servers.Add(Server("Old name", "beta.example"));
            servers.Add(Server("Gamma", "gamma.example"));
            file.RootTag.Add(servers);
            file.RootTag.Add(new NbtString("kept", "yes"));
            file.SaveToFile(profile.Location + "/servers.dat", NbtCompression.None);

            // Alpha matches by name and gets the new address, Beta matches the old entry by the
            // address beta.example and renames it, Gamma has no match and stays, and Delta is new
            // and goes last.
            Pack(new List<ServerInfoData>()
            {
                new ServerInfoData() { Name = "Alpha", IP = "alpha.example" },
                new ServerInfoData() { Name = "Beta", IP = "beta.example" },
                new ServerInfoData() { Name = "Delta", IP = "delta.example" }
            }, null).InstallServers(profile);

            var saved = new NbtFile();
            saved.LoadFromFile(profile.Location + "/servers.dat");
            var result = ((NbtList)saved.RootTag["servers"]).Cast<NbtCompound>()
                .Select(s => s["name"].StringValue + "@" + s["ip"].StringValue).ToList();
            Assert.Equal(new[] { "Alpha@alpha.example", "Beta@beta.example", "Gamma@gamma.example", "Delta@delta.example" }, result);
            // Alpha keeps its icon tag, so a matched entry is edited rather than replaced.
            Assert.Equal("png", ((NbtCompound)((NbtList)saved.RootTag["servers"]).First())["icon"].StringValue);
            Assert.Equal("yes", saved.RootTag["kept"].StringValue);
        }

        [Fact]
        public void OnlyPresentResourcePacksAreListedInOptions()
        {
            Directory.CreateDirectory(profile.Location + "/resourcepacks");
            File.WriteAllText(profile.Location + "/resourcepacks/A.zip", "");
            File.WriteAllLines(profile.Location + "/options.txt", new[] { "lang:en_US", "resourcePacks:[]", "fov:0.0" });

            // B.zip is in the pack but not on disk, so it is left out of resourcePacks, and the
            // other lines keep their order.
            Pack(null, new List<ResourcePackData>() { new ResourcePackData() { Name = "A.zip" }, new ResourcePackData() { Name = "B.zip" } })
                .InstallResourcePacks(profile);

            Assert.Equal(new[] { "lang:en_US", "resourcePacks:[\"A.zip\"]", "fov:0.0" }, File.ReadAllLines(profile.Location + "/options.txt"));
        }
    }
}
