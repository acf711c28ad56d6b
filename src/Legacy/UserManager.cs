/*
 * Legacy serializable user records: a manager with a client token, saved users and a current user,
 * each user holding tokens and an optional game profile.
 */
using RenroLor.Legacy;
using System;
using System.Collections.ObjectModel;

namespace RenroLor.Legacy {
	[Serializable]
	public class UserManager {
		public Guid ClientToken { get; set; }

		public ObservableCollection<User> SavedUsers { get; set; }

		public User CurrentUser { get; set; }
	}

	[Serializable]
	public class User {
		public string Username { get; set; }

		public string AccessToken { get; set; }

		public string ClientToken { get; set; }

		public string DisplayName { get; set; }

		public UserProfile Profile { get; set; }

		/// <summary>
		/// NonSerialized, so the flag is not stored and reads back as false after deserialization,
		/// even for a user built as offline.
		/// </summary>
		[NonSerialized]
		public bool isOffline = false;

		public bool SoundOn { get; set; }

		public User() {

		}

		//Offline profile constructor
		public User(string username) {
			this.Username = username;
			this.DisplayName = username;
			// Both tokens get the fixed string "0", and the display name is copied from the
			// username.
			this.AccessToken = "0";
			this.ClientToken = "0";
			this.isOffline = true;
		}

		public void rotateAccessToken(string newToken) {
			this.AccessToken = newToken;
		}
	}

	/// <summary>
	/// The game profile saved with a user in the old binary file.
	/// </summary>
	[Serializable]
	public class UserProfile {
		public string Id { get; set; }

		public string Name { get; set; }
	}
}
