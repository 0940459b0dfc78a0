/*
 * Turns a DataImageCleanUpLog, the record of removed, truncated, added and refused attributes and
 * catalogue entries, into LogEntry items. FormatAllLogEntries runs the four public formatters in a
 * fixed order and concatenates their lists, and each formatter can also be called alone. Every
 * entry carries two texts built side by side, one from current-culture resources and one from
 * invariant resources. The two StringBuilders in each method must therefore receive the same
 * sequence of appends. The private helpers supply the shared "Key n: description" line and the "<<
 * ... >>" marker for generated placeholder text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.QdbConfiguration
{
	public static class CleanUpLogFormater
	{
		/// <summary>
		/// Entries come out grouped: standard attributes, then catalogue attribute removals and
		/// truncations, then added catalogue entries, then forbidden entries. Descriptions for
		/// catalogue removals and truncations are looked up in targetConfiguration, and standard
		/// attribute descriptions in sourceConfiguration.
		/// </summary>
		public static IEnumerable<LogEntry> FormatAllLogEntries(DataImageCleanUpLog log,
			Configuration targetConfiguration,
			CatalogCollection updatedTargetCatalogs,
			Configuration sourceConfiguration,
			CatalogCollection sourceCatalogs, Dictionary<Guid,ItemsAction> catalogsImportMessageType)
		{
			// The standard formatter returns a List, so its result serves as the accumulator the
			// other results are appended to.
			var result = FormatStandardMissingAttributeEntries(log, sourceConfiguration);
			result.AddRange(FormatCatalogueMissingAttributeEntries(log, targetConfiguration, sourceCatalogs));
			result.AddRange(FormatAdditionalCataloguesEntries(log, updatedTargetCatalogs, catalogsImportMessageType));
			result.AddRange(FormatForbiddenCatalogEntries(log, updatedTargetCatalogs, catalogsImportMessageType));

			return result;
		}

		/// <summary>
		/// Produces one entry per catalogue that received new entries, headed by the catalogue name
		/// and followed by one line per added entry key. Catalogues missing from targetCatalogs are
		/// skipped without an entry. Severity comes from catalogsImportMessageType: Add or an
		/// absent key gives Info, Ignore gives Warning, Reject gives Error, and NotYetDetermined
		/// keeps Info.
		/// </summary>
		public static IEnumerable<LogEntry> FormatAdditionalCataloguesEntries(DataImageCleanUpLog log, CatalogCollection targetCatalogs, Dictionary<Guid,ItemsAction> catalogsImportMessageType)
		{
			var result = new List<LogEntry>();
			foreach (var guidCatEntriesPair in log.AddedCatalogueEntries.KeyValues)
			{
				var cat = targetCatalogs[guidCatEntriesPair.Key];
				if (cat == null) continue;
				// A catalogue without a name shows the localized unknown-name text, wrapped as "<<
				// ... >>".
				var catName = cat.Name ?? WrapSpecialString(ResourceHelper.Get(typeof(CleanUpLogFormater), "UnknownCatalogueName"));
				var sbCurrentCulture = new StringBuilder(ResourceHelper.Format(typeof(CleanUpLogFormater), "AddedCatalogueEntries", catName));
				var sbInvariant = new StringBuilder(ResourceHelper.FormatInvariant(typeof(CleanUpLogFormater), "AddedCatalogueEntries", catName));

				foreach (var catKey in guidCatEntriesPair.Value)
				{
					// A key with no matching entry in the catalogue gets a "Key n: << unknown
					// entry >>" line instead of the bracketed entry text.
					var catEntry = cat[catKey];
					string entryString = null;
					if (catEntry != null)
						entryString = catEntry.ToString(CultureInfo.InvariantCulture);

					sbCurrentCulture.AppendLine();
					sbInvariant.AppendLine();
					if(entryString != null)
					{
						sbCurrentCulture.Append("[" + entryString + "]");
						sbInvariant.Append("[" + entryString + "]");
					}
					else
					{
						sbCurrentCulture.Append($"{ResourceHelper.Get(typeof(CleanUpLogFormater), "Key")} {catKey}: ");
						sbInvariant.Append($"{ResourceHelper.GetInvariant(typeof(CleanUpLogFormater), "Key")} {catKey}: ");
						sbCurrentCulture.Append(WrapSpecialString(ResourceHelper.Get(typeof(CleanUpLogFormater), "UnknownCatalogueEntry")));
						sbInvariant.Append(WrapSpecialString(ResourceHelper.GetInvariant(typeof(CleanUpLogFormater), "UnknownCatalogueEntry")));
					}
				}

				LogState state = LogState.Info;
				if(catalogsImportMessageType.ContainsKey(guidCatEntriesPair.Key))
				{
					switch (catalogsImportMessageType[guidCatEntriesPair.Key])
					{
						case ItemsAction.DoNotImport:
							return result;
						case ItemsAction.Add:
							state = LogState.Info;
							break;
						case ItemsAction.Ignore:
							state = LogState.Warning;
							break;
						case ItemsAction.Reject:
							state = LogState.Error;
							break;
						case ItemsAction.NotYetDetermined:
							break;
					}
				}

				result.Add(new LogEntry(state,
					sbCurrentCulture.ToString(),
					sbInvariant.ToString()));
			}
			return result;
		}

		/// <summary>
		/// Sorts removed attribute keys into part, characteristic, measurement, value and other
		/// groups. It emits one Info entry per non-empty group, in that order. Because the tests
		/// are chained with else-if, the first matching test wins, so a key that passes several
		/// tests is listed only once. Keys without a definition in sourceConf go to the other
		/// group.
		/// </summary>
		public static List<LogEntry> FormatStandardMissingAttributeEntries(DataImageCleanUpLog log, Configuration sourceConf)
		{
			var partAttributes = new List<Tuple<ushort, string>>();
			var charAttributes = new List<Tuple<ushort, string>>();
			var measAttributes = new List<Tuple<ushort, string>>();
			var valueAttributes = new List<Tuple<ushort, string>>();
			var otherAttributes = new List<Tuple<ushort, string>>();

			foreach (var key in log.RemovedAttributes)
			{
				var definition = sourceConf.GetDefinition(key);

				if (definition != null)
				{
					if (sourceConf.IsPartKey(key))
						partAttributes.Add(new Tuple<ushort, string>(key, definition.Description));
					else if (sourceConf.IsCharacteristicKey(key))
						charAttributes.Add(new Tuple<ushort, string>(key, definition.Description));
					else if (sourceConf.IsMeasurementKey(key))
						measAttributes.Add(new Tuple<ushort, string>(key, definition.Description));
					else if (sourceConf.IsValueKey(key))
						valueAttributes.Add(new Tuple<ushort, string>(key, definition.Description));
					else
						otherAttributes.Add(new Tuple<ushort, string>(key, definition.Description));
				}
				else
				{
					// AppendAttributeDef later renders the null description as the wrapped
					// unknown-description text.
					otherAttributes.Add(new Tuple<ushort, string>(key, null));
				}
			}

			var result = new List<LogEntry>();

			if (partAttributes.Count > 0)
				result.Add(FormatMissingAttributEntry("PartAttribute", partAttributes));
			if (charAttributes.Count > 0)
				result.Add(FormatMissingAttributEntry("CharacteristicAttribute", charAttributes));
			if (measAttributes.Count > 0)
				result.Add(FormatMissingAttributEntry("MeasurementAttribute", measAttributes));
			if (valueAttributes.Count > 0)
				result.Add(FormatMissingAttributEntry("ValueAttribute", valueAttributes));
			if (otherAttributes.Count > 0)
				result.Add(FormatMissingAttributEntry("OtherAttribute", otherAttributes));
			return result;
		}

		/// <summary>
		/// Emits one Warning per catalogue whose entries lost attributes. If any attributes were
		/// truncated, it then adds one more Warning listing all of them. A catalogue not found in
		/// sourceCatalogs is named by the wrapped unknown-name text, and an attribute without a
		/// definition gets the unknown-description text.
		/// </summary>
		public static IEnumerable<LogEntry> FormatCatalogueMissingAttributeEntries(DataImageCleanUpLog log, Configuration sourceConf,
			CatalogCollection sourceCatalogs)
		{
			var result = new List<LogEntry>();
			foreach (var guidCatEntriesPair in log.RemovedAttributesCatEntries.KeyValues)
			{
				var cat = sourceCatalogs[guidCatEntriesPair.Key];
				var catName = cat != null ? cat.Name : WrapSpecialString(ResourceHelper.Get(typeof(CleanUpLogFormater), "UnknownCatalogueName"));
				var sbCurrentCulture = new StringBuilder(ResourceHelper.Format(typeof(CleanUpLogFormater), "MissingCatalogueAttributes", catName));
				var sbInvariant = new StringBuilder(ResourceHelper.FormatInvariant(typeof(CleanUpLogFormater), "MissingCatalogueAttributes", catName));

				foreach (var attributeKey in guidCatEntriesPair.Value)
				{
					var attributeDef = sourceConf.GetDefinition(attributeKey);
					sbCurrentCulture.AppendLine();
					sbInvariant.AppendLine();
					AppendAttributeDef(attributeKey, attributeDef?.Description, sbCurrentCulture, sbInvariant);
				}

				result.Add(new LogEntry(LogState.Warning,
					sbCurrentCulture.ToString(),
					sbInvariant.ToString()));
			}
			
			// Truncations are not tracked per catalogue, so they are gathered into a single entry
			// whose header takes no arguments.
			if (log.TruncatedAttributes.Count != 0)
			{
				var sbCurrentCulture = new StringBuilder(ResourceHelper.Format(typeof(CleanUpLogFormater), "TruncatedAttributes"));
				var sbInvariant = new StringBuilder(ResourceHelper.FormatInvariant(typeof(CleanUpLogFormater), "TruncatedAttributes"));
				
				foreach (var attributeKey in log.TruncatedAttributes)
				{
					sbCurrentCulture.AppendLine();
					sbInvariant.AppendLine();
					// Here Description is read without a null fallback, so each truncated key must
					// have a definition in sourceConf.
					AppendAttributeDef(attributeKey, sourceConf.GetDefinition(attributeKey).Description, sbCurrentCulture, sbInvariant);
				}
				
				result.Add(new LogEntry(LogState.Warning, sbCurrentCulture.ToString(), sbInvariant.ToString()));
			}

			return result;
		}

		/// <summary>
		/// Emits one entry per catalogue whose new values were refused, naming the catalogue and
		/// listing the values. Severity follows catalogsImportMessageType in the same way as in
		/// FormatAdditionalCataloguesEntries.
		/// </summary>
		public static IEnumerable<LogEntry> FormatForbiddenCatalogEntries(DataImageCleanUpLog log, CatalogCollection catalogs, Dictionary<Guid,ItemsAction> catalogsImportMessageType)
		{
			var result = new List<LogEntry>();
			foreach (var catalogEntryValuesPair in log.ForbiddenNewCatalogeEntries.KeyValues)
			{
				// Duplicates are dropped before joining, so the values x, y, x become "'x', 'y'".
				var entryHs = new HashSet<string>(catalogEntryValuesPair.Value);
				var entries = string.Join(", ", entryHs.Select(entry => "'" + entry + "'" /*! no transation required*/));

				// If the Guid is not in the collection, the Guid's own text is used as the
				// catalogue name.
				var catalogName = catalogs[catalogEntryValuesPair.Key] == null
					? catalogEntryValuesPair.Key.ToString()
					: catalogs[catalogEntryValuesPair.Key].ToString();

				var level = LogState.Info;
				if(catalogsImportMessageType.ContainsKey(catalogEntryValuesPair.Key))
				{
					switch (catalogsImportMessageType[catalogEntryValuesPair.Key])
					{
						case ItemsAction.DoNotImport:
							return result;
						case ItemsAction.Add:
							level = LogState.Info;
							break;
						case ItemsAction.Ignore:
							level = LogState.Warning;
							break;
						case ItemsAction.Reject:
							level = LogState.Error;
							break;
						case ItemsAction.NotYetDetermined:
							break;
					}
				}

				result.Add(new LogEntry(level, 
					ResourceHelper.Format(typeof(CleanUpLogFormater), "ForbiddenCatalogEntries", catalogName, entries),
					ResourceHelper.FormatInvariant(typeof(CleanUpLogFormater), "ForbiddenCatalogEntries", catalogName, entries)));
			}
			return result;
		}

		/// <summary>
		/// Builds one Info entry whose header names the attribute group. attributeIdent is a
		/// resource key such as "PartAttribute", resolved separately for the current and the
		/// invariant culture.
		/// </summary>
		private static LogEntry FormatMissingAttributEntry(string attributeIdent, IEnumerable<Tuple<ushort, string>> attributes)
		{
			var sbCurrentCulture = new StringBuilder();
			sbCurrentCulture.Append(ResourceHelper.Format(typeof(CleanUpLogFormater), "MissingAttributes", ResourceHelper.Get(typeof(CleanUpLogFormater), attributeIdent)));
			var sbInvariant = new StringBuilder();
			sbInvariant.Append(ResourceHelper.FormatInvariant(typeof(CleanUpLogFormater), "MissingAttributes", ResourceHelper.GetInvariant(typeof(CleanUpLogFormater), attributeIdent)));

			foreach (var attribute in attributes)
			{
				sbCurrentCulture.AppendLine();
				sbInvariant.AppendLine();
				AppendAttributeDef(attribute.Item1, attribute.Item2, sbCurrentCulture, sbInvariant);
			}
			return new LogEntry(LogState.Info, sbCurrentCulture.ToString(), sbInvariant.ToString());
		}

		/// <summary>
		/// Appends "label n: description" to both builders. For example, key 4 with description
		/// "Order" gives "Key 4: Order" when the label resolves to "Key". A null description
		/// becomes the wrapped unknown-description text.
		/// </summary>
		private static void AppendAttributeDef(ushort key, string description, StringBuilder sbCurrentCulture, StringBuilder sbInvariant)
		{
			sbCurrentCulture.Append($"{ResourceHelper.Get(typeof(CleanUpLogFormater), "Key")} {key}: ");
			sbInvariant.Append($"{ResourceHelper.GetInvariant(typeof(CleanUpLogFormater), "Key")} {key}: ");
			sbCurrentCulture.Append(description ?? WrapSpecialString(ResourceHelper.Get(typeof(CleanUpLogFormater), "UnknownDescription")));
			sbInvariant.Append(description ?? WrapSpecialString(ResourceHelper.GetInvariant(typeof(CleanUpLogFormater), "UnknownDescription")));
		}

		/// <summary>
		/// Marks generated text so it can't be mistaken for a real name or description; "abc"
		/// becomes "&lt;&lt; abc &gt;&gt;".
		/// </summary>
		private static string WrapSpecialString(string content)
		{
			return $"<< {content} >>";
		}
	}
}
