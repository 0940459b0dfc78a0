using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.QdbConfiguration;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace QdbInterfaces
{
	/// <summary>
	/// Ports a parsed data image from its own configuration and catalogs onto a target configuration
	/// and catalogs: attributes the target lacks are dropped, values are typed as the target defines
	/// them (strings truncated to the defined length), and catalog values are mapped onto the target
	/// catalog entries, adding missing entries unless the catalog is not extendable. Every change is
	/// recorded in the clean-up log. Afterwards the image holds the target configuration and the
	/// target catalogs with the added entries.
	/// </summary>
	public static class DataImagePortingHelper
	{
		public static void PortDataToNewConfiguration(DataImage image, Configuration targetConfiguration, CatalogCollection targetCatalogs, ICollection<Guid> nonExtendableCatalogsGuids, DataImageCleanUpLog log, List<AttributeInformation> attributesInformation)
		{
			var sourceConfiguration = image.Configuration ?? targetConfiguration;
			var sourceCatalogs = image.Catalogs ?? targetCatalogs;
			// New entries go into a copy, so the target model's catalogs stay as they are; when the
			// image already holds the target catalogs (porting again after fallback values), they are
			// extended in place.
			var resultCatalogs = ReferenceEquals(sourceCatalogs, targetCatalogs) ? targetCatalogs : new CatalogCollection(targetCatalogs.Select(CopyCatalog));
			var porting = new Porting(sourceConfiguration, sourceCatalogs, targetConfiguration, resultCatalogs, nonExtendableCatalogsGuids, log);

			if (attributesInformation != null)
			{
				foreach (var information in attributesInformation)
					porting.PortAttribute(information.AttributeItem, information.AttributeKey, information.Entity);
			}
			else
			{
				foreach (var part in image.InspectionPlan.Parts)
					porting.PortItem(part, Entity.Part);
				foreach (var characteristic in image.InspectionPlan.Characteristics)
					porting.PortItem(characteristic, Entity.Characteristic);
				foreach (var measurement in image.Measurements)
				{
					porting.PortItem(measurement, Entity.Measurement);
					foreach (var value in measurement.Characteristics ?? new DataCharacteristic[0])
					{
						if (value.Value != null)
							porting.PortItem(value.Value, Entity.Value);
					}
				}
			}

			image.Configuration = targetConfiguration;
			image.Catalogs = resultCatalogs;
		}

		private static Catalog CopyCatalog(Catalog catalog)
		{
			return new Catalog
			{
				Uuid = catalog.Uuid,
				Name = catalog.Name,
				ValidAttributes = catalog.ValidAttributes,
				CatalogEntries = (catalog.CatalogEntries ?? new CatalogEntry[0]).ToArray()
			};
		}

		private class Porting
		{
			private readonly Configuration _SourceConfiguration;
			private readonly CatalogCollection _SourceCatalogs;
			private readonly Configuration _TargetConfiguration;
			private readonly CatalogCollection _TargetCatalogs;
			private readonly ICollection<Guid> _NonExtendableCatalogs;
			private readonly DataImageCleanUpLog _Log;

			public Porting(Configuration sourceConfiguration, CatalogCollection sourceCatalogs, Configuration targetConfiguration, CatalogCollection targetCatalogs, ICollection<Guid> nonExtendableCatalogs, DataImageCleanUpLog log)
			{
				_SourceConfiguration = sourceConfiguration;
				_SourceCatalogs = sourceCatalogs;
				_TargetConfiguration = targetConfiguration;
				_TargetCatalogs = targetCatalogs;
				_NonExtendableCatalogs = nonExtendableCatalogs ?? new HashSet<Guid>();
				_Log = log;
			}

			public void PortItem(IAttributeItem item, Entity entity)
			{
				foreach (var attribute in item.Attributes.ToArray())
					PortAttribute(item, attribute.Key, entity);
			}

			public void PortAttribute(IAttributeItem item, ushort key, Entity entity)
			{
				var attribute = item.Attributes.FirstOrDefault(a => a.Key == key);
				if (attribute == null)
					return;

				var targetDefinition = _TargetConfiguration.GetDefinition(entity, key);
				if (targetDefinition == null)
				{
					RemoveAttribute(item, key);
					_Log.LogAttributeRemoval(key);
					return;
				}
				if (attribute.IsNull())
					return;

				var sourceDefinition = _SourceConfiguration.GetDefinition(entity, key) ?? targetDefinition;
				var sourceEntry = sourceDefinition is CatalogAttributeDefinition sourceCatalogDefinition && attribute.TryGetRawValue(out int sourceKey)
					? _SourceCatalogs?[sourceCatalogDefinition.Catalog]?[sourceKey]
					: null;

				object value;
				if (targetDefinition is AttributeDefinition basicDefinition)
				{
					// A catalog value becomes the text of its entry when the target holds plain values.
					object unconvertedValue = attribute.RawValue;
					if (sourceEntry != null)
					{
						unconvertedValue = sourceEntry.ToString(CultureInfo.InvariantCulture);
						_Log.SomeAttributesConverted = true;
					}
					if (!TemplateAttributeMapper.TryTypeBasicAttributeValue(unconvertedValue, basicDefinition, CultureInfo.InvariantCulture, out value))
					{
						RemoveAttribute(item, key);
						_Log.SomeAttributesUnconvertible = true;
						return;
					}
					if (value is string text && basicDefinition.Type == AttributeType.AlphaNumeric && basicDefinition.LengthSpecified && text.Length > basicDefinition.Length)
					{
						value = text.Substring(0, basicDefinition.Length);
						_Log.LogAttributeTruncation(key);
					}
				}
				else
				{
					var catalog = _TargetCatalogs[((CatalogAttributeDefinition)targetDefinition).Catalog];
					var entryKey = catalog == null ? null : FindOrAddEntry(catalog, attribute, sourceDefinition, sourceEntry);
					if (entryKey == null)
					{
						RemoveAttribute(item, key);
						if (catalog == null)
							_Log.LogAttributeRemoval(key);
						return;
					}
					value = entryKey.Value;
				}
				item.SetAttribute(new Attribute(key, value));
			}

			/// <summary>
			/// The key of the target entry that matches the value: the same entry when source and
			/// target share it, an entry with equal column values, or a new entry. Null when the
			/// entry is missing and the catalog may not be extended.
			/// </summary>
			private short? FindOrAddEntry(Catalog catalog, Attribute attribute, AbstractAttributeDefinition sourceDefinition, CatalogEntry sourceEntry)
			{
				Attribute[] columns;
				string displayValue;
				if (sourceEntry != null)
				{
					if (ReferenceEquals(_SourceCatalogs, _TargetCatalogs) && ((CatalogAttributeDefinition)sourceDefinition).Catalog == catalog.Uuid)
						return sourceEntry.Key;
					// Columns the target catalog does not know are dropped from the entry.
					foreach (var column in sourceEntry.Attributes.Where(column => !catalog.ValidAttributes.Contains(column.Key)))
						_Log.LogCatalogueEntryAttributeRemoval(catalog.Uuid, column.Key);
					columns = sourceEntry.Attributes.Where(column => catalog.ValidAttributes.Contains(column.Key)).ToArray();
					displayValue = sourceEntry.ToString(CultureInfo.InvariantCulture);
				}
				else if (sourceDefinition is CatalogAttributeDefinition && attribute.TryGetRawValue(out int key) && attribute.RawValue is not string)
				{
					// A key the source catalog does not hold
					if (catalog[key] != null && ReferenceEquals(_SourceCatalogs, _TargetCatalogs))
						return (short)key;
					return null;
				}
				else
				{
					// A plain text value: the entry one of whose columns holds that text.
					displayValue = attribute.Value;
					var textEntry = catalog.CatalogEntries.FirstOrDefault(entry => entry.Attributes.Any(column => column.Value == displayValue));
					if (textEntry != null)
						return textEntry.Key;
					var textColumn = catalog.ValidAttributes.FirstOrDefault(column => (_TargetConfiguration.GetDefinition(Entity.Catalog, column) as AttributeDefinition)?.Type == AttributeType.AlphaNumeric);
					if (textColumn == 0)
						textColumn = catalog.ValidAttributes.FirstOrDefault();
					columns = new[] { new Attribute(textColumn, displayValue) };
				}

				var existing = catalog.CatalogEntries.FirstOrDefault(entry => SameColumns(entry, columns));
				if (existing != null)
					return existing.Key;

				if (_NonExtendableCatalogs.Contains(catalog.Uuid))
				{
					_Log.ForbiddenNewCatalogeEntries.Add(catalog.Uuid, displayValue);
					return null;
				}

				short newKey = (short)(catalog.CatalogEntries.Select(entry => (int)entry.Key).DefaultIfEmpty(0).Max() + 1);
				catalog.CatalogEntries = catalog.CatalogEntries.Concat(new[] { new CatalogEntry { Key = newKey, Attributes = columns } }).ToArray();
				_Log.AddedCatalogueEntries.Add(catalog.Uuid, newKey);
				return newKey;
			}

			private static void RemoveAttribute(IAttributeItem item, ushort key)
			{
				item.Attributes = item.Attributes.Where(a => a.Key != key).ToArray();
			}

			private static bool SameColumns(CatalogEntry entry, Attribute[] columns)
			{
				return columns.All(column => entry.Attributes.FirstOrDefault(a => a.Key == column.Key)?.Value == column.Value)
					&& entry.Attributes.All(column => column.IsNull() || columns.Any(other => other.Key == column.Key));
			}
		}
	}
}
