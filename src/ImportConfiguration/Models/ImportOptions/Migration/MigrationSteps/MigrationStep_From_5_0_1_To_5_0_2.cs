/*
 * Upgrades a 5.0.1 configuration to 5.0.2 by giving Dmo configurations two output-label settings
 * in ParserOptions.DmoFragment. Other formats, an ImportFormat that is not a JSON value, or a
 * ParserOptions that is not an object leave the tree unchanged.
 */
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
    public class MigrationStep_From_5_0_1_To_5_0_2 : AbstractMigrationStep
    {
        public MigrationStep_From_5_0_1_To_5_0_2() : base(MigrationVersions.V5_0_1_0, MigrationVersions.V5_0_2_0)
        {
        }

        protected override void DoMigration(JObject jObject)
        {
            if (!(jObject.SelectToken(nameof(ImportOptionsBase.ImportFormat)) is JValue importFormatJValue))
            {
                return;
            }

            // format specified migration
            if (importFormatJValue.Value.ToString() == "Dmo")
            {
                MigrateDmoFragment(jObject);
            }
        }

        /// <summary>
        /// Creates DmoFragment when the key is absent but skips a non-object value; settings that
        /// already exist are kept.
        /// </summary>
        private void MigrateDmoFragment(JObject jObject)
        {
            if (!(jObject.SelectToken(nameof(ImportOptions.ParserOptions)) is JObject parserOptionsObject))
            {
                return;
            }

            var dmoFragmentToken = parserOptionsObject.SelectToken("DmoFragment");
            var dmoFragmentObject = dmoFragmentToken as JObject;
            if (dmoFragmentToken == null)
            {
                dmoFragmentObject = new JObject();
                parserOptionsObject.Add("DmoFragment", dmoFragmentObject);
            }

            if (dmoFragmentObject != null)
            {
                if (dmoFragmentObject.SelectToken("IgnoreOutputLabels") == null)
                {
                    dmoFragmentObject.Add("IgnoreOutputLabels", new JValue(false));
                }
                if (dmoFragmentObject.SelectToken("IgnoreOutputLabelSet") == null)
                {
                    // The label set defaults to the three axis names xaxis, yaxis and zaxis even
                    // though IgnoreOutputLabels defaults to false. An existing set of any form is
                    // left untouched.
                    dmoFragmentObject.Add("IgnoreOutputLabelSet", new JArray("xaxis", "yaxis", "zaxis"));
                }
            }
        }
    }
}
