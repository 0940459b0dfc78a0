using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData {
	/// <summary>
	/// Container for all catalog, attribute and type errors which occurred during the conversion to TDI and are later logged.
	/// </summary>
	public class TreeDataImageConverterErrorContext
	{
		/// <summary>Cached label used in the logger.</summary>
		private static readonly string _AttributeLabel = ResourceHelper.Get<TreeDataImageConverterErrorContext>("Attribute");
		/// <summary>Cached label used in the logger.</summary>
		private static readonly string _CatalogLabel = ResourceHelper.Get<TreeDataImageConverterErrorContext>("Catalog");
		/// <summary>Cached label used in the logger.</summary>
		private static readonly string _ColumnLabel = ResourceHelper.Get<TreeDataImageConverterErrorContext>("Column");
		/// <summary>Cached label used in the logger.</summary>
		private static readonly string _TypeLabel = ResourceHelper.Get<TreeDataImageConverterErrorContext>("Type");
		/// <summary>Cached label used in the logger.</summary>
		private static readonly string _ValueLabel = ResourceHelper.Get<TreeDataImageConverterErrorContext>("Value");


		/// <summary>Container for attributes which causes a conversion error.</summary>
		private readonly Dictionary<ushort, BasicErrorInformation<AttributeConversionError>> _AttributeConversionErrors =
			new Dictionary<ushort, BasicErrorInformation<AttributeConversionError>>();

		/// <summary>Container for catalog columns which causes a conversion error.</summary>
		private readonly Dictionary<Guid, Dictionary<ushort, BasicErrorInformation<CatalogColumnConversionError>>> _CatalogColumnConversionErrors =
			new Dictionary<Guid, Dictionary<ushort, BasicErrorInformation<CatalogColumnConversionError>>>();

		/// <summary>Container for catalog columns which are not found in the respective catalog.</summary>
		private readonly Dictionary<Guid, Dictionary<ushort, BasicErrorInformation<CatalogColumnError>>> _CatalogColumnErrors =
			new Dictionary<Guid, Dictionary<ushort, BasicErrorInformation<CatalogColumnError>>>();

		/// <summary>Container for referenced but unknown catalogs.</summary>
		private readonly HashSet<Guid> _ReferencedButUnknownCatalogs = new HashSet<Guid>();

		/// <summary>Container for referenced but unknown catalog columns.</summary>
		private readonly HashSet<ushort> _UnknownCatalogColumns = new HashSet<ushort>();

		/// <summary>Container for unknown characteristic attributes.</summary>
		private readonly HashSet<ushort> _UnknownCharacteristicAttributes = new HashSet<ushort>();

		/// <summary>Container for unknown measurement attributes.</summary>
		private readonly HashSet<ushort> _UnknownMeasurementAttributes = new HashSet<ushort>();

		/// <summary>Container for unknown part attributes.</summary>
		private readonly HashSet<ushort> _UnknownPartAttributes = new HashSet<ushort>();

		/// <summary>Container for unknown value attributes.</summary>
		private readonly HashSet<ushort> _UnknownValueAttributes = new HashSet<ushort>();

		/// <summary>Count of unknown characteristic attributes.</summary>
		private uint _UnknownCharacteristicAttributesCount;

		/// <summary>Count of unknown measurement attributes.</summary>
		private uint _UnknownMeasurementAttributesCount;

		/// <summary>Count of unknown part attributes.</summary>
		private uint _UnknownPartAttributesCount;

		/// <summary>Count of unknown value attributes.</summary>
		private uint _UnknownValueAttributesCount;


		/// <summary>Returns a formatted string for an item location.</summary>
		/// <param name="itemType">Type of the item</param>
		/// <param name="path">Location of the item</param>
		/// <param name="measurementIndex">Measurement index. Is only used if <paramref name="itemType" /> is a measurement or measurement value.</param>
		/// <returns>Formatted string with the item location.</returns>
		private static string FormatLocation(Entity itemType, PathInformation path, uint? measurementIndex) {
			// The result reads "<localized entity name> <-> <path>", plus " #<index>" for
			// measurements and values, e.g. "Measurement <-> /Part1/ #3".
			var builder = new StringBuilder();
			builder.Append("");
			builder.Append(ResourceHelper.Get<Entity>(itemType.ToString()));
			builder.Append(" <-> ");
			builder.Append(path);
			// Parts and characteristics carry no index, so any measurementIndex passed for them is
			// ignored; a null index for a measurement or value appends nothing after " #".
			if (itemType == Entity.Measurement || itemType == Entity.Value) {
				builder.Append(" #");
				builder.Append(measurementIndex);
			}

			return builder.ToString();
		}

		/// <summary>Adds a new conversion error for an attribute.</summary>
		public void AddAttributeConversionError(AttributeConversionError attributeConversionError) {
			// Errors are grouped by attribute key only: the first error for a key keeps its full
			// detail, later ones (even from other items or values) only raise AdditionalCounter.
			if (_AttributeConversionErrors.TryGetValue(attributeConversionError.AttributeKey, out BasicErrorInformation<AttributeConversionError> basicErrorInformation)) {
				basicErrorInformation.AdditionalCounter++;
				return;
			}

			_AttributeConversionErrors.Add(attributeConversionError.AttributeKey, new BasicErrorInformation<AttributeConversionError> { Detail = attributeConversionError });
		}

		/// <summary>Adds a new conversion error for a catalog column.</summary>
		public void AddCatalogColumnConversionError(CatalogColumnConversionError catalogColumnConversionError) {
			// First error for this catalog: create its column table seeded with this error and
			// stop, so the lookup below only runs for known catalogs.
			if (!_CatalogColumnConversionErrors.TryGetValue(catalogColumnConversionError.CatalogGuid, out Dictionary<ushort, BasicErrorInformation<CatalogColumnConversionError>> catalogColumnCache)) {
				var newCatalogColumnCache = new Dictionary<ushort, BasicErrorInformation<CatalogColumnConversionError>> { { catalogColumnConversionError.ColumnKey, new BasicErrorInformation<CatalogColumnConversionError> { Detail = catalogColumnConversionError } } };
				_CatalogColumnConversionErrors.Add(catalogColumnConversionError.CatalogGuid, newCatalogColumnCache);
				return;
			}

			// Within one catalog, errors are grouped by column key; the first detail is kept and
			// repeats only increment AdditionalCounter.
			if (catalogColumnCache.TryGetValue(catalogColumnConversionError.ColumnKey, out BasicErrorInformation<CatalogColumnConversionError> basicErrorInformation)) {
				basicErrorInformation.AdditionalCounter++;
				return;
			}

			catalogColumnCache.Add(catalogColumnConversionError.ColumnKey, new BasicErrorInformation<CatalogColumnConversionError> { Detail = catalogColumnConversionError });
		}

		/// <summary>Adds a new error for a catalog column.</summary>
		public void AddCatalogColumnError(CatalogColumnError catalogColumnError) {
			// Same grouping as for conversion errors: catalog GUID first, then column key, first
			// detail wins.
			if (!_CatalogColumnErrors.TryGetValue(catalogColumnError.CatalogGuid, out Dictionary<ushort, BasicErrorInformation<CatalogColumnError>> catalogColumnCache)) {
				var newCatalogColumnCache = new Dictionary<ushort, BasicErrorInformation<CatalogColumnError>> { { catalogColumnError.ColumnKey, new BasicErrorInformation<CatalogColumnError> { Detail = catalogColumnError } } };
				_CatalogColumnErrors.Add(catalogColumnError.CatalogGuid, newCatalogColumnCache);
				return;
			}

			if (catalogColumnCache.TryGetValue(catalogColumnError.ColumnKey, out BasicErrorInformation<CatalogColumnError> basicErrorInformation)) {
				basicErrorInformation.AdditionalCounter++;
				return;
			}

			catalogColumnCache.Add(catalogColumnError.ColumnKey, new BasicErrorInformation<CatalogColumnError> { Detail = catalogColumnError });
		}

		/// <summary>Adds a new referenced but unknown catalog.</summary>
		public void AddReferencedButUnknownCatalog(Guid catalog) {
			// Duplicates collapse in the set, so each catalog is reported once no matter how often
			// it is referenced.
			_ReferencedButUnknownCatalogs.Add(catalog);
		}

		/// <summary>Adds a new unknown attribute.</summary>
		public void AddUnknownAttribute(Entity targetEntity, ushort key) {
			// Each entity keeps two figures: the counter counts every occurrence, the set holds
			// distinct keys. Reporting "5 unknown attributes" with "Affected: K10, K12" relies on
			// both.
			switch (targetEntity) {
				case Entity.Part:
					_UnknownPartAttributesCount++;
					_UnknownPartAttributes.Add(key);
					break;
				case Entity.Characteristic:
					_UnknownCharacteristicAttributesCount++;
					_UnknownCharacteristicAttributes.Add(key);
					break;
				case Entity.Measurement:
					_UnknownMeasurementAttributesCount++;
					_UnknownMeasurementAttributes.Add(key);
					break;
				case Entity.Value:
					_UnknownValueAttributesCount++;
					_UnknownValueAttributes.Add(key);
					break;
				// Only the four entity kinds with attribute tables are accepted; anything else is
				// rejected rather than silently dropped.
				default:
					throw new ArgumentException("targetEntity must be either part, characteristic, measurement or value");
			}
		}

		/// <summary>Adds a new unknown catalog column.</summary>
		public void AddUnknownCatalogAttribute(ushort key) {
			// Only distinct keys are kept; no occurrence count exists for unknown catalog columns.
			_UnknownCatalogColumns.Add(key);
		}

		/// <summary>Adds formatted strings for attribute conversion errors to <paramref name="resultEntries" /> for logging.</summary>
		/// <param name="resultEntries">List of <see cref="LogEntry" /> to which the entries are added.</param>
		private void FormatAttributeConversionErrors(ICollection<LogEntry> resultEntries) {
			foreach (KeyValuePair<ushort, BasicErrorInformation<AttributeConversionError>> attributeConversionError in _AttributeConversionErrors) {
				string attributeType = ResourceHelper.Get<AttributeType>(attributeConversionError.Value.Detail.AttributeType.ToString());

				var reportBuilder = new StringBuilder();
				// The trailing " " before each line break belongs to the established log text
				// layout; keep it so existing log output stays identical.
				reportBuilder.Append(ResourceHelper.Format<TreeDataImageConverterErrorContext>("AttributeConversionError", $"K{attributeConversionError.Value.Detail.AttributeKey}", attributeType)).AppendLine(" ");
				string location = FormatLocation(attributeConversionError.Value.Detail.ItemType, attributeConversionError.Value.Detail.Path, attributeConversionError.Value.Detail.MeasurementIndex);
				reportBuilder.Append(location).AppendLine(" ");
				reportBuilder.Append(_AttributeLabel).Append(" <-> ").Append('K').Append(attributeConversionError.Value.Detail.AttributeKey).AppendLine(" ");
				reportBuilder.Append(_TypeLabel).Append(" <-> ").Append(attributeType).AppendLine(" ");
				reportBuilder.Append(_ValueLabel).Append(" <-> ").Append(attributeConversionError.Value.Detail.DisplayValue);

				// AdditionalCounter excludes the first occurrence, e.g. 4 identical errors yield
				// the detail once plus "3 additional values".
				if (attributeConversionError.Value.AdditionalCounter > 0) {
					reportBuilder.AppendLine(" ").Append(ResourceHelper.Format<TreeDataImageConverterErrorContext>("AdditionalValues", attributeConversionError.Value.AdditionalCounter));
				}

				resultEntries.Add(new LogEntry(LogState.Error, reportBuilder.ToString()));
			}
		}

		/// <summary>Adds formatted strings for catalog column conversion errors to <paramref name="resultEntries" /> for logging.</summary>
		/// <param name="resultEntries">List of <see cref="LogEntry" /> to which the entries are added.</param>
		private void FormatCatalogColumnConversionErrors(ICollection<LogEntry> resultEntries) {
			foreach (KeyValuePair<Guid, Dictionary<ushort, BasicErrorInformation<CatalogColumnConversionError>>> catalog in _CatalogColumnConversionErrors) {
				foreach (KeyValuePair<ushort, BasicErrorInformation<CatalogColumnConversionError>> column in catalog.Value) {
					string attributeType = ResourceHelper.Get<AttributeType>(column.Value.Detail.AttributeType.ToString());
					// Message arguments are the attribute key with a "K" prefix, the catalog
					// display name and the localized type name, in that order, matching the
					// resource placeholders.
					string message = ResourceHelper.Format<TreeDataImageConverterErrorContext>("CatalogColumnsConversionError", $"K{column.Value.Detail.AttributeKey}", column.Value.Detail.CatalogDisplayName, attributeType);

					var reportBuilder = new StringBuilder();
					reportBuilder.Append(message).AppendLine(" ");
					string location = FormatLocation(column.Value.Detail.ItemType, column.Value.Detail.Path, column.Value.Detail.MeasurementIndex);
					reportBuilder.Append(location).AppendLine(" ");
					reportBuilder.Append(_AttributeLabel).Append(" <-> ").Append('K').Append(column.Value.Detail.AttributeKey).AppendLine(" ");
					reportBuilder.Append(_CatalogLabel).Append(" <-> ").Append(column.Value.Detail.CatalogDisplayName).AppendLine(" ");
					reportBuilder.Append(_ColumnLabel).Append(" <-> ").Append('K').Append(column.Value.Detail.ColumnKey).AppendLine(" ");
					reportBuilder.Append(_ValueLabel).Append(" <-> ").Append(column.Value.Detail.DisplayValue).AppendLine(" ");
					// Unlike the other reports, the type line comes last here, so the value line
					// ends with a line break.
					reportBuilder.Append(_TypeLabel).Append(" <-> ").Append(attributeType);

					if (column.Value.AdditionalCounter > 0) {
						reportBuilder.AppendLine(" ").Append(ResourceHelper.Format<TreeDataImageConverterErrorContext>("AdditionalValues", column.Value.AdditionalCounter));
					}

					resultEntries.Add(new LogEntry(LogState.Error, reportBuilder.ToString()));
				}
			}
		}

		/// <summary>Adds formatted strings for catalog column errors to <paramref name="resultEntries" /> for logging.</summary>
		/// <param name="resultEntries">List of <see cref="LogEntry" /> to which the entries are added.</param>
		private void FormatCatalogColumnErrors(ICollection<LogEntry> resultEntries) {
			foreach (KeyValuePair<Guid, Dictionary<ushort, BasicErrorInformation<CatalogColumnError>>> catalog in _CatalogColumnErrors) {
				foreach (KeyValuePair<ushort, BasicErrorInformation<CatalogColumnError>> column in catalog.Value) {
					// This message has no type argument, since a missing column involves no type
					// conversion.
					string message = ResourceHelper.Format<TreeDataImageConverterErrorContext>("CatalogColumnsError", $"K{column.Value.Detail.AttributeKey}", column.Value.Detail.CatalogDisplayName);

					var reportBuilder = new StringBuilder();
					reportBuilder.Append(message).AppendLine(" ");
					string location = FormatLocation(column.Value.Detail.ItemType, column.Value.Detail.Path, column.Value.Detail.MeasurementIndex);
					reportBuilder.Append(location).AppendLine(" ");
					reportBuilder.Append(_AttributeLabel).Append(" <-> ").Append('K').Append(column.Value.Detail.AttributeKey).AppendLine(" ");
					reportBuilder.Append(_CatalogLabel).Append(" <-> ").Append(column.Value.Detail.CatalogDisplayName).AppendLine(" ");
					reportBuilder.Append(_ColumnLabel).Append(" <-> ").Append('K').Append(column.Value.Detail.ColumnKey).AppendLine(" ");
					reportBuilder.Append(_ValueLabel).Append(" <-> ").Append(column.Value.Detail.DisplayValue);

					if (column.Value.AdditionalCounter > 0) {
						reportBuilder.AppendLine(" ").Append(ResourceHelper.Format<TreeDataImageConverterErrorContext>("AdditionalValues", column.Value.AdditionalCounter));
					}

					resultEntries.Add(new LogEntry(LogState.Error, reportBuilder.ToString()));
				}
			}
		}

		/// <summary>Formats all conversion errors into a list of <see cref="LogEntry" />.</summary>
		public List<LogEntry> FormatLogEntries() {
			// Order sets the log order: warnings for unknown attributes first, then per-item
			// errors, then the summary errors for inconsistent catalogs and columns.
			var logEntries = new List<LogEntry>();

			FormatUnknownAttributeErrors(logEntries);
			FormatAttributeConversionErrors(logEntries);
			FormatCatalogColumnErrors(logEntries);
			FormatCatalogColumnConversionErrors(logEntries);
			FormatReferencedButUnknownCatalogs(logEntries);
			FormatUnknownCatalogColumns(logEntries);

			return logEntries;
		}

		/// <summary>Adds formatted strings for referenced but unknown catalogs to <paramref name="resultEntries" /> for logging.</summary>
		/// <param name="resultEntries">List of <see cref="LogEntry" /> to which the entries are added.</param>
		private void FormatReferencedButUnknownCatalogs(ICollection<LogEntry> resultEntries) {
			// An empty set adds no entry at all, not an empty message.
			if (_ReferencedButUnknownCatalogs.Count < 1) {
				return;
			}

			// All unknown catalogs go into one combined entry, e.g. "guidA, guidB".
			string guids = string.Join(", ", _ReferencedButUnknownCatalogs);
			string message = ResourceHelper.Format<TreeDataImageConverterErrorContext>("InconsistentCatalogsError", guids);
			resultEntries.Add(new LogEntry(LogState.Error, message));
		}

		/// <summary>Adds formatted strings for unknown attribute errors to <paramref name="resultEntries" /> for logging.</summary>
		/// <param name="resultEntries">List of <see cref="LogEntry" /> to which the entries are added.</param>
		private void FormatUnknownAttributeErrors(List<LogEntry> resultEntries) {
			FormatUnknownAttributeErrorsInternal(Entity.Part, resultEntries);
			FormatUnknownAttributeErrorsInternal(Entity.Characteristic, resultEntries);
			FormatUnknownAttributeErrorsInternal(Entity.Measurement, resultEntries);
			FormatUnknownAttributeErrorsInternal(Entity.Value, resultEntries);
		}

		/// <summary>Formats a single collection of unknown attributes of type <paramref name="entity" /> and adds the formatted message to <paramref name="resultEntries" />.</summary>
		private void FormatUnknownAttributeErrorsInternal(Entity entity, ICollection<LogEntry> resultEntries) {
			string message;
			HashSet<ushort> attributeCollection;

			// The message is built before the emptiness check below; for an entity with no unknown
			// attributes it is discarded.
			switch (entity) {
				case Entity.Part:
					message = ResourceHelper.Format<TreeDataImageConverterErrorContext>("UnknownPartAttributesError", _UnknownPartAttributesCount);
					attributeCollection = _UnknownPartAttributes;
					break;
				case Entity.Characteristic:
					message = ResourceHelper.Format<TreeDataImageConverterErrorContext>("UnknownCharacteristicAttributesError", _UnknownCharacteristicAttributesCount);
					attributeCollection = _UnknownCharacteristicAttributes;
					break;
				case Entity.Measurement:
					message = ResourceHelper.Format<TreeDataImageConverterErrorContext>("UnknownMeasurementAttributesError", _UnknownMeasurementAttributesCount);
					attributeCollection = _UnknownMeasurementAttributes;
					break;
				case Entity.Value:
					// The resource key says "MeasuredValue" while the entity is Value; the key
					// must match the resource file entry.
					message = ResourceHelper.Format<TreeDataImageConverterErrorContext>("UnknownMeasuredValueAttributesError", _UnknownValueAttributesCount);
					attributeCollection = _UnknownValueAttributes;
					break;
				default:
					throw new ArgumentException("entity must be either part, characteristic, measurement or value");
			}

			// Empty sets produce no warning, so an entity without unknown attributes leaves no
			// trace in the log.
			if (attributeCollection.Count < 1) {
				return;
			}

			// Keys appear in set enumeration order, which is not sorted, e.g. "K5, K2".
			string keys = string.Join(", ", attributeCollection.Select(key => "K" + key));
			var reportBuilder = new StringBuilder();
			reportBuilder.Append(message).AppendLine(" ");
			reportBuilder.Append(ResourceHelper.Format<TreeDataImageConverterErrorContext>("AffectedAttributes", keys));

			// Unknown attributes are logged as warnings, while all other problems in this class
			// are errors.
			resultEntries.Add(new LogEntry(LogState.Warning, reportBuilder.ToString()));
		}

		/// <summary>Adds formatted strings for unknown catalog column errors to <paramref name="resultEntries" /> for logging.</summary>
		/// <param name="resultEntries">List of <see cref="LogEntry" /> to which the entries are added.</param>
		private void FormatUnknownCatalogColumns(ICollection<LogEntry> resultEntries) {
			if (_UnknownCatalogColumns.Count < 1) {
				return;
			}

			// Unlike attribute keys, column keys are listed without the "K" prefix.
			string keys = string.Join(", ", _UnknownCatalogColumns);
			string message = ResourceHelper.Format<TreeDataImageConverterErrorContext>("InconsistentColumnsError", keys);
			resultEntries.Add(new LogEntry(LogState.Error, message));
		}
	}
}
