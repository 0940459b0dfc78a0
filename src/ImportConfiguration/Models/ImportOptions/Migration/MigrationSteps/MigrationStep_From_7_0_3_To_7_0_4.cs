/*
 * Upgrades LegacyCsv import options from 7.0.3 to 7.0.4 by giving each typed column definition in
 * CustomCsvFragment a ColumnAttributeTypes entry. DoMigration and MigrateLegacyCsv first check the
 * format and the presence of the fragment. Both layout configurations then go through the same
 * column pass. Attribute columns receive a default array from an embedded snippet chosen by the
 * column's own BasicCsvLayout, and other typed columns get the key as null. Columns or snippets
 * that cannot be handled are logged and skipped without stopping the pass.
 */
using System;
using System.Linq;
using System.Reflection;
using log4net;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
    /// <summary>
    /// This migration step handles the migration of file version 7.0.3 to file version 7.0.4. 
    /// </summary>
    public class MigrationStep_From_7_0_3_To_7_0_4 : AbstractMigrationStep
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="MigrationStep_From_7_0_3_To_7_0_4" /> class.
        /// </summary>
        public MigrationStep_From_7_0_3_To_7_0_4() : base(MigrationVersions.V7_0_3_0, MigrationVersions.V7_0_4_0)
        {
        }

        /// <summary>
        /// Folder segment for this step's snippets, appended to the shared JsonSnippets resource
        /// namespace.
        /// </summary>
        private const string JsonSnippetResourceSubDirectory = "From_7_0_3_to_7_0_4";

        private static readonly ILog Log = LogManager.GetLogger(nameof(MigrationStep_From_7_0_3_To_7_0_4));

        /// <inheritdoc />
        protected override void DoMigration(JObject jObject)
        {
            // A tree without ParserOptions, with another ImportFormat, or without
            // CustomCsvFragment is returned unchanged.
            var parserOptionsObject = jObject.SelectToken("ParserOptions") as JObject;
            if (parserOptionsObject == null)
            {
                return;
            }

            // add everything for LegacyCsv non-visible options
            var importFormatValue = jObject.SelectToken("ImportFormat") as JValue;
            if (importFormatValue != null && importFormatValue.Value.ToString().Equals("LegacyCsv"))
            {
                MigrateLegacyCsv(parserOptionsObject);
            }
        }

        private void MigrateLegacyCsv(JObject parserOptionsObject)
        {
            var customCsvFragmentObject = parserOptionsObject.SelectToken("CustomCsvFragment") as JObject;
            if (customCsvFragmentObject == null)
            {
                return;
            }

            MigrateCustomCsvFragment(customCsvFragmentObject);
        }

        private void MigrateCustomCsvFragment(JObject customCsvFragmentObject)
        {
            //migration OneMeasuredValuePerRowProperties
            var oneMeasuredValuePerRowPropertiesObject = customCsvFragmentObject.SelectToken("OneMeasuredValuePerRowConfiguration") as JObject;
            // If OneMeasuredValuePerRowConfiguration is missing or empty, only that layout is
            // skipped; the other layout below is still migrated.
            var oneMvPerRowFirstToken = oneMeasuredValuePerRowPropertiesObject?.First;
            if (oneMvPerRowFirstToken != null)
            {
                // The column list is the value of the configuration's first property, taken by
                // position rather than by name.
                MigrateAttributeColumnsDefinitions(oneMvPerRowFirstToken.First);
            }

            //migration OneMeasurementPerRowProperties
            var oneMeasurementPerRowPropertiesObject = customCsvFragmentObject.SelectToken("OneMeasurementPerRowConfiguration") as JObject;
            var oneMPerRowFirstToken = oneMeasurementPerRowPropertiesObject?.First;
            if (oneMPerRowFirstToken == null)
            {
                return;
            }

            MigrateAttributeColumnsDefinitions(oneMPerRowFirstToken.First);
        }

        private void MigrateAttributeColumnsDefinitions(JToken columnDefinitionsList)
        {
            // Each column is decided in order: no type, then a non-Attribute type, then Attribute
            // columns by layout. Each decision ends that column with continue.
            foreach (var token in columnDefinitionsList.Children())
            {
                var columnDefinitionObject = token as JObject;
                var columnDefinitionTypeValue = columnDefinitionObject?.SelectToken("ColumnDefinitionType") as JValue;
                if (columnDefinitionTypeValue == null)
                {
                    Log.Warn("Empty ColumnDefinitionType detected. Upgrade will not be complete.");
                    continue;
                }

                // The comparison uses the enum name, so a type stored as a number counts as
                // non-Attribute and gets a null ColumnAttributeTypes.
                if (columnDefinitionTypeValue.Value.ToString() != ColumnDefinitionType.Attribute.ToString())
                {
                    columnDefinitionObject.Add("ColumnAttributeTypes", null);
                    continue;
                }

                // The layout is read from the column definition itself, not taken from the
                // configuration list that holds it. An Attribute column without a layout gets no
                // ColumnAttributeTypes at all.
                var basicCsvLayoutValue = columnDefinitionObject?.SelectToken("BasicCsvLayout") as JValue;
                if (basicCsvLayoutValue == null)
                {
                    Log.Warn("Empty BasicCsvLayout detected. Upgrade will not be complete.");
                    continue;
                }

                // Example: a column with ColumnDefinitionType "Attribute" and BasicCsvLayout
                // "OneMeasurementPerRow" fails this test, matches the next one, and receives the
                // array from Csv_ColumnAttributeTypesOneMeasurementPerRow.json.
                if (basicCsvLayoutValue.Value.ToString().Equals(BasicCsvLayout.OneMeasuredValuePerRow.ToString()))
                {
                    MigrateAttributeTypes(columnDefinitionObject, "ColumnAttributeTypes", "Csv_ColumnAttributeTypesOneMeasuredValuePerRow.json");
                    continue;
                }

                if (basicCsvLayoutValue.Value.ToString().Equals(BasicCsvLayout.OneMeasurementPerRow.ToString()))
                {
                    MigrateAttributeTypes(columnDefinitionObject, "ColumnAttributeTypes", "Csv_ColumnAttributeTypesOneMeasurementPerRow.json");
                    continue;
                }

                // Reached only for Attribute columns whose layout names neither known layout; such
                // a column is left without ColumnAttributeTypes.
                Log.Warn($"Unknown BasicCsvLayout '{basicCsvLayoutValue.Value}' detected. Upgrade will not be complete.");
            }
        }

        /// <summary>
        /// Adds the array only when the column lacks an array under that name. The same name is
        /// used to look up the key in the column and to pick it out of the snippet, so the snippet
        /// must hold its array under the identical key.
        /// </summary>
        private void MigrateAttributeTypes(JObject columnDefinitionObject, string columnAttributeTypesName, string jsonResource)
        {
            var columnAttributeTypesValue = columnDefinitionObject.SelectToken(columnAttributeTypesName) as JArray;
            if (columnAttributeTypesValue == null)
            {
                // A null result from the reader, a snippet without the key, or a non-array value
                // under it all end in the warning below and leave the column unchanged.
                columnAttributeTypesValue =
                    JsonSnippetReader.ReadEmbeddedResource(Assembly.GetExecutingAssembly(), "Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Resources.JsonSnippets." + JsonSnippetResourceSubDirectory, jsonResource)?.SelectToken(columnAttributeTypesName) as
                        JArray;
                if (columnAttributeTypesValue != null)
                {
                    columnDefinitionObject.Add(columnAttributeTypesName, columnAttributeTypesValue);
                }
                else
                {
                    Log.Warn("Cannot add ColumnAttributeTypes in ImportOptionsUpgradeHandler for LegacyCsv ImportOption.");
                }
            }
        }
    }
}
