// Stand-in for the maker's data-service API (Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest): the database configuration (attribute definitions).
namespace Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>Owner of an attribute definition.</summary>
	public enum Entity {
		Part,
		Characteristic,
		Measurement,
		Value,
		Catalog,
		InspectionPlanPart = Part,
		InspectionPlanFeature = Characteristic,
		MeasurementValue = Value
	}

	public enum AttributeType {
		AlphaNumeric,
		Integer,
		Float,
		DateTime,
		String = AlphaNumeric,
		Int32 = Integer,
		Long = Integer,
		Double = Float,
		Time = DateTime
	}

	public enum VersioningType {
		Off,
		Client,
		Full
	}

	/// <summary>Definition of an attribute key: its description.</summary>
	public abstract class AbstractAttributeDefinition {
		protected AbstractAttributeDefinition() { }

		protected AbstractAttributeDefinition(ushort key, string description) {
			Key = key;
			Description = description;
		}

		public ushort Key { get; set; }
		public string Description { get; set; }

		public override string ToString() => $"K{Key} {Description}";
	}

	/// <summary>An attribute with a value of a basic type.</summary>
	public class AttributeDefinition : AbstractAttributeDefinition {
		public AttributeDefinition() { }

		public AttributeDefinition(ushort key, string description, AttributeType type, int length) : base(key, description) {
			Type = type;
			Length = length;
		}

		public AttributeType Type { get; set; }
		public int Length { get; set; }
		public bool LengthSpecified => Length > 0;
	}

	/// <summary>An attribute whose value is the key of an entry of a catalog.</summary>
	public class CatalogAttributeDefinition : AbstractAttributeDefinition {
		public CatalogAttributeDefinition() { }

		public CatalogAttributeDefinition(ushort key, string description, Guid catalog) : base(key, description) {
			Catalog = catalog;
		}

		public Guid Catalog { get; set; }
	}

	/// <summary>The attribute definitions of a database, per entity.</summary>
	public class Configuration {
		public AbstractAttributeDefinition[] PartAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public AbstractAttributeDefinition[] CharacteristicAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public AbstractAttributeDefinition[] MeasurementAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public AbstractAttributeDefinition[] ValueAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public AbstractAttributeDefinition[] CatalogAttributes { get; set; } = new AbstractAttributeDefinition[0];
		public VersioningType VersioningType { get; set; }

		public IEnumerable<AbstractAttributeDefinition> AllAttributes =>
			PartAttributes.Concat(CharacteristicAttributes).Concat(MeasurementAttributes).Concat(ValueAttributes).Concat(CatalogAttributes);

		public AbstractAttributeDefinition[] GetDefinitions(Entity entity) {
			switch (entity) {
				case Entity.Part: return PartAttributes;
				case Entity.Characteristic: return CharacteristicAttributes;
				case Entity.Measurement: return MeasurementAttributes;
				case Entity.Value: return ValueAttributes;
				default: return CatalogAttributes;
			}
		}

		public void SetDefinitions(Entity entity, AbstractAttributeDefinition[] definitions) {
			switch (entity) {
				case Entity.Part: PartAttributes = definitions; break;
				case Entity.Characteristic: CharacteristicAttributes = definitions; break;
				case Entity.Measurement: MeasurementAttributes = definitions; break;
				case Entity.Value: ValueAttributes = definitions; break;
				default: CatalogAttributes = definitions; break;
			}
		}

		/// <summary>The definition of a key, whatever entity it belongs to, or null.</summary>
		public AbstractAttributeDefinition GetDefinition(ushort key) => AllAttributes.FirstOrDefault(d => d.Key == key);

		public AbstractAttributeDefinition GetDefinition(Entity entity, ushort key) => GetDefinitions(entity).FirstOrDefault(d => d.Key == key);

		public bool IsKeyOfType(Entity entity, ushort key) => GetDefinition(entity, key) != null;
		public bool IsPartKey(ushort key) => IsKeyOfType(Entity.Part, key);
		public bool IsCharacteristicKey(ushort key) => IsKeyOfType(Entity.Characteristic, key);
		public bool IsMeasurementKey(ushort key) => IsKeyOfType(Entity.Measurement, key);
		public bool IsValueKey(ushort key) => IsKeyOfType(Entity.Value, key);
	}
}
