/*
 * One master index entry: a type, a URL and an update stamp as text.
 */
namespace RenroLor.Models.Velrora {
	public class MasterIndexEntry {
		public string Type { get; set; }

		public string URL { get; set; }

		public string Updated { get; set; }
	}
}
