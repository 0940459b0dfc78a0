// Stand-in for the maker's data-service API (Zenlelio.WELVIREL.PiWeb.Api.Common.Data): the common contract of attribute-carrying entities.
namespace Zenlelio.WELVIREL.PiWeb.Api.Common.Data {
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	/// <summary>An entity with attributes (parts, characteristics, measurements, values).</summary>
	public interface IAttributeItem {
		Attribute[] Attributes { get; set; }
		void SetAttribute(Attribute attribute);
		void SetAttribute(ushort key, string value);
	}

	/// <summary>Key and value of an attribute, used to compare values with entities.</summary>
	public class AttributeValue {
		public AttributeValue(ushort key, object value) {
			Key = key;
			Value = value;
		}

		public ushort Key { get; }
		public object Value { get; }
	}
}
