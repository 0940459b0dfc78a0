/*
 * Upgrades LegacyCsv import options from 7.0.2 to 7.0.3 by extending CustomCsvFragment in place.
 * Trees with another format, no ParserOptions or no CustomCsvFragment are left unchanged.
 * MigrateLegacyCsv adds a GeneralHeaderSynthesisConfiguration from an embedded snippet when it is
 * missing, then walks the column definitions of both CSV layouts. In the
 * one-measured-value-per-row layout, characteristic-name columns receive a default
 * ColumnCharacteristicNameConfiguration and other typed columns get that key as null. In the
 * one-measurement-per-row layout, every typed column gets null. Problems with single columns or
 * snippets are logged and skipped.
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
    /// This migration step handles the migration of file version 7.0.2 to file version 7.0.3. 
    /// </summary>
    public class MigrationStep_From_7_0_2_To_7_0_3 : AbstractMigrationStep
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="MigrationStep_From_7_0_2_To_7_0_3" /> class.
        /// </summary>
        public MigrationStep_From_7_0_2_To_7_0_3() : base(MigrationVersions.V7_0_2_0, MigrationVersions.V7_0_3_0)
        {
        }

        /// <summary>
        /// Folder segment for this step's snippets, appended to the shared JsonSnippets resource
        /// namespace.
        /// </summary>
        private const string JsonSnippetResourceSubDirectory = "From_7_0_2_to_7_0_3";

        private static readonly ILog Log = LogManager.GetLogger(nameof(MigrationStep_From_7_0_2_To_7_0_3));

        /// <inheritdoc />
        protected override void DoMigration(JObject jObject)
        {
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
            // Without CustomCsvFragment there is nothing to extend; this step never creates that
            // fragment.
            var customCsvFragmentObject = parserOptionsObject.SelectToken("CustomCsvFragment") as JObject;
            if (customCsvFragmentObject == null)
            {
                return;
            }

            // add GeneralHeaderSynthesisConfiguration object
            var generalHeaderSynthesisConfigurationObject = customCsvFragmentObject.SelectToken("GeneralHeaderSynthesisConfiguration") as JObject;
            // The snippet object is added only when the key is missing. If the snippet fails to
            // load, the key stays absent and the column passes below still run.
            if (generalHeaderSynthesisConfigurationObject == null)
            {
                generalHeaderSynthesisConfigurationObject = JsonSnippetReader
                    .ReadEmbeddedResource(Assembly.GetExecutingAssembly(), "Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Resources.JsonSnippets." + JsonSnippetResourceSubDirectory, "Csv_GeneralHeaderSynthesisConfiguration.json")
                    ?.SelectToken("GeneralHeaderSynthesisConfiguration") as JObject;
                if (generalHeaderSynthesisConfigurationObject != null)
                {
                    customCsvFragmentObject.Add("GeneralHeaderSynthesisConfiguration", generalHeaderSynthesisConfigurationObject);
                }
                else
                {
                    Log.Warn("Cannot add GeneralHeaderSynthesisConfiguration in ImportOptionsUpgradeHandler for LegacyCsv ImportOption.");
                }
            }

            // Both layouts are processed in turn on the same fragment, and either one may be
            // missing.
            MigrateOneMeasuredValuePerRow(customCsvFragmentObject);
            MigrateOneMeasurementPerRow(customCsvFragmentObject);
        }

        private void MigrateOneMeasuredValuePerRow(JObject customCsvFragmentObject)
        {
            //migration OneMeasuredValuePerRowProperties
            var oneMeasuredValuePerRowPropertiesObject = customCsvFragmentObject.SelectToken("OneMeasuredValuePerRowConfiguration") as JObject;
            // The first First is the configuration's first property, and the next First is that
            // property's value. The column list is therefore taken by position, not by name. A
            // missing or empty configuration returns early.
            var oneMvPerRowFirstToken = oneMeasuredValuePerRowPropertiesObject?.First;
            if (oneMvPerRowFirstToken == null)
            {
                return;
            }

            MigrateOneMeasuredValuePerRowColumnDefinitions(oneMvPerRowFirstToken.First);
        }

        private void MigrateOneMeasuredValuePerRowColumnDefinitions(JToken columnDefinitionsList)
        {
            // Each child is checked on its own. A child that is not an object, or that has no
            // ColumnDefinitionType, is warned about and skipped, and the remaining children are
            // still processed.
            foreach (var token in columnDefinitionsList.Children())
            {
                var columnDefinitionObject = token as JObject;
                var columnDefinitionTypeValue = columnDefinitionObject?.SelectToken("ColumnDefinitionType") as JValue;
                if (columnDefinitionTypeValue == null)
                {
                    Log.Warn("Empty column definition type detected. Maybe upgrade will not complete.");
                    continue;
                }

                // ToString on the enum gives its name, so the type must be stored as the name
                // text; a stored number is treated as a non-CharacteristicName column.
                if (columnDefinitionTypeValue.Value.ToString() != ColumnDefinitionType.CharacteristicName.ToString())
                {
                    // Columns of any other type get the key explicitly, with a JSON null value.
                    columnDefinitionObject.Add("ColumnCharacteristicNameConfiguration", null);
                    continue;
                }

                var columnCharacteristicNameConfigurationObject = columnDefinitionObject.SelectToken("ColumnCharacteristicNameConfiguration") as JObject;
                if (columnCharacteristicNameConfigurationObject == null)
                {
                    // A characteristic-name column that already has an object here keeps it.
                    // Otherwise the default comes from the snippet's property of the same name.
                    columnCharacteristicNameConfigurationObject = (JsonSnippetReader
                            .ReadEmbeddedResource(Assembly.GetExecutingAssembly(), "Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Resources.JsonSnippets." + JsonSnippetResourceSubDirectory, "Csv_ColumnCharacteristicNameConfiguration.json")
                            ?.SelectToken("ColumnCharacteristicNameConfiguration")) as JObject;

                    if (columnCharacteristicNameConfigurationObject != null)
                    {
                        columnDefinitionObject.Add("ColumnCharacteristicNameConfiguration", columnCharacteristicNameConfigurationObject);
                    }
                    else
                    {
                        Log.Warn("Cannot add ColumnCharacteristicNameConfiguration in ImportOptionsUpgradeHandler for LegacyCsv ImportOption.");
                    }
                }
            }
        }

        private void MigrateOneMeasurementPerRow(JObject customCsvFragmentObject)
        {
            //migration OneMeasurementPerRowProperties
            var oneMeasurementPerRowPropertiesObject = customCsvFragmentObject.SelectToken("OneMeasurementPerRowConfiguration") as JObject;
            // The column list is taken by position, as in the other layout; a missing or empty
            // configuration ends the step here.
            var oneMPerRowFirstToken = oneMeasurementPerRowPropertiesObject?.First;
            if (oneMPerRowFirstToken == null)
            {
                return;
            }

            MigrateOneMeasurementPerRowColumnDefinitions(oneMPerRowFirstToken.First);
        }

        private void MigrateOneMeasurementPerRowColumnDefinitions(JToken columnDefinitionsList)
        {
            foreach (var token in columnDefinitionsList.Children())
            {
                var columnDefinitionObject = token as JObject;

                var columnDefinitionTypeValue = columnDefinitionObject?.SelectToken("ColumnDefinitionType") as JValue;
                if (columnDefinitionTypeValue == null)
                {
                    Log.Warn("Empty column definition type detected. Maybe upgrade will not complete.");
                    continue;
                }

                // Unlike the other layout, the column type is not inspected here: every column
                // with any ColumnDefinitionType gets a null ColumnCharacteristicNameConfiguration.
                columnDefinitionObject.Add("ColumnCharacteristicNameConfiguration", null);
            }
        }
    }
}
