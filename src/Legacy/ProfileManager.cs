/*
 * Legacy serializable profile records: a profile with its mods and its Forge and Velrora versions,
 * and a manager holding the profile list and the selected index.
 */
using System;
using System.Collections.ObjectModel;

namespace RenroLor.Legacy {
	[Serializable]
	public class Mod {
		public string Name { get; set; }
		public string Version { get; set; }
		public string Location { get; set; }
		public string URL { get; set; }
		public bool DoesFileExist {
			get {
				// Checked against the disk on every read, so the result can change while the
				// object stays the same.
				return System.IO.File.Exists(this.Location);
			}
		}
		public string Description {
			get {
				string t = this.Name;
				// Example: Name foo with Version 1.2 gives "foo 1.2", and a null Version gives
				// just "foo".
				if (this.Version != null) t += " " + this.Version;
				return t;
			}
		}

		public Mod(string location) {
			this.Location = location;
			// The name defaults to the file name without extension, so a location ending in
			// foo.jar gives foo.
			this.Name = System.IO.Path.GetFileNameWithoutExtension(Location);
		}
	}

	[Serializable]
	public class Profile {
		private string name;

		private string location;
		public string Name {
			get {
				return name;
			}

			set {
				name = value;
			}
		}

		public string Location {
			get {
				return location;
			}

			set {
				location = value;
			}
		}

		public string VelroraVersion { get; set; }
		public string Forge { get; set; }
		public ObservableCollection<Mod> Mods { get; set; }

		private bool installed;

		public bool Installed {
			get {
				return installed;
			}

			set {
				installed = value;
			}
		}

		public Profile() {
			this.Name = "New Profile";
			this.Mods = new ObservableCollection<Mod>();
		}
	}

	[Serializable]
	public class ProfileManager {
		private int selectedIndex;

		public int SelectedIndex {
			get {
				return selectedIndex;
			}

			set {
				selectedIndex = value;
			}
		}

		public ObservableCollection<Profile> Profiles = new ObservableCollection<Profile>();
	}
}
