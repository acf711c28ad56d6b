/*
 * Stores one profile: name, folder, Velrora and Forge versions, mods, install flags, window size
 * and extra arguments. A new profile is named New Profile and has an empty mod list.
 */
using System.Collections.Generic;

namespace RenroLor.Models.Profiles {
	public class ProfileData {
        public string Name { get; set; }
		public string Location { get; set; }
		public string VelroraVersion { get; set; }
		public string ForgeVersion { get; set; }
		public List<ModData> Mods { get; set; }
        public bool Installed { get; set; }
        public bool ForcedReinstall { get; set; }
        public bool KeepOutputDialog { get; set; }
        public bool IsCustomWindowSize { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string AdditionalArguments { get; set; }



        public ProfileData() {
			this.Name = "New Profile";
			this.Mods = new List<ModData>();
            this.ForcedReinstall = false;
		}
	}
}
