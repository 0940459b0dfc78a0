using System;
using System.Collections.Generic;
using System.Linq;
using DataService.Converters;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Serialization.Xml;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.QdbConfiguration;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace QdbInterfaces
{
	/// <summary>
	/// Ports the attributes of a data image from the configuration and catalogs it was built with
	/// to a target configuration and catalogs, recording what it drops, truncates and adds.
	/// </summary>
	public static class DataImagePortingHelper
	{
		public static void PortDataToNewConfiguration(DataImage image, Configuration targetConfiguration, CatalogCollection targetCatalogs, ISet<Guid> nonExtendableCatalogs, DataImageCleanUpLog log, List<AttributeInformation> attributesInformation = null)
		{
			var sourceConfiguration = image.Configuration ?? targetConfiguration;
			var sourceCatalogs = image.Catalogs ?? targetCatalogs;
			// The target catalogs are copied, so entries added for this image reach the server only
			// through the image.
			var catalogs = new CatalogCollection(targetCatalogs.ToSoap().ToArray().XmlClone().ToRest());

			foreach (var entity in image.InspectionPlan)
				entity.Attributes = PortAttributes(entity is InspectionPlanCharacteristic ? Entity.Characteristic : Entity.Part, entity.Attributes, sourceConfiguration, sourceCatalogs, targetConfiguration, catalogs, nonExtendableCatalogs, log);

			foreach (var measurement in image.Measurements)
			{
				measurement.Attributes = PortAttributes(Entity.Measurement, measurement.Attributes, sourceConfiguration, sourceCatalogs, targetConfiguration, catalogs, nonExtendableCatalogs, log);
				foreach (var characteristic in measurement.Characteristics.Where(c => c.Value != null))
					characteristic.Value.Attributes = PortAttributes(Entity.Value, characteristic.Value.Attributes, sourceConfiguration, sourceCatalogs, targetConfiguration, catalogs, nonExtendableCatalogs, log);
			}

			image.Configuration = targetConfiguration;
			image.Catalogs = catalogs;
		}

		private static Attribute[] PortAttributes(Entity entity, Attribute[] attributes, Configuration sourceConfiguration, CatalogCollection sourceCatalogs, Configuration targetConfiguration, CatalogCollection catalogs, ISet<Guid> nonExtendableCatalogs, DataImageCleanUpLog log)
		{
			var result = new List<Attribute>();
			foreach (var attribute in attributes)
			{
				var targetDefinition = targetConfiguration.GetDefinition(entity, attribute.Key);
				if (targetDefinition == null)
				{
					log.LogAttributeRemoval(attribute.Key);
					continue;
				}

				var sourceDefinition = sourceConfiguration.GetDefinition(entity, attribute.Key) ?? targetDefinition;
				var sourceEntry = sourceDefinition is CatalogAttributeDefinition sourceCatalogDefinition && attribute.TryGetRawValue(out int sourceKey)
					? sourceCatalogs[sourceCatalogDefinition.Catalog]?[sourceKey]
					: null;

				if (targetDefinition is CatalogAttributeDefinition targetCatalogDefinition)
				{
					if (sourceDefinition is AttributeDefinition)
					{
						// A plain value can't stand for a catalog entry.
						log.SomeAttributesUnconvertible = true;
						continue;
					}
					if (sourceEntry == null)
					{
						result.Add(attribute);
						continue;
					}
					var targetKey = FindOrAddEntry(sourceEntry, catalogs[targetCatalogDefinition.Catalog], nonExtendableCatalogs, log);
					if (targetKey != null)
						result.Add(new Attribute(attribute.Key, targetKey.Value));
				}
				else
				{
					var definition = (AttributeDefinition)targetDefinition;
					var value = sourceDefinition is CatalogAttributeDefinition ? sourceEntry?.ToString(System.Globalization.CultureInfo.InvariantCulture) : null;
					if (value != null)
						log.SomeAttributesConverted = true;
					var ported = value == null ? attribute : new Attribute(attribute.Key, value);
					if (definition.Type == AttributeType.AlphaNumeric && definition.LengthSpecified && ported.RawValue is string text && text.Length > definition.Length)
					{
						ported = new Attribute(attribute.Key, text.Substring(0, definition.Length));
						log.LogAttributeTruncation(attribute.Key);
					}
					result.Add(ported);
				}
			}
			return result.ToArray();
		}

		/// <summary>The key of the target entry with the same values; a new entry when the catalog may be extended, else null.</summary>
		private static short? FindOrAddEntry(CatalogEntry sourceEntry, Catalog catalog, ISet<Guid> nonExtendableCatalogs, DataImageCleanUpLog log)
		{
			if (catalog == null)
				return null;

			var values = new List<Attribute>();
			foreach (var attribute in sourceEntry.Attributes)
			{
				if (catalog.ValidAttributes.Contains(attribute.Key))
					values.Add(attribute);
				else
					log.LogCatalogueEntryAttributeRemoval(catalog.Uuid, attribute.Key);
			}

			foreach (var entry in catalog.CatalogEntries)
			{
				if (values.All(v => entry.Attributes.FirstOrDefault(a => a.Key == v.Key)?.Value == v.Value))
					return entry.Key;
			}

			if (nonExtendableCatalogs != null && nonExtendableCatalogs.Contains(catalog.Uuid))
			{
				log.ForbiddenNewCatalogeEntries.Add(catalog.Uuid, sourceEntry.ToString(System.Globalization.CultureInfo.InvariantCulture));
				return null;
			}

			short key = (short)(catalog.CatalogEntries.Length == 0 ? 1 : catalog.CatalogEntries.Max(e => e.Key) + 1);
			catalog.CatalogEntries = catalog.CatalogEntries.Concat(new[] { new CatalogEntry { Key = key, Attributes = values.ToArray() } }).ToArray();
			log.AddedCatalogueEntries.Add(catalog.Uuid, key);
			return key;
		}
	}
}
