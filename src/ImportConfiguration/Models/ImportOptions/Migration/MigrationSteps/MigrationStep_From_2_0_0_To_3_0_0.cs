using System.Linq;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
    /// <summary>
    /// This is a migration step to get from version 2.0.0 to 3.0.0.
    /// </summary>
    /// <seealso cref="Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.AbstractMigrationStep" />
    public class MigrationStep_From_2_0_0_To_3_0_0 : AbstractMigrationStep
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStep_From_2_0_0_To_3_0_0" /> class.
        /// </summary>
        public MigrationStep_From_2_0_0_To_3_0_0()
            : base(MigrationVersions.V2_0,
                    MigrationVersions.V3_0)
        { }

        /// <summary>
        /// Does the migration.
        /// </summary>
        /// <param name="jObject">The json data to migrate.</param>
        protected override void DoMigration(JObject jObject)
        {
            // Rename all Match/result properties to be capitalized in PathRule-ValueMappings
            var pathRulesChildrenValueMappings = ((JToken)jObject)
                .SelectChildrenToken("ParserOptions.PathRuleFragment.Rules")
                .CollectToken("ValueMappings")
                .CollectChildrenToken();
            // RenameProperty is applied to every value-mapping entry found under the path rules.
            foreach (var jToken in pathRulesChildrenValueMappings)
            {
                jToken.RenameProperty("result", "Result");
                jToken.RenameProperty("match", "Match");
            }

            // SelectToken returns null when there is no DmoFragment, so the DMO renames and
            // defaults are skipped for such documents.
            var dmoFragment = ((JToken)jObject).SelectToken("ParserOptions.DmoFragment");
            if (dmoFragment != null)
            {
                // Rename DMODialect
                dmoFragment.RenameProperty("DMODialect", "DmoDialect");

                // CustomExtensionMapping is only added when the fragment is an object. An existing
                // value, even null in the JSON, is kept.
                if (dmoFragment.SelectToken("CustomExtensionMapping") == null)
                {
                    if (dmoFragment is JObject dmoFragmentJsonObject)
                    {
                        dmoFragmentJsonObject.Add(new JProperty("CustomExtensionMapping", new JObject()));
                    }
                }

                // Add new property userHeaderSyntax (if necessary)
                if (dmoFragment.SelectToken("UserHeaderSyntax") == null)
                {
                    // Existing documents get None, so older configurations keep no user header
                    // syntax unless set later.
                    dmoFragment["UserHeaderSyntax"] = new JValue(EnumUserHeaderSyntax.None.ToString());
                }
            }
        }
    }
}
