// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan): conversions between the models' entities and the data-service parts and characteristics.
using System;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan {
	public static class InspectionPlanEntityExtensions {
		public static bool IsPart(this IInspectionPlanEntity entity) => entity.Type == InspectionPlanEntity.Part;
		public static bool IsCharacteristic(this IInspectionPlanEntity entity) => entity.Type == InspectionPlanEntity.Characteristic;

		/// <summary>The value as text: catalog entries by their key, numbers and dates invariant.</summary>
		public static string GetString(this IInspectionPlanEntity entity, ushort key) {
			return ToText(entity[key]);
		}

		public static string GetString(this IInspectionPlanEntity entity, int key) => GetString(entity, (ushort)key);

		/// <summary>Builds the model entity of a part or characteristic; the attribute texts become typed values as the configuration defines them.</summary>
		public static SimpleInspectionPlanEntity ToSimpleInspectionPlanEntity(this InspectionPlanBase item, Api.DataService.Rest.Configuration configuration, CatalogCollection catalogs) {
			var entity = item.Path.Type == InspectionPlanEntity.Part ? Entity.Part : Entity.Characteristic;
			return new SimpleInspectionPlanEntity(item.Path, item.Uuid,
				item.Attributes.Select(a => new AttributeValue(a.Key, ToRaw(a.Key, a.RawValue, entity, configuration, catalogs))));
		}

		public static InspectionPlanBase ToInspectionPlanBase(this IInspectionPlanEntity entity) {
			InspectionPlanBase result = entity.Type == InspectionPlanEntity.Part ? new InspectionPlanPart() : (InspectionPlanBase)new InspectionPlanCharacteristic();
			result.Path = entity.Path;
			result.Uuid = entity.Uuid;
			result.Attributes = entity.GetAllAttributes().Where(a => a.Value != null).Select(a => ToAttribute(a.Key, a.Value)).ToArray();
			return result;
		}

		/// <summary>The attribute as the server stores it: catalog entries by their key.</summary>
		internal static Attribute ToAttribute(ushort key, object raw) {
			return new Attribute(key, raw is CatalogEntry entry ? (object)(int)entry.Key : raw);
		}

		internal static string ToText(object raw) {
			return raw is CatalogEntry entry ? entry.Key.ToString(CultureInfo.InvariantCulture) : Attribute.ToInvariantString(raw);
		}

		/// <summary>A value as the definition of its key types it; values of undefined keys stay as they are.</summary>
		internal static object ToRaw(ushort key, object value, Entity entity, Api.DataService.Rest.Configuration configuration, CatalogCollection catalogs) {
			if (value == null || value is CatalogEntry)
				return value;
			var attribute = new Attribute(key, value);
			switch (configuration?.GetDefinition(entity, key) ?? configuration?.GetDefinition(key)) {
				case CatalogAttributeDefinition catalogDefinition:
					return attribute.TryGetRawValue(out int entryKey) ? (object)catalogs?[catalogDefinition.Catalog]?[entryKey] ?? value : value;
				case AttributeDefinition definition:
					switch (definition.Type) {
						case AttributeType.Integer: return attribute.TryGetRawValue(out int i) ? i : value;
						case AttributeType.Float: return attribute.TryGetRawValue(out double d) ? d : value;
						case AttributeType.DateTime: return attribute.TryGetRawValue(out DateTime t) ? t : value;
						default: return attribute.Value;
					}
				default:
					return value;
			}
		}
	}
}
