/*
 * Copies the parser-level CreateMissingCharacteristics value into ParserOptions.InlFragment,
 * creating that fragment when needed; the original property is left in place.
 */
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
    /// <summary>
    /// This is a migration step to get from version 1.0.0 to 2.0.0.
    /// </summary>
    public class MigrationStep_From_1_0_0_To_2_0_0 : AbstractMigrationStep
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStep_From_1_0_0_To_2_0_0" /> class.
        /// </summary>
        public MigrationStep_From_1_0_0_To_2_0_0()
            : base(MigrationVersions.V1_0,
                   MigrationVersions.V2_0)
        { }

        /// <summary>
        /// Does the migration.
        /// </summary>
        /// <param name="jObject">The json data to migrate.</param>
        protected override void DoMigration(JObject jObject)
        {
            // Documents without ParserOptions, or whose ParserOptions is not an object or lacks
            // CreateMissingCharacteristics, pass through unchanged, though the base class still
            // writes the target version.
            if (!jObject.TryGetValue("ParserOptions", out JToken parserOptionsToken))
                return;

            if (!(parserOptionsToken is JObject parserOptions) || 
                !parserOptions.TryGetValue("CreateMissingCharacteristics", out JToken createMissingCharacteristicsToken) || 
                createMissingCharacteristicsToken == null)
                return;

            if (!parserOptions.TryGetValue("InlFragment", out JToken inlFragmentToken))
            {
                inlFragmentToken = new JObject();
                parserOptions["InlFragment"] = inlFragmentToken;
            }
            else
            {
                // A present but non-object InlFragment, such as a string or array, is replaced by
                // an empty object and its old value is lost, so the cast below cannot fail.
                if (!(inlFragmentToken is JObject))
                {
                    inlFragmentToken = new JObject();
                    parserOptions["InlFragment"] = inlFragmentToken;
                }
            }
            
            var inlFragment = (JObject)inlFragmentToken;
            // Overwrites any CreateMissingCharacteristics already inside InlFragment.
            inlFragment["CreateMissingCharacteristics"] = createMissingCharacteristicsToken;
        }
    }
}
