using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
	/// <summary>
	/// Allows migration from import options version 6.0.2 to version 6.0.3.
	/// </summary>
	public class MigrationStep_From_6_0_2_To_6_0_3 : AbstractMigrationStep
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MigrationStep_From_6_0_2_To_6_0_3"/> class.
		/// </summary>
		public MigrationStep_From_6_0_2_To_6_0_3() : base(MigrationVersions.V6_0_2_0, MigrationVersions.V6_0_3_0)
		{
		}

		/// <inheritdoc />
		/// <remarks>This migration step will add the new property 'RetainIfNewer'.</remarks>
		protected override void DoMigration(JObject jObject)
		{
			var mergeOptionsObject = jObject.SelectToken("MergeOptions") as JObject;
			if (mergeOptionsObject == null)
			{
				return;
			}

			// The null-conditional is redundant after the guard above. The default false means
			// "not newer-only" unless the file said otherwise.
			var retainIfNewerObject = mergeOptionsObject?.SelectToken("RetainIfNewer") as JValue;
			if (retainIfNewerObject == null)
			{
				retainIfNewerObject = new JValue(false);
				mergeOptionsObject["RetainIfNewer"] = retainIfNewerObject;
			}
		}
	}
}
