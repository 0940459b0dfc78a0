/*
 * Each format helper looks up ParserOptions and returns if it is not an object. It then creates
 * its fragment when the key is absent but leaves the fragment alone when the key holds a
 * non-object, and fills in settings through presence checks. ImportFormat is matched by exact
 * string, so at most one helper runs per configuration.
 */
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
    /// <summary>
    /// Upgrades a 5.0.0 configuration to 5.0.1 by adding new MDM and Weldetro options only where they
    /// are missing; without a string-valued ImportFormat nothing changes.
    /// </summary>
    public class MigrationStep_From_5_0_0_To_5_0_1 : AbstractMigrationStep
    {
        public MigrationStep_From_5_0_0_To_5_0_1() : base(MigrationVersions.V5_0_0_0, MigrationVersions.V5_0_1_0)
        {
        }

        protected override void DoMigration(JObject jObject)
        {
            if (!(jObject.SelectToken(nameof(ImportOptionsBase.ImportFormat)) is JValue importFormatJValue))
            {
                return;
            }

            // format specified migration
            if (importFormatJValue.Value.ToString() == "MDM")
            {
                MigrateMdmFormat(jObject);
            }
            if (importFormatJValue.Value.ToString() == "WeldetroTransfer")
            {
                MigrateWeldetroTransferFormat(jObject);
            }
        }

        /// <summary>
        /// DeleteEmptyPartItems defaults to true and DecimalPlacesForCalculatedValues to the 64-bit
        /// integer 2. An existing MdmFragment that is not an object causes an early return, so the
        /// indexer writes below only ever reach a JObject.
        /// </summary>
        private void MigrateMdmFormat(JObject jObject)
        {
            if (!(jObject.SelectToken(nameof(ImportOptions.ParserOptions)) is JObject parserOptionsObject))
            {
                return;
            }

            var mdmFragmentToken = parserOptionsObject.SelectToken("MdmFragment");
            if (mdmFragmentToken == null)
            {
                mdmFragmentToken = new JObject();
                parserOptionsObject.Add("MdmFragment", mdmFragmentToken);
            }
            else if (!(mdmFragmentToken is JObject))
            {
                return;
            }

            if (mdmFragmentToken.SelectToken("DeleteEmptyPartItems") == null)
            {
                mdmFragmentToken["DeleteEmptyPartItems"] = new JValue(true);
            }
            if (mdmFragmentToken.SelectToken("DecimalPlacesForCalculatedValues") == null)
            {
                mdmFragmentToken["DecimalPlacesForCalculatedValues"] = new JValue(2L);
            }
        }

        /// <summary>
        /// Handles the fragment the same way as the Weldetro migration of the 4.1.4 step: a missing
        /// fragment is created and a non-object one is skipped. All three new evaluation switches
        /// default to true.
        /// </summary>
        private void MigrateWeldetroTransferFormat(JObject jObject)
        {
            if (!(jObject.SelectToken(nameof(ImportOptions.ParserOptions)) is JObject parserOptionsObject))
            {
                return;
            }

            var weldetroFragmentToken = parserOptionsObject.SelectToken("WeldetroFragment");
            var weldetroFragmentObject = weldetroFragmentToken as JObject;
            if (weldetroFragmentToken == null)
            {
                weldetroFragmentObject = new JObject();
                parserOptionsObject.Add("WeldetroFragment", weldetroFragmentObject);
            }

            if (weldetroFragmentObject != null)
            {
                if (weldetroFragmentObject.SelectToken("EvaluatePositionGroups") == null)
                {
                    weldetroFragmentObject.Add("EvaluatePositionGroups", new JValue(true));
                }
                if (weldetroFragmentObject.SelectToken("EvaluateStructureDefinitions") == null)
                {
                    weldetroFragmentObject.Add("EvaluateStructureDefinitions", new JValue(true));
                }
                if (weldetroFragmentObject.SelectToken("ImportGroups") == null)
                {
                    weldetroFragmentObject.Add("ImportGroups", new JValue(true));
                }
            }
        }
    }
}
