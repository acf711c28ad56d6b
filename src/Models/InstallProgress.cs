/*
 * Carries one install progress report: a message, a numeric value and whether the message is a
 * title.
 */
namespace RenroLor.Models {
	public class InstallProgress {
		public string Message { get; set; }

		public int Value { get; set; }

		public bool IsTitle { get; set; }

		public InstallProgress(string message, int value, bool isTitle = false) {
			this.Message = message;
			this.Value = value;
			this.IsTitle = isTitle;
		}
	}
}
