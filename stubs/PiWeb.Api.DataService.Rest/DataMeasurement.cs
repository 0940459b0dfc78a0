// Stand-in for the maker's data-service API (Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest): measurements and their values.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest {
	using System;

	/// <summary>A measurement of a part, with its attributes and the values of the measured characteristics.</summary>
	public class DataMeasurement : AttributeItem {
		public Guid Uuid { get; set; }
		public Guid PartUuid { get; set; }
		public DataCharacteristic[] Characteristics { get; set; } = new DataCharacteristic[0];
	}

	/// <summary>The value of one characteristic in a measurement.</summary>
	public class DataCharacteristic {
		public Guid Uuid { get; set; }
		public PathInformation Path { get; set; }
		public DataValue Value { get; set; }
	}

	/// <summary>Attributes of a measured value (K1 is the value itself).</summary>
	public class DataValue : AttributeItem {
	}
}
