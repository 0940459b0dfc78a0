/*
 * Upgrades an import-options JSON tree from 7.0.1 to 7.0.2 in place by adding properties the newer
 * format expects, and never overwrites a value that is already present. DoMigration reads
 * ParserOptions and ImportFormat once and then decides what to add. Most formats get an
 * EncodingFragment, and MergeOptions gets its rounding settings. LegacyCsv alone also gets five
 * whole fragments copied from JSON snippets embedded in this assembly. Each helper looks up its
 * target first and fills only what is missing, so running the step on an already migrated tree
 * adds nothing. A snippet that cannot be read is logged as a warning and its fragment stays
 * absent; the migration does not fail.
 */
using System;
using System.Reflection;
using log4net;
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
    /// <summary>
    /// This migration step handles the migration of file version 7.0.1 to file version 7.0.2. 
    /// </summary>
    public class MigrationStep_From_7_0_1_To_7_0_2 : AbstractMigrationStep
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="MigrationStep_From_7_0_1_To_7_0_2" /> class.
        /// </summary>
        public MigrationStep_From_7_0_1_To_7_0_2() : base(MigrationVersions.V7_0_1_0, MigrationVersions.V7_0_2_0)
        {
        }

        /// <summary>
        /// Folder segment appended to the embedded-resource namespace, so this step reads only the
        /// snippets under ...Resources.JsonSnippets.From_7_0_1_to_7_0_2.
        /// </summary>
        private const string JsonSnippetResourceSubDirectory = "From_7_0_1_to_7_0_2";

        /// <summary>
        /// Shared by all instances of this step; it is used only to warn when a snippet cannot be
        /// loaded and a fragment is left out.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(nameof(MigrationStep_From_7_0_1_To_7_0_2));

        /// <inheritdoc />
        protected override void DoMigration(JObject jObject)
        {
            // Without a ParserOptions object the whole step does nothing. Because this return
            // comes first, MergeOptions is also left unmigrated in that case, even though it sits
            // outside ParserOptions.
            var parserOptionsObject = jObject.SelectToken("ParserOptions") as JObject;
            if (parserOptionsObject == null)
            {
                return;
            }

            // add EncodingFragment object
            var importFormatValue = jObject.SelectToken("ImportFormat") as JValue;
            // Prf, LegacyPtx and LegacyQdb get no encoding settings; every other named format,
            // LegacyCsv included, does. A missing ImportFormat skips this step. The comparison is
            // exact and case-sensitive, so "prf" would still receive an EncodingFragment.
            if (importFormatValue != null && !importFormatValue.Value.ToString().Equals("Prf") && !importFormatValue.Value.ToString().Equals("LegacyPtx") && !importFormatValue.Value.ToString().Equals("LegacyQdb"))
            {
                MigrateEncodingFragment(parserOptionsObject);
            }

            // MergeOptions is migrated for every import format; it depends only on its own
            // presence.
            var mergeOptionsObject = jObject.SelectToken("MergeOptions") as JObject;
            if (mergeOptionsObject != null)
            {
                MigrateMergeOptions(mergeOptionsObject);
            }

            // add everything for LegacyCsv non-visible options
            if (importFormatValue != null && importFormatValue.Value.ToString().Equals("LegacyCsv"))
            {
                // The five LegacyCsv fragments are independent of each other: if one snippet
                // fails, that failure is logged and the next fragment is still attempted.
                MigrateGeneralCsvFragment(parserOptionsObject);
                MigrateCustomCsvFragment(parserOptionsObject);

                MigrateMandatoryFieldFargment(parserOptionsObject);
                MigrateMappingFragment(parserOptionsObject);
                MigratePathRuleFragment(parserOptionsObject);
            }
        }

        /// <summary>
        /// Creates EncodingFragment if it is absent, then fills its two keys separately. A fragment
        /// that already holds only one of them gets just the other.
        /// </summary>
        private void MigrateEncodingFragment(JObject parserOptionsObject)
        {
            var encodingFragmentObject = parserOptionsObject.SelectToken("EncodingFragment") as JObject;
            if (encodingFragmentObject == null)
            {
                encodingFragmentObject = new JObject();
                parserOptionsObject.Add("EncodingFragment", encodingFragmentObject);
            }

            var encodingNameValue = encodingFragmentObject.SelectToken("EncodingName") as JValue;
            if (encodingNameValue == null)
            {
                // Encoding.Default depends on the runtime and machine running the migration, so
                // the stored name can differ between hosts; on .NET Core, for example, it is
                // "utf-8".
                encodingNameValue = new JValue(System.Text.Encoding.Default.WebName);
                encodingFragmentObject.Add("EncodingName", encodingNameValue);
            }

            var definedByUserValue = encodingFragmentObject.SelectToken("DefinedByUser") as JValue;
            if (definedByUserValue == null)
            {
                definedByUserValue = new JValue(false);
                encodingFragmentObject.Add("DefinedByUser", definedByUserValue);
            }
        }

        /// <summary>
        /// Adds the two value-comparison settings independently: rounding off and three decimal
        /// places. The decimal count is added even though rounding is disabled, so both keys are
        /// present afterwards.
        /// </summary>
        private void MigrateMergeOptions(JObject merginOptionsObject)
        {
            var enableRoundingForValueComparisonValue = merginOptionsObject.SelectToken("EnableRoundingForValueComparison") as JValue;
            if (enableRoundingForValueComparisonValue == null)
            {
                enableRoundingForValueComparisonValue = new JValue(false);
                merginOptionsObject.Add("EnableRoundingForValueComparison", enableRoundingForValueComparisonValue);
            }

            var decimalPlacesForValueComparisonValue = merginOptionsObject.SelectToken("DecimalPlacesForValueComparison") as JValue;
            if (decimalPlacesForValueComparisonValue == null)
            {
                decimalPlacesForValueComparisonValue = new JValue(3);
                merginOptionsObject.Add("DecimalPlacesForValueComparison", decimalPlacesForValueComparisonValue);
            }
        }

        /// <summary>
        /// Every LegacyCsv helper follows the same pattern. An existing object is left untouched;
        /// otherwise the snippet file is loaded, the property of the same name is taken from it,
        /// and that object is added.
        /// </summary>
        private void MigrateGeneralCsvFragment(JObject parserOptionsObject)
        {
            // add GeneralCsvFragment object
            var generalCsvFragmentObject = parserOptionsObject.SelectToken("GeneralCsvFragment") as JObject;
            if (generalCsvFragmentObject == null)
            {
                // The null-conditional covers a null result from the reader. A snippet without the
                // GeneralCsvFragment key, or with a non-object under it, also yields null and ends
                // in the warning below.
                generalCsvFragmentObject = JsonSnippetReader
                    .ReadEmbeddedResource(Assembly.GetExecutingAssembly(), "Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Resources.JsonSnippets." + JsonSnippetResourceSubDirectory, "Csv_GeneralCsvFragment.json")
                    ?.SelectToken("GeneralCsvFragment") as JObject;
                if (generalCsvFragmentObject != null)
                {
                    parserOptionsObject.Add("GeneralCsvFragment", generalCsvFragmentObject);
                }
                else
                {
                    // The warning is the only trace. The migration continues, and the tree simply
                    // lacks this fragment.
                    Log.Warn("Cannot add GeneralCsvFragment in ImportOptionsUpgradeHandler for LegacyCsv ImportOption.");
                }
            }
        }

        private void MigrateCustomCsvFragment(JObject parserOptionsObject)
        {
            // add CustomCsvFragment object
            var customCsvFragmentObject = parserOptionsObject.SelectToken("CustomCsvFragment") as JObject;
            if (customCsvFragmentObject == null)
            {
                customCsvFragmentObject = JsonSnippetReader
                    .ReadEmbeddedResource(Assembly.GetExecutingAssembly(), "Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Resources.JsonSnippets." + JsonSnippetResourceSubDirectory, "Csv_CustomCsvFragment.json")
                    ?.SelectToken("CustomCsvFragment") as JObject;
                if (customCsvFragmentObject != null)
                {
                    parserOptionsObject.Add("CustomCsvFragment", customCsvFragmentObject);
                }
                else
                {
                    Log.Warn("Cannot add CustomCsvFragment in ImportOptionsUpgradeHandler for LegacyCsv ImportOption.");
                }
            }
        }

        /// <summary>
        /// Same load-if-missing pattern, reading Csv_MandatoryFieldFragment.json and taking its
        /// MandatoryFieldFragment property.
        /// </summary>
        private void MigrateMandatoryFieldFargment(JObject parserOptionsObject)
        {
            // add MandatoryFieldFragment object
            var mandatoryFieldFragmentObject = parserOptionsObject.SelectToken("MandatoryFieldFragment") as JObject;
            if (mandatoryFieldFragmentObject == null)
            {
                mandatoryFieldFragmentObject = JsonSnippetReader
                    .ReadEmbeddedResource(Assembly.GetExecutingAssembly(), "Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Resources.JsonSnippets." + JsonSnippetResourceSubDirectory, "Csv_MandatoryFieldFragment.json")
                    ?.SelectToken("MandatoryFieldFragment") as JObject;
                if (mandatoryFieldFragmentObject != null)
                {
                    parserOptionsObject.Add("MandatoryFieldFragment", mandatoryFieldFragmentObject);
                }
                else
                {
                    Log.Warn("Cannot add MandatoryFieldFragment in ImportOptionsUpgradeHandler for LegacyCsv ImportOption.");
                }
            }
        }

        /// <summary>
        /// Same load-if-missing pattern, reading Csv_MappingFragment.json and taking its
        /// MappingFragment property.
        /// </summary>
        private void MigrateMappingFragment(JObject parserOptionsObject)
        {
            // add MappingFragment object
            var mappingFragmentObject = parserOptionsObject.SelectToken("MappingFragment") as JObject;
            if (mappingFragmentObject == null)
            {
                mappingFragmentObject = JsonSnippetReader
                    .ReadEmbeddedResource(Assembly.GetExecutingAssembly(), "Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Resources.JsonSnippets." + JsonSnippetResourceSubDirectory, "Csv_MappingFragment.json")
                    ?.SelectToken("MappingFragment") as JObject;
                if (mappingFragmentObject != null)
                {
                    parserOptionsObject.Add("MappingFragment", mappingFragmentObject);
                }
                else
                {
                    Log.Warn("Cannot add MappingFragment in ImportOptionsUpgradeHandler for LegacyCsv ImportOption.");
                }
            }
        }

        /// <summary>
        /// Same load-if-missing pattern, reading Csv_PathRuleFragment.json and taking its
        /// PathRuleFragment property.
        /// </summary>
        private void MigratePathRuleFragment(JObject parserOptionsObject)
        {
            // add PathRuleFragment object
            var pathRuleFragmentObject = parserOptionsObject.SelectToken("PathRuleFragment") as JObject;
            if (pathRuleFragmentObject == null)
            {
                pathRuleFragmentObject = JsonSnippetReader
                    .ReadEmbeddedResource(Assembly.GetExecutingAssembly(), "Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Resources.JsonSnippets." + JsonSnippetResourceSubDirectory, "Csv_PathRuleFragment.json")
                    ?.SelectToken("PathRuleFragment") as JObject;
                if (pathRuleFragmentObject != null)
                {
                    parserOptionsObject.Add("PathRuleFragment", pathRuleFragmentObject);
                }
                else
                {
                    Log.Warn("Cannot add PathRuleFragment in ImportOptionsUpgradeHandler for LegacyCsv ImportOption.");
                }
            }
        }
    }
}
