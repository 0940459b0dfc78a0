// Stand-in for the maker's data-service API (Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest): parts and characteristics of the inspection plan.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest {
	using System;

	/// <summary>Base of parts and characteristics: path and Uuid; attributes from <see cref="AttributeItem"/>.</summary>
	public abstract class InspectionPlanBase : AttributeItem {
		public PathInformation Path { get; set; } = PathInformation.Root;
		public Guid Uuid { get; set; }

		/// <summary>Value of an attribute as string (null if missing); setting null removes it.</summary>
		public string this[uint key] {
			get => GetAttribute((ushort)key)?.Value;
			set {
				if (value == null) RemoveAttribute((ushort)key);
				else SetAttribute((ushort)key, value);
			}
		}

		/// <summary>Adds an attribute with an empty value unless one is already present.</summary>
		public void InsertNullAttribute(ushort key) {
			if (GetAttribute(key) == null) SetAttribute(new Attribute(key, null));
		}

		public override string ToString() => Path?.ToString() ?? "";
	}

	/// <summary>Base of the part types; entities of this kind are placed as part path elements.</summary>
	public class SimplePart : InspectionPlanBase {
	}

	public class InspectionPlanPart : SimplePart {
	}

	public class InspectionPlanCharacteristic : InspectionPlanBase {
	}
}
