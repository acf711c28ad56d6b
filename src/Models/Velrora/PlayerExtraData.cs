/*
 * Flags for a player's roles and cosmetics, with sash colours stored as integers.
 */
namespace RenroLor.Models.Velrora
{
	public class PlayerExtraData {
		public bool IsAdmin { get; set; }
		public bool IsModeller { get; set; }
        public bool IsDeveloper { get; set; }
        public bool IsSupport { get; set; }
        public bool IsJAdmin { get; set; }
        public bool IsCompWinner { get; set; }
        public bool HasDonated { get; set; }
        public bool HasSash { get; set; }
        public bool HasRainboxSash { get; set; }
        public bool HasHalloween { get; set; }
        public int[] SashColours { get; set; }

        /// <summary>
        /// Beta access needs any staff role, a donation or LauncherBypass; IsCompWinner and the
        /// cosmetic flags do not count.
        /// </summary>
        public bool CanAccessBeta { get { return (IsAdmin || IsModeller || IsDeveloper || IsSupport || IsJAdmin || HasDonated || LauncherBypass); } }
        public bool LauncherBypass { get; set; }
    }
}
