/*
 * Describes a server setup: its name and URL, required Velrora and Forge versions, and mod
 * requirements each marked as bundled or not, plus server addresses and resource packs. Every
 * constructor is empty, so each list stays null until it is assigned.
 */
using System.Collections.Generic;

namespace RenroLor.Models.ServerSetup
{
    public class ModRequirementData
    {
        public string FileName { get; set; }
        public string DownloadURL { get; set; }
        public bool Bundled { get; set; }
        public ModRequirementData() { }
    }

    public class RequirementsData
    {
        public string Velrora { get; set; }
        public string Forge { get; set; }
        public bool ForgeBundled { get; set; }
        public string ForgeFile { get; set; }
        public List<ModRequirementData> Mods { get; set; }
        public RequirementsData() { }
    }

    public class ResourcePackData
    {
        public string Name { get; set; }
        public ResourcePackData() { }
    }
    public class ServerInfoData
    {
        public string Name { get; set; }
        public string IP { get; set; }
        public ServerInfoData() { }
    }

    public class ServerSetupData
    {
        public string Name { get; set; }
        public string URL { get; set; }
        public RequirementsData Requirements { get; set; }
        public List<ServerInfoData> Servers { get; set; }
        public List<ResourcePackData> ResourcePacks { get; set; }
        public ServerSetupData() { }
    }
}
