/*
 * Serializable legacy shapes for a Velrora install and the collection holding them. Each install
 * carries its Minecraft version, its base Forge version and a list of possible Forge versions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
namespace RenroLor.Legacy {
	[Serializable]
	public class VelroraInstall {
		public string Version { get; set; }
		public string Location { get; set; }
        public List<string> PossibleForgeVersions { get; set; }
        public string BaseForgeVersion { get; set; }
        public string MinecraftVersion { get; set; }
	}

	[Serializable]
	public class VelroraInstallManager {
		public ObservableCollection<VelroraInstall> Installs = new ObservableCollection<VelroraInstall>();
	}
}
