// Stand-in for the maker's data-service converters (top-level namespace DataService.Converters): the REST data model to and from its
// XML-serializable (SOAP) form; callers use ToSoap().XmlClone().ToRest() as a deep copy.
namespace DataService.Converters {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Xml.Serialization;
	using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

	public class SoapAttribute {
		public ushort Key { get; set; }
		/// <summary>Type of the raw value (a <see cref="TypeCode"/>), Empty for null.</summary>
		public TypeCode Type { get; set; }
		public string Value { get; set; }
	}

	public class SoapAttributeDefinition {
		public ushort Key { get; set; }
		public string Description { get; set; }
		public bool IsCatalogAttribute { get; set; }
		public AttributeType Type { get; set; }
		public int Length { get; set; }
		public Guid Catalog { get; set; }
	}

	public class SoapConfiguration {
		public SoapAttributeDefinition[] PartAttributes { get; set; }
		public SoapAttributeDefinition[] CharacteristicAttributes { get; set; }
		public SoapAttributeDefinition[] MeasurementAttributes { get; set; }
		public SoapAttributeDefinition[] ValueAttributes { get; set; }
		public SoapAttributeDefinition[] CatalogAttributes { get; set; }
		public VersioningType VersioningType { get; set; }
	}

	public class SoapCatalogEntry {
		public short Key { get; set; }
		public SoapAttribute[] Attributes { get; set; }
	}

	public class SoapCatalog {
		public Guid Uuid { get; set; }
		public string Name { get; set; }
		public ushort[] ValidAttributes { get; set; }
		public SoapCatalogEntry[] CatalogEntries { get; set; }
	}

	public class SoapPathElement {
		public InspectionPlanEntity Type { get; set; }
		public string Value { get; set; }
	}

	public class SoapInspectionPlanCharacteristic {
		public Guid Uuid { get; set; }
		public SoapPathElement[] Path { get; set; }
		public SoapAttribute[] Attributes { get; set; }
	}

	public static class SoapConverters {
		/// <summary>A copy of the object made by serializing it to XML and reading it back.</summary>
		public static T XmlClone<T>(this T value) {
			if (value == null) return value;
			var serializer = new XmlSerializer(typeof(T));
			using (var stream = new MemoryStream()) {
				serializer.Serialize(stream, value);
				stream.Position = 0;
				return (T)serializer.Deserialize(stream);
			}
		}

		public static SoapConfiguration ToSoap(this Configuration configuration) => new SoapConfiguration {
			PartAttributes = configuration.PartAttributes.Select(ToSoap).ToArray(),
			CharacteristicAttributes = configuration.CharacteristicAttributes.Select(ToSoap).ToArray(),
			MeasurementAttributes = configuration.MeasurementAttributes.Select(ToSoap).ToArray(),
			ValueAttributes = configuration.ValueAttributes.Select(ToSoap).ToArray(),
			CatalogAttributes = configuration.CatalogAttributes.Select(ToSoap).ToArray(),
			VersioningType = configuration.VersioningType
		};

		public static Configuration ToRest(this SoapConfiguration configuration) => new Configuration {
			PartAttributes = ToRest(configuration.PartAttributes),
			CharacteristicAttributes = ToRest(configuration.CharacteristicAttributes),
			MeasurementAttributes = ToRest(configuration.MeasurementAttributes),
			ValueAttributes = ToRest(configuration.ValueAttributes),
			CatalogAttributes = ToRest(configuration.CatalogAttributes),
			VersioningType = configuration.VersioningType
		};

		public static IEnumerable<SoapCatalog> ToSoap(this IEnumerable<Catalog> catalogs) => catalogs.Select(ToSoap);

		public static IEnumerable<Catalog> ToRest(this IEnumerable<SoapCatalog> catalogs) => catalogs.Select(ToRest).ToArray();

		public static SoapCatalog ToSoap(this Catalog catalog) => new SoapCatalog {
			Uuid = catalog.Uuid,
			Name = catalog.Name,
			ValidAttributes = catalog.ValidAttributes?.ToArray(),
			CatalogEntries = catalog.CatalogEntries?.Select(e => new SoapCatalogEntry { Key = e.Key, Attributes = ToSoap(e.Attributes) }).ToArray()
		};

		public static Catalog ToRest(this SoapCatalog catalog) => new Catalog {
			Uuid = catalog.Uuid,
			Name = catalog.Name,
			ValidAttributes = catalog.ValidAttributes ?? new ushort[0],
			CatalogEntries = (catalog.CatalogEntries ?? new SoapCatalogEntry[0]).Select(e => new CatalogEntry { Key = e.Key, Attributes = ToRest(e.Attributes) }).ToArray()
		};

		public static SoapInspectionPlanCharacteristic[] ToSoap(this IEnumerable<InspectionPlanCharacteristic> characteristics) =>
			characteristics.Select(c => new SoapInspectionPlanCharacteristic {
				Uuid = c.Uuid,
				Path = c.Path?.Select(e => new SoapPathElement { Type = e.Type, Value = e.Value }).ToArray(),
				Attributes = ToSoap(c.Attributes)
			}).ToArray();

		public static InspectionPlanCharacteristic[] ToRest(this SoapInspectionPlanCharacteristic[] characteristics) =>
			characteristics.Select(c => new InspectionPlanCharacteristic {
				Uuid = c.Uuid,
				Path = c.Path == null ? null : new PathInformation(c.Path.Select(e => new PathElement(e.Type, e.Value))),
				Attributes = ToRest(c.Attributes)
			}).ToArray();

		static SoapAttributeDefinition ToSoap(AbstractAttributeDefinition definition) {
			var result = new SoapAttributeDefinition { Key = definition.Key, Description = definition.Description };
			if (definition is CatalogAttributeDefinition catalogDefinition) {
				result.IsCatalogAttribute = true;
				result.Catalog = catalogDefinition.Catalog;
			}
			else if (definition is AttributeDefinition attributeDefinition) {
				result.Type = attributeDefinition.Type;
				result.Length = attributeDefinition.Length;
			}
			return result;
		}

		static AbstractAttributeDefinition[] ToRest(SoapAttributeDefinition[] definitions) =>
			(definitions ?? new SoapAttributeDefinition[0]).Select(d => d.IsCatalogAttribute
				? (AbstractAttributeDefinition)new CatalogAttributeDefinition(d.Key, d.Description, d.Catalog)
				: new AttributeDefinition(d.Key, d.Description, d.Type, d.Length)).ToArray();

		static SoapAttribute[] ToSoap(Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute[] attributes) =>
			attributes?.Select(a => new SoapAttribute { Key = a.Key, Type = Convert.GetTypeCode(a.RawValue), Value = a.Value }).ToArray();

		static Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute[] ToRest(SoapAttribute[] attributes) =>
			(attributes ?? new SoapAttribute[0]).Select(a => new Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute(a.Key, ToRawValue(a))).ToArray();

		static object ToRawValue(SoapAttribute attribute) {
			switch (attribute.Type) {
				case TypeCode.Empty: return null;
				case TypeCode.String: return attribute.Value;
				case TypeCode.DateTime: return DateTime.Parse(attribute.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				default: return Convert.ChangeType(attribute.Value, attribute.Type, CultureInfo.InvariantCulture);
			}
		}
	}
}
