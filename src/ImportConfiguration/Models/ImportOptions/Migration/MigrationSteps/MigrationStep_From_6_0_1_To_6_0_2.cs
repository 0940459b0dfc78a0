using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
	/// <summary>
	/// Allows migration from import options version 6.0.1 to version 6.0.2.
	/// </summary>
	public class MigrationStep_From_6_0_1_To_6_0_2 : AbstractMigrationStep
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MigrationStep_From_6_0_1_To_6_0_2"/> class.
		/// </summary>
		public MigrationStep_From_6_0_1_To_6_0_2() : base(MigrationVersions.V6_0_1_0, MigrationVersions.V6_0_2_0)
		{
		}

		/// <inheritdoc />
		/// <remarks>This migration step will delete the 'NDefCatalogValueOverwritesExistingValues' option from the merge options.</remarks>
		protected override void DoMigration(JObject jObject)
		{
			var mergeOptionsObject = jObject.SelectToken("MergeOptions") as JObject;
			// The pattern match is false when MergeOptions or the key is missing, or when the
			// value is not a JValue. In those cases nothing is removed.
			if (mergeOptionsObject?.SelectToken("NDefCatalogValueOverwritesExistingValues") is JValue)
			{
				mergeOptionsObject.Remove("NDefCatalogValueOverwritesExistingValues");
			}
		}
	}
}
