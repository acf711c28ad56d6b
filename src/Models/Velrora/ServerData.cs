/*
 * A server listing with name, IP address, banner and description.
 */
namespace RenroLor.Models.Velrora {
	public class ServerData {
		public string Name { get; set; }

		public string Ip { get; set; }

		public string Banner { get; set; }

		public string Description { get; set; }
	}
}
