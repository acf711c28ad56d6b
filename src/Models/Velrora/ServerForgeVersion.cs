/*
 * A Forge version offered by the server; ForgeOnlineVersionData prefixes its Forge value with
 * "Forge ".
 */
namespace RenroLor.Models.Velrora {
	public class ServerForgeVersion {
		public string Filename { get; set; }

		public string Minecraft { get; set; }

		public string Forge { get; set; }

		public string Date { get; set; }

    }
}
