/*
 * Holds a Forge configuration file as its raw lines plus categories of named, typed items. Each
 * item carries its values as strings and a flag for list values.
 */
using System.Collections.Generic;

namespace RenroLor.Models {
	public class ForgeConfig {
        public ForgeConfig() {
            // Only Categories is created here, so Lines stays null until it is assigned.
            Categories = new List<ForgeConfigCategory>();
        }

		public List<string> Lines { get; set; }

		public List<ForgeConfigCategory> Categories { get; set; }

		public string Version { get; set; }
	}

	public class ForgeConfigItem {
		public string Name { get; set; }

		public string Description { get; set; }

		public ForgeConfigItemType Type { get; set; }

		public List<string> ValueStrings { get; set; }

		public bool IsList { get; set; }
	}

	public class ForgeConfigCategory {
		public ForgeConfigCategory() {
			Items = new List<ForgeConfigItem>();
		}

		public string Name { get; set; }

		public List<ForgeConfigItem> Items { get; set; }
	}

	/// <summary>
	/// Forge's item types, written S, B, D and I before the item's name.
	/// </summary>
	public enum ForgeConfigItemType {
		String,
		Boolean,
		Double,
		Integer
	}
}
