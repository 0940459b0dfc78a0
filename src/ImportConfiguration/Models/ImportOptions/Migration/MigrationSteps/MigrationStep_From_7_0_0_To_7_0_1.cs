using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
    /// <summary>
    /// This migration step handles the migration of file version 7.0.0 to file version 7.0.1. 
    /// </summary>
    public class MigrationStep_From_7_0_0_To_7_0_1 : AbstractMigrationStep
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="MigrationStep_From_7_0_0_To_7_0_1" /> class.
        /// </summary>
        public MigrationStep_From_7_0_0_To_7_0_1() : base(MigrationVersions.V7_0_0_0, MigrationVersions.V7_0_1_0)
        {
        }

        /// <inheritdoc />
        protected override void DoMigration(JObject jObject)
        {
            // Without a ParserOptions object there is nothing to fill in, so the whole step is
            // skipped and the JSON is left unchanged.
            var parserOptionsObject = jObject.SelectToken("ParserOptions") as JObject;
            if (parserOptionsObject == null)
            {
                return;
            }

            // ImportFormat is compared as a string, so only the exact names "Metrolog", "Dmo" and
            // "WeldetroTransfer" trigger a migration; any other format or a missing value adds
            // nothing.
            var importFormatValue = jObject.SelectToken("ImportFormat") as JValue;
            if (importFormatValue != null && importFormatValue.Value.ToString() == "Metrolog")
            {
                MigrateMetrologFormat(parserOptionsObject);
            }

            if (importFormatValue != null && importFormatValue.Value.ToString() == "Dmo")
            {
                MigrateDmoFormat(parserOptionsObject);
            }

            if (importFormatValue != null && importFormatValue.Value.ToString() == "WeldetroTransfer")
            {
                MigrateWeldetroTransferFormat(parserOptionsObject);
            }
        }

        /// <summary>
        /// Ensures a MetrologFragment exists and fills each missing option with a default; options
        /// already present keep their stored value, so running this twice changes nothing.
        /// </summary>
        private void MigrateMetrologFormat(JObject parserOptionsObject)
        {
            var metrologFragmentObject = parserOptionsObject.SelectToken("MetrologFragment") as JObject;
            // if metrologFragment is not there.. a new is will be generated and added
            if (metrologFragmentObject == null)
            {
                metrologFragmentObject = new JObject();
                // The new fragment is attached before its options are filled, so the values added
                // below land in the document.
                parserOptionsObject.Add("MetrologFragment", metrologFragmentObject);
            }

            var headerVariablesSeparatorOptionValue = metrologFragmentObject.SelectToken("HeaderVariablesSeparatorOption") as JValue;
            // if headerVariablesSeparator is not there.. a default value will be added
            if (headerVariablesSeparatorOptionValue == null)
            {
                // Enum values are stored by name ("Colon"), matching how the other string options
                // are written.
                headerVariablesSeparatorOptionValue = new JValue(HeaderVariablesSeparators.Colon.ToString());
                metrologFragmentObject.Add("HeaderVariablesSeparatorOption", headerVariablesSeparatorOptionValue);
            }

            var tableColumnSeparatorOptionValue = metrologFragmentObject.SelectToken("TableColumnsSeparatorOption") as JValue;
            // if tableColumnSeparator is not there.. a default value will be added
            if (tableColumnSeparatorOptionValue == null)
            {
                tableColumnSeparatorOptionValue = new JValue(TableColumnsSeparators.Comma.ToString());
                metrologFragmentObject.Add("TableColumnsSeparatorOption", tableColumnSeparatorOptionValue);
            }

            var prependParentCharacteristicNameOnChildrenValue = metrologFragmentObject.SelectToken("PrependParentCharacteristicNameOnChildren") as JValue;
            // if PrependParentCharacteristicNameOnChildren is not there.. a default value will be added
            if (prependParentCharacteristicNameOnChildrenValue == null)
            {
                prependParentCharacteristicNameOnChildrenValue = new JValue(false);
                metrologFragmentObject.Add("PrependParentCharacteristicNameOnChildren", prependParentCharacteristicNameOnChildrenValue);
            }

            var nominalValueVariableValue = metrologFragmentObject.SelectToken("NominalValueVariable") as JValue;
            // if nominalValueVariable is not there.. a default value will be added
            if (nominalValueVariableValue == null)
            {
                // Column defaults are built as "Column" plus the number, giving "Column5" here,
                // "Column7" for the lower allowance and "Column8" for the upper one.
                nominalValueVariableValue = new JValue("Column" + 5);
                metrologFragmentObject.Add("NominalValueVariable", nominalValueVariableValue);
            }

            var lowerAllowanceVariableValue = metrologFragmentObject.SelectToken("LowerAllowanceVariable") as JValue;
            // if lowerAllowanceVariableValue is not there.. a default value will be added
            if (lowerAllowanceVariableValue == null)
            {
                lowerAllowanceVariableValue = new JValue("Column" + 7);
                metrologFragmentObject.Add("LowerAllowanceVariable", lowerAllowanceVariableValue);
            }

            var upperAllowanceVariableValue = metrologFragmentObject.SelectToken("UpperAllowanceVariable") as JValue;
            // if upperAllowanceVariableValue is not there.. a default value will be added
            if (upperAllowanceVariableValue == null)
            {
                upperAllowanceVariableValue = new JValue("Column" + 8);
                metrologFragmentObject.Add("UpperAllowanceVariable", upperAllowanceVariableValue);
            }

            var allowEmptyDirectionColumn = metrologFragmentObject.SelectToken("AllowEmptyDirectionColumn") as JValue;
            // if allowEmptyDirectionColumn is not there.. a default value will be added
            if (allowEmptyDirectionColumn == null)
            {
                allowEmptyDirectionColumn = new JValue(false);
                metrologFragmentObject.Add("AllowEmptyDirectionColumn", allowEmptyDirectionColumn);
            }
        }

        /// <summary>
        /// Unlike the Metrolog case, a missing DmoFragment is not created; the step only adds the
        /// list to a fragment that already exists.
        /// </summary>
        private void MigrateDmoFormat(JObject parserOptionsObject)
        {
            var dmoFragmentObject = parserOptionsObject.SelectToken("DmoFragment") as JObject;
            if (dmoFragmentObject == null)
            {
                return;
            }

            var custromPcsNominalValuePropertiesValue = dmoFragmentObject.SelectToken("BravarexNonHeaderVariablesBeginnings") as JArray;

            // if custromPcsNominalValuePropertiesValue is not there.. the value will be added with its default
            if (custromPcsNominalValuePropertiesValue == null)
            {
                // Default list of three line beginnings; it is added only when the key is absent,
                // so a stored list, even an empty one, is kept.
                var portscheDefaultPropertyValues = new JArray();
                portscheDefaultPropertyValues.Add(new JValue("$$"));
                portscheDefaultPropertyValues.Add(new JValue("TEXT/OUTFIL"));
                portscheDefaultPropertyValues.Add(new JValue("OUTPUT"));

                custromPcsNominalValuePropertiesValue = portscheDefaultPropertyValues;
                dmoFragmentObject.Add("BravarexNonHeaderVariablesBeginnings", custromPcsNominalValuePropertiesValue);
            }
        }

        /// <summary>
        /// A missing WeldetroFragment is left missing; only an existing fragment gets the new flag.
        /// </summary>
        private void MigrateWeldetroTransferFormat(JObject parserOptionsObject)
        {
            var weldetroFragmentObject = parserOptionsObject.SelectToken("WeldetroFragment") as JObject;
            if (weldetroFragmentObject == null)
            {
                return;
            }

            var supportAttributiveMeasurementValuesObject = weldetroFragmentObject.SelectToken("SupportAttributiveMeasurementValues") as JValue;
            // if supportAttributiveMeasurementValuesObject is not there.. a default value will be added
            if (supportAttributiveMeasurementValuesObject == null)
            {
                supportAttributiveMeasurementValuesObject = new JValue(false);
                weldetroFragmentObject.Add("SupportAttributiveMeasurementValues", supportAttributiveMeasurementValuesObject);
            }
        }
    }
}
