/*
 * Brings a version 5.0.2 import options JSON tree up to 6.0.0 by editing the passed JObject in
 * place. When a MergeOptions object exists, DoMigration runs five helpers on it. Three of them add
 * missing catalog and fallback keys with defaults, and two split the combined CreateNewItems and
 * NewItemsAction keys into separate part and characteristic keys. Only files whose ImportFormat is
 * WeldetroTransfer then get a ModifyCharacteristicStructure flag in their WeldetroFragment.
 * Existing values of the expected type are kept, except where a combined key overrides the split
 * keys.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
	/// <summary>
	/// Allows migration from import options version 5.0.2 to version 6.0.0.
	/// </summary>
	public class MigrationStep_From_5_0_2_To_6_0_0 : AbstractMigrationStep
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MigrationStep_From_5_0_2_To_6_0_0"/> class.
		/// </summary>
		public MigrationStep_From_5_0_2_To_6_0_0() : base(MigrationVersions.V5_0_2_0, MigrationVersions.V6_0_0_0)
		{
		}

		/// <inheritdoc />
		protected override void DoMigration(JObject jObject)
		{
			// If MergeOptions is missing or is not a JSON object, none of the merge option keys
			// are added, but the format check below still runs.
			var mergeOptionsObject = jObject.SelectToken("MergeOptions") as JObject;
			if (mergeOptionsObject != null)
			{
				MigrateExtendableCatalogsAction(mergeOptionsObject);
				MigrateNonExtendableCatalogsGuids(mergeOptionsObject);
				MigrateAttributeFallbackValues(mergeOptionsObject);
				MigrateCreateNewItems(mergeOptionsObject);
				MigrateNewItemsAction(mergeOptionsObject);
			}

			var jValue = jObject.SelectToken(nameof(ImportOptionsBase.ImportFormat)) as JValue;
			// The format is compared as its serialized enum name. A file whose ImportFormat holds
			// any other value, or has no ImportFormat, gets no WELDETRO changes.
			if (jValue != null && jValue.Value.ToString() == "WeldetroTransfer")
			{
				// This runs after the merge option changes but touches only ParserOptions, so the
				// two parts do not depend on each other.
				MigrateWeldetroTransferFormat(jObject);
			}
		}

		private void MigrateExtendableCatalogsAction(JObject mergeOptionsObject)
		{
			// A key that exists but holds an object or array also fails the cast, so it is
			// replaced by the default as well. The same holds for a scalar found where the next
			// two methods expect an array.
			var extendableCatalogsActionObject = mergeOptionsObject.SelectToken("ExtendableCatalogsAction") as JValue;
			if (extendableCatalogsActionObject == null)
			{
				extendableCatalogsActionObject = new JValue("Info");
				mergeOptionsObject["ExtendableCatalogsAction"] = extendableCatalogsActionObject;
			}
		}

		private void MigrateNonExtendableCatalogsGuids(JObject mergeOptionsObject)
		{
			var nonExtendableCatalogsGuidsObject = mergeOptionsObject.SelectToken("NonExtendableCatalogsGuids") as JArray;
			if (nonExtendableCatalogsGuidsObject == null)
			{
				nonExtendableCatalogsGuidsObject = new JArray();
				mergeOptionsObject["NonExtendableCatalogsGuids"] = nonExtendableCatalogsGuidsObject;
			}
		}

		private void MigrateAttributeFallbackValues(JObject mergeOptionsObject)
		{
			var attributeFallbackValuesObject = mergeOptionsObject.SelectToken(nameof(MergeOptions.AttributeFallbackValues)) as JArray;
			if (attributeFallbackValuesObject == null)
			{
				attributeFallbackValuesObject = new JArray();
				mergeOptionsObject[nameof(MergeOptions.AttributeFallbackValues)] = attributeFallbackValuesObject;
			}
		}

		private void MigrateCreateNewItems(JObject mergeOptionsObject)
		{
			var createNewItemsValue = mergeOptionsObject.SelectToken("CreateNewItems") as JValue;
			if (createNewItemsValue != null)
			{
				// A present CreateNewItems wins over any split keys already there. For
				// CreateNewItems false and CreateNewParts true, both CreateNewParts and
				// CreateNewCharacteristics end up false. Each target gets its own JValue built
				// from the old value.
				mergeOptionsObject[nameof(MergeOptions.CreateNewParts)] = new JValue(createNewItemsValue);
				mergeOptionsObject[nameof(MergeOptions.CreateNewCharacteristics)] = new JValue(createNewItemsValue);
				// The indexer returns the value, so its parent JProperty is removed to drop the
				// key from MergeOptions.
				mergeOptionsObject["CreateNewItems"].Parent.Remove();
			}
			else
			{
				// Without a combined key, each split flag defaults to true only where it is
				// missing.
				var createNewPartsValue = mergeOptionsObject.SelectToken(nameof(MergeOptions.CreateNewParts)) as JValue;
				if (createNewPartsValue == null)
				{
					createNewPartsValue = new JValue(true);
					mergeOptionsObject[nameof(MergeOptions.CreateNewParts)] = createNewPartsValue;
				}

				var createNewCharacteristicsValue = mergeOptionsObject.SelectToken(nameof(MergeOptions.CreateNewCharacteristics)) as JValue;
				if (createNewCharacteristicsValue == null)
				{
					createNewCharacteristicsValue = new JValue(true);
					mergeOptionsObject[nameof(MergeOptions.CreateNewCharacteristics)] = createNewCharacteristicsValue;
				}
			}
		}

		private void MigrateNewItemsAction(JObject mergeOptionsObject)
		{
			var newItemsActionValue = mergeOptionsObject.SelectToken("NewItemsAction") as JValue;
			if (newItemsActionValue != null)
			{
				// The same rule as for CreateNewItems applies: the combined action overwrites both
				// split actions and is then removed. Without it, each missing action defaults to
				// the name of ItemsAction.None.
				mergeOptionsObject[nameof(MergeOptions.NewPartsAction)] = new JValue(newItemsActionValue);
				mergeOptionsObject[nameof(MergeOptions.NewCharacteristicsAction)] = new JValue(newItemsActionValue);
				mergeOptionsObject["NewItemsAction"].Parent.Remove();
			}
			else
			{
				var newPartsActionValue = mergeOptionsObject.SelectToken(nameof(MergeOptions.NewPartsAction)) as JValue;
				if (newPartsActionValue == null)
				{
					newPartsActionValue = new JValue(nameof(ItemsAction.None));
					mergeOptionsObject[nameof(MergeOptions.NewPartsAction)] = newPartsActionValue;
				}

				var newCharacteristicsActionValue = mergeOptionsObject.SelectToken(nameof(MergeOptions.NewCharacteristicsAction)) as JValue;
				if (newCharacteristicsActionValue == null)
				{
					newCharacteristicsActionValue = new JValue(nameof(ItemsAction.None));
					mergeOptionsObject[nameof(MergeOptions.NewCharacteristicsAction)] = newCharacteristicsActionValue;
				}
			}
		}

		private void MigrateWeldetroTransferFormat(JObject jObject)
		{
			// Without a ParserOptions object, no WeldetroFragment is created.
			var parserOptionsObject = jObject.SelectToken(nameof(ImportOptions.ParserOptions)) as JObject;
			if (parserOptionsObject != null)
			{
				var weldetroFragmentToken = parserOptionsObject.SelectToken(nameof(WeldetroFragment));
				var weldetroFragmentObject = weldetroFragmentToken as JObject;
				// The check is on the token and not on the cast, so a WeldetroFragment that exists but
				// is not an object is never replaced. In that case the null check below skips it.
				if (weldetroFragmentToken == null)
				{
					weldetroFragmentObject = new JObject();
					parserOptionsObject.Add(nameof(WeldetroFragment), weldetroFragmentObject);
				}

				// An existing ModifyCharacteristicStructure keeps its value; only a missing one is
				// added as false.
				if(weldetroFragmentObject != null && weldetroFragmentObject.SelectToken(nameof(WeldetroFragment.ModifyCharacteristicStructure)) == null)
				{
					weldetroFragmentObject.Add(nameof(WeldetroFragment.ModifyCharacteristicStructure), new JValue(false));
				}
			}
		}
	}
}
