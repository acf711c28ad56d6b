/*
 * Serializable legacy shapes for Forge install records and their collection, which
 * BinaryFormatterTypeConverter maps stored type names onto when old binary data is read.
 */
using System;
using System.Collections.ObjectModel;

namespace RenroLor.Legacy {
	[Serializable]
	public class ForgeInstall {
		public string Version { get; set; }
		public string JsonLocation { get; set; }
		public bool Installed { get; set; }
        public string InstallerLocation { get; set; }

		public ForgeInstall(string installerLocation) {
            this.InstallerLocation = installerLocation;
        }
	}

	[Serializable]
	public class ForgeInstallManager {
		public ObservableCollection<ForgeInstall> ForgeInstalls = new ObservableCollection<ForgeInstall>();
	}
}
