/*
 * One Velrora release entry: version, title, changelog, file, Minecraft and Forge versions, size
 * and checksums.
 */
namespace RenroLor.Models.Velrora {
	public class VelroraVersion {
		public string Velrora { get; set; }

		public string Title { get; set; }

		public string Changelog { get; set; }

		public string Filename { get; set; }

		public string Minecraft { get; set; }

		public string Forge { get; set; }

		public string Size { get; set; }

		public string MD5 { get; set; }

		public string sha1 { get; set; }
	}
}
