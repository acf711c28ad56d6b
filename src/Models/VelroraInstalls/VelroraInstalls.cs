/*
 * Describes Velrora installs, local or offered by the server, and the list that holds them; only
 * the online subclass reports IsOnline as true.
 */
using System.Collections.Generic;
using RenroLor.Models.Velrora;

namespace RenroLor.Models.VelroraInstalls
{
    public class VelroraInstallData
    {
        public string Version { get; set; }
        public string Location { get; set; }
        public string BaseForgeVersion { get; set; }
        public string MinecraftVersion { get; set; }
        public virtual bool IsOnline { get { return false; } }
    }

    public class VelroraInstallsData
    {
        public List<VelroraInstallData> VelroraInstalls { get; set; }

        public VelroraInstallsData()
        {
            VelroraInstalls = new List<VelroraInstallData>();
        }
    }

    public class VelroraOnlineVersionData : VelroraInstallData
    {
        public VelroraVersion version;

        public VelroraOnlineVersionData(VelroraVersion version)
        {
            this.version = version;
            // Location holds the server's file name rather than a local path. BaseForgeVersion
            // gets the "Forge " prefix that ForgeInstallData.IsCompatibleWith strips before
            // comparing.
            Location = version.Filename;
            Version = version.Velrora;
            BaseForgeVersion = "Forge " + version.Forge;
            MinecraftVersion = version.Minecraft;
        }
        public override bool IsOnline { get { return true; } }
    }
}
