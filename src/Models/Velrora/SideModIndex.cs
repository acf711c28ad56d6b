/*
 * Points to a side-mod index by URL, with its update stamp.
 */
namespace RenroLor.Models.Velrora {
	public class SideModIndex {
		public string Url { get; set; }

		public string Updated { get; set; }
    }
}
