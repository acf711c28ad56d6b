/*
 * Holds the list of profiles and the index of the selected one.
 */
using System.Collections.Generic;

namespace RenroLor.Models.Profiles {
	public class ProfilesData {
		public int SelectedIndex { get; set; }

		public List<ProfileData> Profiles { get; set; }

		public ProfilesData() {
			this.Profiles = new List<ProfileData>();
		}
	}
}
