// Stand-in for the maker's data-service API (Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest): attribute access shared by all entities.
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest {
	using System;
	using System.Globalization;
	using System.Linq;
	using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;

	/// <summary>Well-known attribute keys of measurements and values.</summary>
	public static class AttributeIndex {
		/// <summary>K1, the measured value.</summary>
		public const ushort Value = 1;
		/// <summary>K4, the time of the measurement.</summary>
		public const ushort Date = 4;
	}

	/// <summary>An entity with an array of attributes, at most one per key.</summary>
	public abstract class AttributeItem : IAttributeItem {
		Attribute[] _Attributes = new Attribute[0];

		public Attribute[] Attributes {
			get => _Attributes;
			set => _Attributes = value ?? new Attribute[0];
		}

		public Attribute GetAttribute(ushort key) => _Attributes.FirstOrDefault(a => a.Key == key);

		/// <summary>The value as string, or null.</summary>
		public string GetAttributeValue(ushort key) => GetAttribute(key)?.Value;

		/// <summary>The typed value: the catalog entry for catalog attributes, else the value parsed by the definition's type.</summary>
		public object GetRawAttributeValue(ushort key, Configuration configuration, CatalogCollection catalogs) {
			var attribute = GetAttribute(key);
			if (attribute?.RawValue == null) return null;
			switch (configuration?.GetDefinition(key)) {
				case CatalogAttributeDefinition catalogDefinition:
					return attribute.TryGetRawValue(out int entryKey) ? catalogs?[catalogDefinition.Catalog]?[entryKey] : null;
				case AttributeDefinition definition:
					return ParseValue(attribute, definition.Type);
				default:
					return attribute.RawValue;
			}
		}

		static object ParseValue(Attribute attribute, AttributeType type) {
			switch (type) {
				case AttributeType.Integer: return attribute.TryGetRawValue(out int i) ? i : (object)null;
				case AttributeType.Float: return attribute.TryGetRawValue(out double d) ? d : (object)null;
				case AttributeType.DateTime: return attribute.TryGetRawValue(out DateTime t) ? t : (object)null;
				default: return attribute.Value;
			}
		}

		public void SetAttribute(Attribute attribute) {
			_Attributes = _Attributes.Where(a => a.Key != attribute.Key).Concat(new[] { attribute }).ToArray();
		}

		public void SetAttribute(ushort key, string value) => SetAttribute(new Attribute(key, value));

		public void RemoveAttribute(ushort key) {
			_Attributes = _Attributes.Where(a => a.Key != key).ToArray();
		}
	}
}
