/*
 * Converts a parsed import tree of inspection plan items, with their measurements, raw data and
 * file positions, into a flat DataImage. Attribute values are typed against a reference
 * configuration and catalog collection. Convert walks the plan tree depth-first and builds each
 * part or characteristic, then that item's measurements; a Guid-to-path table filled during the
 * walk lets measurement values find their characteristic's path. Conversion problems are collected
 * in a shared error context instead of thrown, and GetLogEntries reads them out afterwards.
 * Catalog-typed values are matched to existing catalog entries or appended as new ones, which
 * changes the catalogs the result shares.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using SystemVariables = Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Common.Util;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;
using DataValue = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.DataValue;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

public class TreeDataImageConverter
{
	private readonly Configuration _ReferenceConfiguration;
	private readonly CatalogCollection _ReferenceCatalogs;

	/// <summary>
	/// Collects errors across every Convert and ConvertAttribute call on this instance and is never
	/// cleared, so GetLogEntries reports everything gathered so far.
	/// </summary>
	private readonly TreeDataImageConverterErrorContext _ErrorContext = new();

	public TreeDataImageConverter(Configuration referenceConfiguration, CatalogCollection referenceCatalogs)
	{
		_ReferenceConfiguration = referenceConfiguration ?? throw new ArgumentNullException(nameof(referenceConfiguration));
		_ReferenceCatalogs = referenceCatalogs ?? throw new ArgumentNullException(nameof(referenceCatalogs));
	}

	/// <summary>
	/// Appends a new catalog entry built from the typed columns and returns its key: one above the
	/// largest existing key, starting from 0. For example, keys 3 and 7 give 8, and an empty
	/// catalog gives 1.
	/// </summary>
	private static short CreateNewEntry(Dictionary<ushort, object> typedDict, Catalog catalog)
	{
		short newEntryKey = 0;
		foreach (CatalogEntry item in catalog.CatalogEntries)
		{
			// We want to find a distinct free key, so we count upwards
			newEntryKey = Math.Max(newEntryKey, item.Key);
		}
		newEntryKey++;

		CatalogEntry newCatalogEntry = new()
		{
			Attributes = typedDict.Select(pair => new Attribute(pair.Key, pair.Value)).ToArray(),
			Key = newEntryKey
		};

		// The catalog is changed in place, so later FindExistingEntry calls see this entry and
		// reuse it for an identical tuple instead of adding a duplicate.
		CatalogEntry[]? tmp = catalog.CatalogEntries;
		var tmpLen = tmp.Length;
		var tmp2 = new CatalogEntry[tmpLen + 1];
		for (var i = 0; i < tmpLen; i++)
		{
			tmp2[i] = tmp[i];
		}

		tmp2[tmpLen] = newCatalogEntry;
		catalog.CatalogEntries = tmp2;

		return newEntryKey;
	}

	/// <summary>
	/// Builds a raw data record with no assigned key (Key -1, KeySpecified false), bound to the
	/// given entity type and uuid string. Size is 0 when Data is null, and Created and LastModified
	/// share one timestamp.
	/// </summary>
	private static RawData CreateRawData(RawDataTreeItem importRawDataTreeItem, RawDataEntity type, string uuid)
	{
		DateTime creationTime = DateTime.UtcNow;

		return new RawData
		{
			FileName = importRawDataTreeItem.Name,
			MimeType = importRawDataTreeItem.MimeType,
			Data = importRawDataTreeItem.Data,
			Size = importRawDataTreeItem.Data?.Length ?? 0,
			Key = -1,
			KeySpecified = false,
			Created = creationTime,
			LastModified = creationTime,
			Target = new RawDataTargetEntity(type, uuid)
		};
	}

	/// <summary>
	/// Unknown or unconvertible attributes come back from ConvertAttribute as null and are dropped
	/// after their error is recorded, so the list can be shorter than the input.
	/// </summary>
	public List<Attribute> BuildAttributes(Entity targetEntity, Dictionary<ushort, object> attributes, PathInformation path, uint? measurementIndex, bool detectCatalogIndices = false)
	{
		var result = new List<Attribute>(attributes.Count);
		foreach (KeyValuePair<ushort, object> pair in attributes)
		{
			Attribute? convertedAttribute = ConvertAttribute(targetEntity, path, measurementIndex, pair, detectCatalogIndices);
			if (convertedAttribute != null)
			{
				result.Add(convertedAttribute);
			}
		}

		return result;
	}

	/// <summary>
	/// Returns null or the converted attribute.
	/// </summary>
	public Attribute? ConvertAttribute(Entity targetEntity, PathInformation path, uint? measurementIndex, KeyValuePair<ushort, object> attPair, bool detectCatalogIndices = false)
	{
		object? normalizedValue;

		// The definition is looked up for this entity type; a key without one is logged as unknown
		// and the attribute is dropped.
		AbstractAttributeDefinition? referenceDefinition = _ReferenceConfiguration.GetDefinition(targetEntity, attPair.Key);
		if (referenceDefinition == null)
		{
			_ErrorContext.AddUnknownAttribute(targetEntity, attPair.Key);
			return null;
		}

		var referenceAttributeDefinition = referenceDefinition as AttributeDefinition;
		var referenceCatalogAttributeDefinition = referenceDefinition as CatalogAttributeDefinition;

		if (referenceAttributeDefinition != null)
		{
			object unconvertedValue;
			// A dictionary value with one entry is unwrapped to that entry. Several entries are
			// joined in key order, so {2:"B", 1:"A"} becomes "A - B". An empty dictionary falls to
			// the join and becomes an empty string.
			if (attPair.Value is Dictionary<ushort, object> unspecific && unspecific.Count == 1)
			{
				unconvertedValue = unspecific.Single().Value;
			}
			else if (attPair.Value is Dictionary<ushort, object> unspecificComposed)
			{
				// compose values ordered by their key
				unconvertedValue = string.Join(" - ", unspecificComposed.OrderBy(pair => pair.Key).Select(pair => pair.Value));
			}
			else
			{
				unconvertedValue = attPair.Value;
			}

			// Typing uses the invariant culture; on failure the error records path and measurement
			// index, and the attribute is dropped.
			if (!TemplateAttributeMapper.TryTypeBasicAttributeValue(unconvertedValue, referenceAttributeDefinition, CultureInfo.InvariantCulture, out normalizedValue))
			{
				var displayValue = unconvertedValue?.ToString() ?? "<null>";
				_ErrorContext.AddAttributeConversionError(new AttributeConversionError
				{
					DisplayValue = displayValue,
					AttributeType = referenceAttributeDefinition.Type,
					AttributeKey = attPair.Key,
					ItemType = targetEntity,
					MeasurementIndex = measurementIndex,
					Path = path
				});
				return null;
			}
		}
		else if (referenceCatalogAttributeDefinition != null)
		{
			//collect catalog entries
			if (attPair.Value is Dictionary<ushort, object> typedDict)
			{
				//go from the column UUID to the actual catalog definition
				Catalog? catalog = _ReferenceCatalogs[referenceCatalogAttributeDefinition.Catalog];
				if (catalog == null)
				{
					_ErrorContext.AddReferencedButUnknownCatalog(referenceCatalogAttributeDefinition.Catalog);
					return null;
				}

				var typedCatalogEntry = new Dictionary<ushort, object>();

				// Each column ends one of four ways: logged as not valid for this catalog, logged
				// as unknown, logged as failing conversion, or typed and kept. Unknown columns
				// carry the least detail in the log.
				foreach (var (key, value) in typedDict)
				{
					//see if catalog knows this particular column
					if (!catalog.ValidAttributes.Contains(key))
					{
						var displayValue = value?.ToString() ?? "<null>";
						_ErrorContext.AddCatalogColumnError(new CatalogColumnError
						{
							ItemType = targetEntity,
							Path = path,
							MeasurementIndex = measurementIndex,
							AttributeKey = attPair.Key,
							CatalogDisplayName = (referenceCatalogAttributeDefinition).Description,
							CatalogGuid = referenceCatalogAttributeDefinition.Catalog,
							ColumnKey = key,
							DisplayValue = displayValue,
						});
						continue;
					}

					//get information required to convert value
					var referenceCatalogColumnDefinition = _ReferenceConfiguration.GetDefinition(Entity.Catalog, key) as AttributeDefinition;

					if (referenceCatalogColumnDefinition == null)
					{
						_ErrorContext.AddUnknownCatalogAttribute(key);
					}
					else if (!TemplateAttributeMapper.TryTypeBasicAttributeValue(value, referenceCatalogColumnDefinition, CultureInfo.InvariantCulture, out var normalizedColumnValue))
					{
						var displayValue = value?.ToString() ?? "<null>";
						_ErrorContext.AddCatalogColumnConversionError(new CatalogColumnConversionError
						{
							ItemType = targetEntity,
							Path = path,
							MeasurementIndex = measurementIndex,
							AttributeKey = attPair.Key,
							CatalogDisplayName = (referenceCatalogAttributeDefinition).Description,
							CatalogGuid = referenceCatalogAttributeDefinition.Catalog,
							ColumnKey = key,
							DisplayValue = displayValue,
							AttributeType = referenceCatalogColumnDefinition.Type
						});
					}
					else
					{
						typedCatalogEntry.Add(key, normalizedColumnValue!);
					}
				}

				// Only typed columns take part: columns that were rejected or failed to convert
				// are left out, so an input with every column rejected yields no attribute.
				if (typedDict.Count > 0 && typedCatalogEntry.Count == 0)
				{
					return null;
				}

				// An empty input dictionary reaches here with no typed columns. FindExistingEntry
				// then matches the first catalog entry, because nothing is compared. With no
				// entries at all, an entry without attributes is created.
				if (!FindExistingEntry(typedCatalogEntry, catalog, out short newCatalogIndex))
				{
					newCatalogIndex = CreateNewEntry(typedCatalogEntry, catalog);
				}

				normalizedValue = newCatalogIndex;
			}
			else if (attPair.Value is int)
			{
				// Value is already catalog index
				normalizedValue = attPair.Value;
			}
			else if ((detectCatalogIndices && TypeTools.TryConvertValue(attPair.Value, SystemVariables.SystemVarDataType.Integer, new FormatInformations(CultureInfo.InvariantCulture), out normalizedValue))
				|| TypeTools.TryConvertValue(attPair.Value, SystemVariables.SystemVarDataType.String, new FormatInformations(CultureInfo.InvariantCulture), out normalizedValue))
			{
				// DONT PANIC
				// When catalog attribute values are stored as text, we have no chance to differentiate between catalog indices and plain text.
				// We can only assume values convertible to integer, which is why you should activate this option only you know what you are doing.
				// Providing any textual data will cause this to behave as if it was turned off.
			}
			else
			{
				// Values that fit none of the forms are dropped without a log entry.
				return null;
			}
		}
		else
		{
			// Definition kinds other than attribute and catalog attribute abort the whole
			// conversion rather than being logged.
			throw new InvalidOperationException("Reference configuration of invalid type " + referenceDefinition.GetType());
		}

		return new Attribute(attPair.Key, normalizedValue);
	}

	/// <summary>
	/// Compare set attribute value and attribute value on parameter. Return true, if both values are the same.
	/// </summary>
	private bool CompareAttributeToValue(Attribute attribute, object value)
	{
		// The column's type comes from the catalog entity definition. The value is cast straight
		// to that type, so it must already be in the typed form produced by
		// TryTypeBasicAttributeValue; any other runtime type makes the cast throw.
		if (_ReferenceConfiguration.GetDefinition(Entity.Catalog, attribute.Key) is not AttributeDefinition definition)
		{
			return false;
		}

		switch (definition.Type)
		{
			case AttributeType.String:
				if (attribute.TryGetRawValue(out string stringValue))
				{
					return String.Equals((string)value, stringValue, StringComparison.Ordinal);
				}
				return false;
			case AttributeType.DateTime:
				if (attribute.TryGetRawValue(out DateTime dateTimeValue))
				{
					return DateTime.Equals((DateTime)value, dateTimeValue);
				}
				return false;
			case AttributeType.Double:
				if (attribute.TryGetRawValue(out double doubleValue))
				{
					// Doubles count as equal within a tolerance of 1e-12, so values that differ
					// only by rounding still match an existing entry.
					return doubleValue.IsEqualTo((double)value, 1e-12);
				}
				return false;
			case AttributeType.Integer:
				if (attribute.TryGetRawValue(out int intValue))
				{
					return object.Equals((int)value, intValue);
				}
				return false;
		}

		// Types other than the four handled never match, so such columns always lead to a new
		// catalog entry.
		return false;
	}

	/// <summary>
	/// The result shares the reference configuration and catalogs, including any entries added
	/// during conversion. The path table is new for each call.
	/// </summary>
	public DataImage Convert(TreeDataImage treeDataImage, bool detectCatalogIndices = false)
	{
		var result = new DataImage
		{
			Configuration = _ReferenceConfiguration,
			Catalogs = _ReferenceCatalogs,
		};

		foreach (KeyValuePair<string, SlimList<FilePositionInfo>?> pair in treeDataImage.GetAllKeywords())
		{
			SlimList<FilePositionInfo>? positions = pair.Value;
			// Keywords whose position list is null are left out.
			if (positions != null)
			{
				result.Keywords.AddRange(pair.Key, positions);
			}
		}

		var pathTable = new Dictionary<Guid, PathInformation>();

		var itemPath = new PathInformation();
		// The root starts with an empty path object, not null, so PathInformation.Root is not used
		// for it.
		ConvertInspectionPlanTree(result, pathTable, itemPath, treeDataImage.InspectionPlanTreeRoot, detectCatalogIndices);

		// Copy attributes to be concatenated
		result.AttributesToBeConcatenated = treeDataImage.AttributesToBeConcatenated;

		return result;
	}

	public List<LogEntry> GetLogEntries()
	{
		return _ErrorContext.FormatLogEntries();
	}

	/// <summary>
	/// Each item's path is stored before its children and measurements are processed, so the
	/// measurements below can find the characteristics of this subtree.
	/// </summary>
	private void ConvertInspectionPlanTree(DataImage result, IDictionary<Guid, PathInformation> pathTable, PathInformation? itemPath, InspectionPlanTreeItem item, bool detectCatalogIndices = false)
	{
		PathInformation entityPath = itemPath ?? PathInformation.Root;
		pathTable[item.Uuid] = entityPath;

		InspectionPlanBase rawEntity;
		RawDataEntity rawDataEntity;
		if (item.Type == InspectionPlanItemType.Part)
		{
			var part = new InspectionPlanPart
				{
					Path = entityPath,
					Uuid = item.Uuid,
					Attributes = this.BuildAttributes(Entity.InspectionPlanPart, item.Attributes, entityPath, default, detectCatalogIndices).ToArray(),
				};
			rawEntity = part;
			rawDataEntity = RawDataEntity.PartRawData;
		}
		else
		{
			var characteristic = new InspectionPlanCharacteristic
				{
					Path = entityPath,
					Uuid = item.Uuid,
					Attributes = this.BuildAttributes(Entity.InspectionPlanFeature, item.Attributes, entityPath, default, detectCatalogIndices).ToArray(),
				}
				;
			if (item.DataType == ItemDataType.Attributive)
			{
				// Attributive characteristics get attribute 12004 set to "1". This bypasses
				// the attribute typing done in BuildAttributes.
				characteristic[12004] = "1";
			}
			rawEntity = characteristic;
			rawDataEntity = RawDataEntity.CharacteristicRawData;
		}
		// Raw data targets the item's uuid with a part or characteristic raw data type, chosen by
		// the branch above.
		if (item.RawData != null)
		{
			foreach (RawDataTreeItem rawDataTreeItem in item.RawData)
			{
				result.RawDataList.Add(CreateRawData(rawDataTreeItem, rawDataEntity, item.Uuid.ToString()));
			}
		}

		result.InspectionPlan.Add(rawEntity);

		// Add highlighting information
		if (item.FilePositionInfos is { Count: > 0 })
		{
			EntityHighlightInformation highlightInformation = new();
			result.Highlightings[item.Uuid] = highlightInformation;
			highlightInformation.DefinitionPositions.AddRange(item.FilePositionInfos);
		}

		// Process all sub plan nodes
		if (item.ChildCount > 0)
		{
			foreach (InspectionPlanTreeItem childItem in item.GetChildren())
			{
				// The child's path element type follows the child's own item type, appended to
				// this item's path.
				PathInformation newItemPath = PathInformation.Combine(itemPath, new PathElement(childItem.Type == InspectionPlanItemType.Part ? InspectionPlanEntity.Part : InspectionPlanEntity.Feature, childItem.Name));
				ConvertInspectionPlanTree(result, pathTable, newItemPath, childItem, detectCatalogIndices);
			}
		}

		// Add all child measurements
		this.ConvertMeasurementTrees(result, pathTable, item, entityPath);
	}

	/// <summary>
	/// Measurement values are typed without catalog index detection, since BuildAttributes is
	/// called with its default.
	/// </summary>
	private void ConvertMeasurementTrees(DataImage result, IDictionary<Guid, PathInformation> pathTable, InspectionPlanTreeItem item, PathInformation partPath)
	{
		foreach (MeasurementTreeItem measurementTree in item.GetMeasurements())
		{
			var dataCharacteristicValues = new List<DataCharacteristic>();
			uint index = 0;

			// Add measured values
			foreach (KeyValuePair<InspectionPlanTreeItem, MeasurementValueTreeItem?> characteristicToValue in measurementTree.MeasurementValues)
			{
				// The index counts every entry, including skipped ones, so it keeps the value's
				// position in the list. With three values, idx runs 0, 1, 2, and the measurement's
				// own attributes are logged with index 3.
				uint idx = index;
				index++;

				// Values that are null or whose characteristic has no recorded path are skipped
				// without a log entry.
				if ((characteristicToValue.Value != null) && (pathTable.TryGetValue(characteristicToValue.Key.Uuid, out PathInformation? characteristicPath)))
				{
					PathInformation valuePath = characteristicPath;
					var dataCharacteristicValue = new DataCharacteristic
						{
							Uuid = characteristicToValue.Key.Uuid,
							Path = valuePath,
							Value = new DataValue { Attributes = this.BuildAttributes(Entity.MeasurementValue, characteristicToValue.Value.Attributes, valuePath, idx).ToArray() },
						}
						;
					dataCharacteristicValues.Add(dataCharacteristicValue);

					// Add Raw data of measurement values
					foreach (RawDataTreeItem rawDataTreeItem in characteristicToValue.Value.RawData)
					{
						// Value raw data is bound to an identifier derived from both the
						// measurement and characteristic uuids.
						result.RawDataList.Add(CreateRawData(rawDataTreeItem, RawDataEntity.MeasurementValueRawData, RawDataHelper.CreateRawDataEntityValueUuid(measurementTree.Uuid, characteristicToValue.Key.Uuid)));
					}

					// Add highlighting information
					if (!result.Highlightings.TryGetValue(characteristicToValue.Key.Uuid, out EntityHighlightInformation? highlightInformation))
					{
						highlightInformation = new EntityHighlightInformation();
						result.Highlightings[characteristicToValue.Key.Uuid] = highlightInformation;
					}
					highlightInformation.MeasurementValuePositions.AddRange(characteristicToValue.Value.FilePositionInfos);
				}
			}

			// Measurement attributes are reported under the plan item's path, and the part uuid
			// comes from the measured part.
			result.Measurements.Add(new DataMeasurement() {Uuid = measurementTree.Uuid, PartUuid = measurementTree.MeasuredPart.Uuid, Characteristics = dataCharacteristicValues.ToArray(), Attributes = this.BuildAttributes(Entity.Measurement, measurementTree.Attributes, partPath, index).ToArray()});

			// Add Raw data of measurements
			foreach (RawDataTreeItem rawDataTreeItem in measurementTree.RawData)
			{
				result.RawDataList.Add(CreateRawData(rawDataTreeItem, RawDataEntity.MeasurementRawData, measurementTree.Uuid.ToString()));
			}
		}
	}

	/// <summary>
	/// find a catalog-tuple which matches the expexted data
	/// </summary>
	/// <returns>true iff a tuple was found</returns>
	private bool FindExistingEntry(IReadOnlyDictionary<ushort, object> typedDict, Catalog catalog, out short resultIndex)
	{
		// Returns the first entry whose attributes match every wanted column. Only wanted keys are
		// compared, so an entry with extra attributes still matches.
		foreach (CatalogEntry catalogEntry in catalog.CatalogEntries)
		{
			bool tupleFound = true;

			foreach (var (key, value) in typedDict)
			{
				Attribute? attribute = Array.Find(catalogEntry.Attributes, attribute => attribute.Key == key);
				// Skip empty wanted values that are also empty or missing in the catalog entry
				if ((value == null || value is string { Length: 0 }) && (attribute?.Value == null || attribute.Value == string.Empty)) continue;
				// Compare attributes
				if (attribute == null || !this.CompareAttributeToValue(attribute, value))
				{
					tupleFound = false;
					break;
				}
			}
			if (tupleFound)
			{
				resultIndex = catalogEntry.Key;
				return true;
			}
		}

		// -1 marks no match; the caller then creates a new entry.
		resultIndex = -1;

		return false;
	}
}
