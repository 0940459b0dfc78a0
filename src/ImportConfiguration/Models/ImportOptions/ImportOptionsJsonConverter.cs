/*
 * Reads the import format named in a JSON import-options object and maps it to a known format. The
 * converter uses that format to choose which options object to build when deserializing. The
 * static `ExtractImportFormat` is also called directly by `ImportOptionsSource` to validate a tree
 * without deserializing it.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions
{
    using System;

    using Zenlelio.WELVIREL.PiWeb.Serialization.Json.Linq;
    using Factories.Exceptions;
    using ImportFormats;
    using Newtonsoft.Json.Linq;

    public class ImportOptionsJsonConverter : JsonIntrusiveLinqConverter
    {
        /// <summary>
        /// Accepts `ImportOptionsBase` and every type derived from it.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(ImportOptionsBase).IsAssignableFrom(objectType);
        }

        /// <summary>
        /// The options instance for a token is chosen by the format named inside that token, so an
        /// unreadable or unknown format fails here with an `ImportOptionsException`.
        /// </summary>
        protected override object Create(JToken token, Type objectType)
        {
            return DefaultImportOptionsBuilder.Build(ExtractImportFormat(token));
        }

        /// <summary>
        /// The checks run in order, and each has its own message: the token must be an object, it
        /// must have an "ImportFormat" entry, and that entry must be a scalar. Retired format IDs
        /// are rejected before the lookup, so they raise the more specific
        /// `ImportOptionsNoLongerSupported` instead of "unknown".
        /// </summary>
        public static AbstractImportFormat ExtractImportFormat(JToken jToken)
        {
            if (!(jToken is JObject))
                throw new ImportOptionsException("Cannot read format identifier (parent is not an object).");

            var tokenFormatValue = jToken["ImportFormat"];

            if (tokenFormatValue == null)
                throw new ImportOptionsException("Cannot read format identifier (entry does not exist).");

            // A nested object or array gives null here and is reported as corrupted. A scalar such
            // as 5 converts to the string "5", which then goes to the format lookup.
            var formatName = tokenFormatValue is JValue ? tokenFormatValue.ToObject<string>() : null;

            if (formatName == null)
                throw new ImportOptionsException("Cannot read format identifier (entry structure is corrupted).");

            if (ImportFormatCollection.GetNoLongerSupportedFormatIds().Contains(formatName))
                throw new ImportOptionsNoLongerSupported($"Import format '{formatName}' is no longer supported.");

            var format = ImportFormatCollection.GetFormat(formatName, true);

            if (format == null)
                throw new ImportOptionsException($"Unknown format identifier: {tokenFormatValue}");

            return format;
        }
    }
}
