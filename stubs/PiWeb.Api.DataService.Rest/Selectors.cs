// Stand-in for the maker's data-service API (Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest): request options and small value types.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest {
	using System.Linq;

	public enum AllAttributeSelection {
		False,
		True
	}

	/// <summary>Which attributes a read returns: all, or the listed keys.</summary>
	public class AttributeSelector {
		public AttributeSelector(AllAttributeSelection allAttributes) {
			AllAttributes = allAttributes;
		}

		public AllAttributeSelection AllAttributes { get; set; }
		public ushort[] Attributes { get; set; } = new ushort[0];

		public bool Selects(ushort key) => AllAttributes == AllAttributeSelection.True || Attributes.Contains(key);
	}

	/// <summary>Change comment written with a versioned change of the inspection plan.</summary>
	public class VersionInfo {
		public VersionInfo(string comment, string user = null) {
			Comment = comment;
			User = user;
		}

		public string Comment { get; }
		public string User { get; }
	}

	/// <summary>Layout of a characteristic drawn from two intersecting ones.</summary>
	public enum CharacteristicLayoutType {
		Default,
		LeftCharacteristicOfIntersected,
		RightCharacteristicOfIntersected
	}
}
