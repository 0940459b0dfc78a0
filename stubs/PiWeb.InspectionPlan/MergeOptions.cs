// Stand-in for the maker's inspection-plan library (Zenlelio.WELVIREL.PiWeb.InspectionPlan): the merge settings stored in the import options JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json.Linq;

namespace Zenlelio.WELVIREL.PiWeb.InspectionPlan {
	/// <summary>
	/// Holds the import merge settings. MergeOptions is the full set, read through
	/// IReadOnlyMergeOptions, and Newtonsoft writes its public properties to JSON and reads them
	/// back, so Deserialize fills only the properties present in a JSON object and ignores any
	/// other token. The Get methods return empty collections where the stored ones are null, and
	/// GetOverwriteExistingValuesEnum parses the stored name, falling back to UpdateIfEmpty for
	/// null or text that doesn't parse. SetAttributeMergeBehavior sets the part pair of settings
	/// for parts and the characteristic pair for any other entity. AttributeFallbackValue and
	/// CatalogOptions are the list items, and MergingModelOptions repeats the merge flags without
	/// serialization, with null non-merge lists by default.
	/// </summary>
	public interface IReadOnlyMergeOptions {
		bool ParseMeasurements { get; }
		bool ParseRawData { get; }
		bool NewCatalogsAreExtendable { get; }
		bool PreventRootUpdates { get; }
		ReadOnlyList<AttributeFallbackValue> GetAttributeFallbackValues();
		ReadOnlyList<CatalogOptions> GetCatalogsOptions();
		IReadOnlyCollection<ushort> GetExtendExistingMeasurementsKeys();
		OverwriteExistingValues GetOverwriteExistingValuesEnum();
	}

	/// <summary>How the imported inspection plan and measurements are merged into the target. Written as a plain JSON object of its properties.</summary>
	public class MergeOptions : IReadOnlyMergeOptions, IJsonLinqSerializable {
		public bool ParseMeasurements { get; set; } = true;
		public bool ParseRawData { get; set; } = true;
		public bool PreventRootUpdates { get; set; }

		public bool CreateNewParts { get; set; } = true;
		public bool CreateNewCharacteristics { get; set; } = true;
		public bool UpdateExistingItems { get; set; } = true;
		public ItemsAction NewPartsAction { get; set; } = ItemsAction.None;
		public ItemsAction NewCharacteristicsAction { get; set; } = ItemsAction.None;
		public ItemsAction ExistingItemsAction { get; set; } = ItemsAction.None;
		public bool ImportLeftCharacteristics { get; set; } = true;
		public bool ImportRightCharacteristics { get; set; } = true;
		public bool RespectAttributeManualToleranceInput { get; set; }
		public bool IgnoreNonExistingAttributes { get; set; }
		public bool EnableRoundingForValueComparison { get; set; }
		public int DecimalPlacesForValueComparison { get; set; } = 3;

		public AttributeMergeBehavior PartAttributeMergeBehavior { get; set; } = AttributeMergeBehavior.Update;
		public AttributeMergeBehavior CharacteristicAttributeMergeBehavior { get; set; } = AttributeMergeBehavior.Update;
		public IReadOnlyCollection<ushort> CustomPartNonMergeAttributes { get; set; } = new List<ushort>();
		public IReadOnlyCollection<ushort> CustomCharacteristicNonMergeAttributes { get; set; } = new List<ushort>();
		public bool UseAttributeFilterForNewEntries { get; set; } = true;

		public List<AttributeFallbackValue> AttributeFallbackValues { get; set; } = new List<AttributeFallbackValue>();
		public List<CatalogOptions> CatalogsOptions { get; set; } = new List<CatalogOptions>();
		public bool NewCatalogsAreExtendable { get; set; } = true;

		/// <summary>Name of an <see cref="InspectionPlan.OverwriteExistingValues"/> value.</summary>
		public string OverwriteExistingValues { get; set; } = InspectionPlan.OverwriteExistingValues.UpdateIfEmpty.ToString();
		/// <summary>Measurement attributes by which an imported measurement finds the existing one it extends.</summary>
		public HashSet<ushort> ExtendExistingMeasurementsKeys { get; set; } = new HashSet<ushort>();

		public void SetAttributeMergeBehavior(InspectionPlanEntity entity, AttributeMergeBehavior behavior, HashSet<ushort> customNonMergeAttributes) {
			var keys = (IReadOnlyCollection<ushort>)customNonMergeAttributes?.ToList() ?? new List<ushort>();
			if (entity == InspectionPlanEntity.Part) {
				PartAttributeMergeBehavior = behavior;
				CustomPartNonMergeAttributes = keys;
			} else {
				CharacteristicAttributeMergeBehavior = behavior;
				CustomCharacteristicNonMergeAttributes = keys;
			}
		}

		public IReadOnlyCollection<ushort> GetCustomPartNonMergeAttributes() => CustomPartNonMergeAttributes ?? new List<ushort>();
		public IReadOnlyCollection<ushort> GetCustomCharacteristicNonMergeAttributes() => CustomCharacteristicNonMergeAttributes ?? new List<ushort>();
		public ReadOnlyList<AttributeFallbackValue> GetAttributeFallbackValues() => new ReadOnlyList<AttributeFallbackValue>(AttributeFallbackValues ?? new List<AttributeFallbackValue>());
		public ReadOnlyList<CatalogOptions> GetCatalogsOptions() => new ReadOnlyList<CatalogOptions>(CatalogsOptions ?? new List<CatalogOptions>());
		public IReadOnlyCollection<ushort> GetExtendExistingMeasurementsKeys() => (ExtendExistingMeasurementsKeys ?? new HashSet<ushort>()).ToList();

		public OverwriteExistingValues GetOverwriteExistingValuesEnum() {
			return Enum.TryParse(OverwriteExistingValues, out OverwriteExistingValues result) ? result : InspectionPlan.OverwriteExistingValues.UpdateIfEmpty;
		}

		public JToken Serialize(JsonSerializer serializer) {
			return JObject.FromObject(this, serializer);
		}

		public void Deserialize(JToken jToken, JsonSerializer serializer) {
			if (jToken is JObject)
				using (var reader = jToken.CreateReader())
					serializer.Populate(reader, this);
		}
	}

	/// <summary>A value given to an attribute the import leaves empty.</summary>
	public class AttributeFallbackValue {
		public AttributeFallbackValue() { }

		public AttributeFallbackValue(int key, string value) {
			Key = (ushort)key;
			Value = value;
		}

		public ushort Key { get; set; }
		public string Value { get; set; }
		public bool IsActive { get; set; } = true;
		/// <summary>The value is the number of a catalog entry.</summary>
		public bool IsCatalogEntryNumber { get; set; }
	}

	/// <summary>Import settings of one catalog.</summary>
	public class CatalogOptions {
		[JsonConstructor]
		public CatalogOptions(Guid catalogGuid, bool isExtendable, ItemsAction importMessageType) {
			CatalogGuid = catalogGuid;
			IsExtendable = isExtendable;
			ImportMessageType = importMessageType;
		}

		public Guid CatalogGuid { get; set; }
		public bool IsExtendable { get; set; }
		public ItemsAction ImportMessageType { get; set; }
	}

	/// <summary>The merge settings a MergingInspectionPlanModel works with.</summary>
	public class MergingModelOptions {
		public bool CreateNewParts { get; set; } = true;
		public bool CreateNewCharacteristics { get; set; } = true;
		public bool UpdateExistingItems { get; set; } = true;
		public ItemsAction NewPartsAction { get; set; }
		public ItemsAction NewCharacteristicsAction { get; set; }
		public ItemsAction ExistingItemsAction { get; set; }
		public bool ImportLeftCharacteristics { get; set; } = true;
		public bool ImportRightCharacteristics { get; set; } = true;
		public bool RespectAttributeManualToleranceInput { get; set; }
		public bool IgnoreNonExistingAttributes { get; set; }
		public bool EnableRoundingForValueComparison { get; set; }
		public int DecimalPlacesForValueComparison { get; set; } = 3;
		public AttributeMergeBehavior PartAttributeMergeBehavior { get; set; } = AttributeMergeBehavior.Update;
		public AttributeMergeBehavior CharacteristicAttributeMergeBehavior { get; set; } = AttributeMergeBehavior.Update;
		public IReadOnlyCollection<ushort> CustomPartNonMergeAttributes { get; set; }
		public IReadOnlyCollection<ushort> CustomCharacteristicNonMergeAttributes { get; set; }
		public bool UseAttributeFilterForNewEntries { get; set; } = true;
	}
}
