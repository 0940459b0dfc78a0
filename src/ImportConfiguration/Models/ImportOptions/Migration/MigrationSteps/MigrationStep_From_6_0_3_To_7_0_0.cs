/*
 * Brings a version 6.0.3 import options JSON tree up to 7.0.0 by editing the passed JObject in
 * place. For each mapping entry under ParserOptions.MappingFragment.Mappings, it drops
 * OriginalEntryLine from the rows of the entry's TranslationTable and adds the two attribute
 * concatenation keys with defaults. It then folds the RetainExistingValues and RetainIfNewer
 * booleans in MergeOptions into the single OverwriteExistingValues setting.
 */
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
	/// <summary>
	/// Allows migration from import options version 6.0.3 to version 7.0.0.
	/// </summary>
	public class MigrationStep_From_6_0_3_To_7_0_0 : AbstractMigrationStep
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MigrationStep_From_6_0_3_To_7_0_0"/> class.
		/// </summary>
		public MigrationStep_From_6_0_3_To_7_0_0() : base(MigrationVersions.V6_0_3_0, MigrationVersions.V7_0_0_0)
		{
		}

		/// <inheritdoc />
		protected override void DoMigration(JObject jObject)
		{
			MigrateMappingFragment(jObject);

			var mergeOptionsObject = jObject.SelectToken(nameof(ImportOptionsBase.MergeOptions)) as JObject;
			if (mergeOptionsObject != null)
			{
				MigrateMergeOptions(mergeOptionsObject);
			}
		}

		private void MigrateMappingFragment(JObject jObject)
		{
			var parserOptionsObject = jObject.SelectToken(nameof(ImportOptions.ParserOptions)) as JObject;
			var mappingFragmentObject = parserOptionsObject?.SelectToken(nameof(MappingFragment)) as JObject;
			// A missing or wrongly typed level anywhere up to Mappings ends the method without
			// creating a fragment.
			var mappingsObject = mappingFragmentObject?.SelectToken(nameof(MappingFragment.Mappings)) as JArray;
			if (mappingsObject == null)
			{
				return;
			}

			foreach (var mappingElement in mappingsObject)
			{
				// Non-object entries are skipped. Object entries only have properties set or
				// removed, so the Mappings array does not change while it is enumerated.
				if (!(mappingElement is JObject mappingEntryObject))
				{
					continue;
				}

				MigrateMappingEntry(mappingEntryObject);

				// IsAttributeConcatenationApplied defaults to false and
				// AttributeConcatenationSeparator to an empty string. A key that is present with a
				// scalar value keeps it.
				var isAttributeConcatenationAppliedValue = mappingEntryObject.SelectToken(nameof(MappingEntry.IsAttributeConcatenationApplied)) as JValue;
				if (isAttributeConcatenationAppliedValue == null)
				{
					isAttributeConcatenationAppliedValue = new JValue(false);
					mappingEntryObject[nameof(MappingEntry.IsAttributeConcatenationApplied)] = isAttributeConcatenationAppliedValue;
				}

				var attributeConcatenationSeparator = mappingEntryObject.SelectToken(nameof(MappingEntry.AttributeConcatenationSeparator)) as JValue;
				if (attributeConcatenationSeparator == null)
				{
					attributeConcatenationSeparator = new JValue(string.Empty);
					mappingEntryObject[nameof(MappingEntry.AttributeConcatenationSeparator)] = attributeConcatenationSeparator;
				}
			}
		}

		private void MigrateMappingEntry(JObject mappingEntryObject)
		{
			var valueObject = mappingEntryObject.SelectToken("Value") as JObject;
			var valueMapperModelArrayToken = valueObject?.SelectToken("TranslationTable") as JArray;
			// Only a Value object with a TranslationTable array is touched. Rows that are not
			// objects, or that lack OriginalEntryLine, are left as they are.
			if (valueMapperModelArrayToken != null)
			{
				foreach (var entryToken in valueMapperModelArrayToken)
				{
					var valueMapperModelObject = entryToken as JObject;
					var originalEntryLineValue = valueMapperModelObject?.SelectToken("OriginalEntryLine") as JValue;
					if (originalEntryLineValue != null)
					{
						valueMapperModelObject.Remove("OriginalEntryLine");
					}
				}
			}
		}

		private void MigrateMergeOptions(JObject mergeOptionsObject)
		{
			var retainExisting = false;
			var retainIfNewer = false;

			var retainExistingValues = mergeOptionsObject.SelectToken("RetainExistingValues") as JValue;
			if (retainExistingValues != null)
			{
				// The old flag must be a JSON boolean for this cast. It is removed whether or not
				// OverwriteExistingValues already exists.
				retainExisting = (bool)retainExistingValues.Value;
				mergeOptionsObject.Remove("RetainExistingValues");
			}

			var retainIfNewerObject = mergeOptionsObject.SelectToken("RetainIfNewer") as JValue;
			if (retainIfNewerObject != null)
			{
				retainIfNewer = (bool)retainIfNewerObject.Value;
				mergeOptionsObject.Remove("RetainIfNewer");
			}

			// RetainExistingValues takes precedence: both flags true gives NoUpdate, only
			// RetainIfNewer true gives UpdateIfNewer, and both false or absent gives
			// UpdateIfEmpty. An OverwriteExistingValues that is already present keeps its value,
			// and the old flags are discarded.
			var overwriteExistingValuesObject = mergeOptionsObject.SelectToken(nameof(MergeOptions.OverwriteExistingValues)) as JValue;
			if (overwriteExistingValuesObject == null)
			{
				OverwriteExistingValues overwriteBehavior;
				if (retainExisting)
				{
					overwriteBehavior = OverwriteExistingValues.NoUpdate;
				}
				else if (retainIfNewer)
				{
					overwriteBehavior = OverwriteExistingValues.UpdateIfNewer;
				}
				else
				{
					overwriteBehavior = OverwriteExistingValues.UpdateIfEmpty;
				}

				// The setting is stored as the enum member name string.
				overwriteExistingValuesObject = new JValue(overwriteBehavior.ToString());
				mergeOptionsObject[nameof(MergeOptions.OverwriteExistingValues)] = overwriteExistingValuesObject;
			}
		}
	}
}
