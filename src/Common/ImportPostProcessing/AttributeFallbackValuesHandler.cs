/*
 * Fills in missing attribute values on the parts, characteristics and measurements of an imported
 * data image, from either a list of keyed fallback values from the import options or a
 * key-to-value map. Both public methods walk parts, then characteristics, then measurements. For
 * each item they keep only fallback values whose key is defined for that entity type in the target
 * configuration, drop those the item already holds, and write the rest. A catalog attribute whose
 * current value is "0" or "n.def." counts as unset, so its fallback still applies. Each write is
 * recorded in AppliedFallbackValueInformations.
 */
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using System.Collections.Generic;
using System.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing
{
	#region

	#endregion

	public class AttributeFallbackValuesHandler
	{
		#region Fields

		/// <summary>
		/// The image whose items receive the fallback attributes through SetAttribute.
		/// </summary>
		private readonly DataImage _Image;
		/// <summary>
		/// Supplies the attribute definitions per entity type, and through GetDefinition tells
		/// whether a key is a catalog attribute.
		/// </summary>
		private readonly Configuration _TargetConfiguration;
		/// <summary>
		/// Only needed to build attributes from the key-to-value map in SetNewAttributesFromPid.
		/// </summary>
		private readonly CatalogCollection _TargetCatalogs;

		#endregion

		#region Constructors

		public AttributeFallbackValuesHandler(DataImage image, Configuration targetConfiguration, CatalogCollection targetCatalogs)
		{
			_Image = image;
			_TargetConfiguration = targetConfiguration;
			_TargetCatalogs = targetCatalogs;
			AppliedFallbackValueInformations = new List<AttributeInformation>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Both apply methods append to this list and this class never clears it, so a second call
		/// adds to the entries of the first.
		/// </summary>
		public List<AttributeInformation> AppliedFallbackValueInformations { get; set; }

		#endregion

		#region Public Methods and Operators

		public void ApplyFallbackValuesFromImportOptions(ReadOnlyList<AttributeFallbackValue> fallbackValues)
		{
			// The loop order of parts, characteristics and measurements is also the order of the
			// records added to AppliedFallbackValueInformations.
			foreach (var part in _Image.InspectionPlan.Parts)
			{
				SetNewAttributes(part, GetEntityAttributeFallbackValues(_TargetConfiguration.PartAttributes, fallbackValues), Entity.Part);
			}

			foreach (var ch in _Image.InspectionPlan.Characteristics)
			{
				SetNewAttributes(ch, GetEntityAttributeFallbackValues(_TargetConfiguration.CharacteristicAttributes, fallbackValues), Entity.Characteristic);
			}

			foreach (var measurement in _Image.Measurements)
			{
				SetNewAttributes(measurement, GetEntityAttributeFallbackValues(_TargetConfiguration.MeasurementAttributes, fallbackValues), Entity.Measurement);
			}
		}

		public void ApplyFallbackValuesFromPid(IReadOnlyDictionary<ushort, object> pidFallbackValues, PathInformation pidPath)
		{
			foreach (var part in _Image.InspectionPlan.Parts)
			{
				SetNewAttributesFromPid(part, pidFallbackValues, Entity.Part, pidPath);
			}

			foreach (var ch in _Image.InspectionPlan.Characteristics)
			{
				SetNewAttributesFromPid(ch, pidFallbackValues, Entity.Characteristic, pidPath);
			}

			foreach (var measurement in _Image.Measurements)
			{
				SetNewAttributesFromPid(measurement, pidFallbackValues, Entity.Measurement, pidPath);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Walks the definitions in order and, for each one, takes the last active fallback value
		/// with that key, so later duplicates override earlier ones. Inactive values and keys not
		/// defined for the entity are dropped. Example: [K1001="a" active, K1001="b" active,
		/// K1002="c" inactive] with definitions K1001 and K1002 yields only K1001="b".
		/// </summary>
		private List<AttributeFallbackValue> GetEntityAttributeFallbackValues(AbstractAttributeDefinition[] attributes, ReadOnlyList<AttributeFallbackValue> fallbackValues)
		{
			var applicableFallbackValues = new List<AttributeFallbackValue>();

			foreach (var attribute in attributes)
			{
				var applicableFallbackValue = fallbackValues.LastOrDefault(val => val.Key == attribute.Key && val.IsActive);
				if (applicableFallbackValue != null)
				{
					applicableFallbackValues.Add(applicableFallbackValue);
				}
			}

			return applicableFallbackValues;
		}

		private void SetNewAttributes(IAttributeItem item, List<AttributeFallbackValue> itemFallbackValues, Entity entity)
		{
			// Removals go to the copy while lookups use the original list; whatever is left in the
			// copy is what gets written.
			var itemFallbackValuesCopy = new List<AttributeFallbackValue>(itemFallbackValues);

			foreach (var attribute in item.Attributes)
			{
				var appropFallbackValue = itemFallbackValues.FirstOrDefault(val => val.Key == attribute.Key);
				// For catalog attributes an existing "0" or "n.def." does not block the fallback,
				// so a value "0" with fallback "3" ends as "3". For any other attribute, an
				// existing entry always blocks it.
				if (_TargetConfiguration.GetDefinition(attribute.Key) is CatalogAttributeDefinition)
				{
					if (appropFallbackValue != null && attribute.Value != "0" && attribute.Value != "n.def.")
					{
						itemFallbackValuesCopy.Remove(appropFallbackValue);
					}
				}
				else
				{
					if (appropFallbackValue != null)
					{
						itemFallbackValuesCopy.Remove(appropFallbackValue);
					}
				}
			}

			foreach (var fallbackValue in itemFallbackValuesCopy)
			{
				item.SetAttribute(fallbackValue.Key, fallbackValue.Value);
				AppliedFallbackValueInformations.Add(new AttributeInformation(fallbackValue.Key, item, entity));
			}
		}

		/// <summary>
		/// Does the same filtering as SetNewAttributes, but on a dictionary keyed by attribute key,
		/// and builds the attributes through a converter. Entity values other than the three
		/// handled cases return without changing the item.
		/// </summary>
		private void SetNewAttributesFromPid(IAttributeItem item, IReadOnlyDictionary<ushort, object> pidFallbackValues, Entity entity, PathInformation pidPath)
		{
			AbstractAttributeDefinition[] targetAttributeDefinitions;
			switch (entity)
			{
				case Entity.Part:
					targetAttributeDefinitions = _TargetConfiguration.PartAttributes;
					break;
				case Entity.Characteristic:
					targetAttributeDefinitions = _TargetConfiguration.CharacteristicAttributes;
					break;
				case Entity.Measurement:
					targetAttributeDefinitions = _TargetConfiguration.MeasurementAttributes;
					break;
				default:
					return;
			}

			// The copy lets entries be removed while the loop below iterates the original
			// dictionary.
			var pidFallbackValuesCopy = pidFallbackValues.ToDictionary(fallbackValue => fallbackValue.Key, fallbackValue => fallbackValue.Value);
			foreach (var fallbackValue in pidFallbackValues)
			{
				// Drops keys that have no definition for this entity type, so a part-only key is
				// never written to a measurement.
				if (targetAttributeDefinitions.Where(att => att.Key == fallbackValue.Key).IsNullOrEmpty())
				{
					pidFallbackValuesCopy.Remove(fallbackValue.Key);
				}
			}

			foreach (var attribute in item.Attributes)
			{
				if (pidFallbackValuesCopy.ContainsKey(attribute.Key))
				{
					if (_TargetConfiguration.GetDefinition(attribute.Key) is CatalogAttributeDefinition)
					{
						if (attribute.Value != "0" && attribute.Value != "n.def.")
						{
							pidFallbackValuesCopy.Remove(attribute.Key);
						}
					}
					else
					{
						pidFallbackValuesCopy.Remove(attribute.Key);
					}
				}
			}

			// The converter is only created when at least one value remains to be written.
			if (pidFallbackValuesCopy.Count > 0)
			{
				var converter = new TreeDataImageConverter(_TargetConfiguration, _TargetCatalogs);
				var fallbackValueAttributes = converter.BuildAttributes(entity, pidFallbackValuesCopy, pidPath, null, true);

				foreach (var fallbackValueAttribute in fallbackValueAttributes)
				{
					item.SetAttribute(fallbackValueAttribute);
					AppliedFallbackValueInformations.Add(new AttributeInformation(fallbackValueAttribute.Key, item, entity));
				}
			}
		}

		#endregion
	}
}
