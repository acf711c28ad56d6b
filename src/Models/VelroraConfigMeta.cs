/*
 * Metadata for Velrora config items: a Velrora version range as Min and Max strings, and for each
 * item its category, Forge name, optional numeric bounds and allowed value-text pairs.
 */
using System.Collections.Generic;

namespace RenroLor.Models {
	public class VelroraConfigMeta {
		public VelroraConfigMetaVersion Velrora { get; set; }
		public List<VelroraConfigItemInfo> Configs { get; set; }
	}

	public class VelroraConfigMetaVersion {
		public string Min { get; set; }
		public string Max { get; set; }
	}

	public class VelroraConfigItemInfo {
		public string Id { get; set; }
		public string Category { get; set; }
		public string ForgeName { get; set; }
		public int? MinValue { get; set; }
		public int? MaxValue { get; set; }
		public bool Distinct { get; set; }
		public List<VelroraConfigValue> AllowedValues { get; set; }
	}

	public class VelroraConfigValue {
		public int Value { get; set; }
		public string Text { get; set; }
	}
}
