/*
 * Checks what VelroraServer and the install managers return for the lists the StandIn fixture
 * serves: the single version and Forge entries, a Velrora install that is online until its jar is
 * added and then local, and side mods picked by their version ranges.
 */
using System.IO;
using System.Linq;
using RenroLor.Logics.Managers;
using Xunit;

namespace RenroLor.Tests
{
    [Collection("StandIn")]
    public class VelroraServerTests
    {
        [Fact]
        public void ServerListsAndInstallsAreFound()
        {
            Assert.True(VelroraServer.IsOnline);
            Assert.Equal("5.0.0", VelroraServer.VersionList.Single().Velrora);
            Assert.Equal("10.13.4.1558-1.7.10", VelroraServer.ForgeList.Single().Forge);

            var online = VelroraInstallManager.Current.GetWithServer("5.0.0");
            Assert.True(online.IsOnline);
            Assert.Equal("Forge 10.13.4.1614", online.BaseForgeVersion);
            // 4.0.0 is not in the version list, so no install is found.
            Assert.Null(VelroraInstallManager.Current.GetWithServer("4.0.0"));

            string jar = StandIn.Put("velrora/core/Velrora-5.0.0.jar", "jar");
            // Once the jar is added, the same version resolves to the local file instead of the
            // server entry.
            VelroraInstallManager.Current.Add(jar, false);
            var local = VelroraInstallManager.Current.GetWithServer("5.0.0");
            Assert.False(local.IsOnline);
            Assert.Equal(jar, local.Location);
            Assert.Equal("1.7.10", local.MinecraftVersion);

            Assert.True(ForgeInstallManager.Current.GetWithServer("Forge 10.13.4.1558-1.7.10").IsOnline);
            // This Forge build exists only on the server, so GetWithServer finds it online while
            // Get returns null.
            Assert.Null(ForgeInstallManager.Current.Get("10.13.4.1558-1.7.10"));
        }

        [Fact]
        public void SideModsAreChosenByVersionRange()
        {
            Assert.Equal(new[] { "Map" }, VelroraServer.GetSideModsForVersion("5.0.0").Select(m => m.Name));
            Assert.Equal(new[] { "Old" }, VelroraServer.GetSideModsForVersion("3.0.0").Select(m => m.Name));
            Assert.Empty(VelroraServer.GetSideModsForVersion("3.5.0"));
        }
    }
}
