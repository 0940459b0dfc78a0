/*
 * Brings a version 6.0.0 import options JSON tree up to 6.0.1 by editing the passed JObject in
 * place. DoMigration reads ImportFormat once and uses it to pick one of three format-specific
 * migrations, which add defaults to the DmoFragment, IpnFragment or HolosEvlelixFragment under
 * ParserOptions. It then reworks MergeOptions and adds a MandatoryFieldFragment for formats
 * outside an exclusion list. Finally it gives every path rule a DefaultValue, whatever the format.
 * Missing fragments are created when ParserOptions exists, and present values are kept, apart from
 * the removed catalog keys and the renamed HolosEvlelix option.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
	/// <summary>
	/// Allows migration from import options version 6.0.0 to version 6.0.1.
	/// </summary>
	public class MigrationStep_From_6_0_0_To_6_0_1 : AbstractMigrationStep
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MigrationStep_From_6_0_0_To_6_0_1"/> class.
		/// </summary>
		public MigrationStep_From_6_0_0_To_6_0_1() : base(MigrationVersions.V6_0_0_0, MigrationVersions.V6_0_1_0)
		{
		}

		/// <inheritdoc />
		protected override void DoMigration(JObject jObject)
		{
			// A missing or non-scalar ImportFormat skips both the format-specific and the
			// mandatory field migrations, but the merge options and path rules are still handled.
			var importFormatValue = jObject.SelectToken(nameof(ImportOptionsBase.ImportFormat)) as JValue;
			if (importFormatValue != null)
			{
				// Formats are matched against enum member names as strings, and a format that is
				// not among these three gets no fragment migration here.
				if (importFormatValue.Value.ToString() == nameof(ImportFormat.Dmo))
				{
					MigrateDmoFormat(jObject);
				}
				else if (importFormatValue.Value.ToString() == nameof(ImportFormat.Ipn))
				{
					MigrateIpnFormat(jObject);
				}
				else if (importFormatValue.Value.ToString() == nameof(ImportFormat.HolosEvlelix))
				{
					MigrateHolosEvlelixFormat(jObject);
				}
			}

			var mergeOptionsObject = jObject.SelectToken(nameof(ImportOptionsBase.MergeOptions)) as JObject;
			if (mergeOptionsObject != null)
			{
				MigrateMergeOptions(mergeOptionsObject);
			}

			//Only migrate some general fragments for formats without special general migration requirements
			if (importFormatValue != null
				&& importFormatValue.Value.ToString() != nameof(ImportFormat.LegacyCsv)
				&& importFormatValue.Value.ToString() != nameof(ImportFormat.LegacyPtx)
				&& importFormatValue.Value.ToString() != nameof(ImportFormat.LegacyQdb)
				&& importFormatValue.Value.ToString() != nameof(ImportFormat.LegacyServiceImport)
				&& importFormatValue.Value.ToString() != nameof(ImportFormat.Prf)
				&& importFormatValue.Value.ToString() != nameof(ImportFormat.Script)
				&& importFormatValue.Value.ToString() != nameof(ImportFormat.StatSvn))
			{
				MigrateVariousFormats(jObject);
			}

			// These fragments should be migrated for all formats.
			MigratePathRulesFragment(jObject);
		}

		private void MigrateDmoFormat(JObject jObject)
		{
			var parserOptionsObject = jObject.SelectToken(nameof(ImportOptions.ParserOptions)) as JObject;
			if (parserOptionsObject == null)
			{
				// Without ParserOptions the method adds nothing, not even the fragment.
				return;
			}

			var dmoFragmentToken = parserOptionsObject.SelectToken(nameof(DmoFragment));
			var dmoFragmentObject = dmoFragmentToken as JObject;
			// A missing DmoFragment is created empty. One that exists but is not an object fails
			// the cast, stays as it is and gets no BatchImport key.
			if (dmoFragmentToken == null)
			{
				dmoFragmentObject = new JObject();
				parserOptionsObject.Add(nameof(DmoFragment), dmoFragmentObject);
			}

			if (dmoFragmentObject != null
				&& dmoFragmentObject.SelectToken(nameof(DmoFragment.BatchImport)) == null)
			{
				dmoFragmentObject.Add(nameof(DmoFragment.BatchImport), new JValue(false));
			}
		}

		private void MigrateIpnFormat(JObject jObject)
		{
			var parserOptionsObject = jObject.SelectToken(nameof(ImportOptions.ParserOptions)) as JObject;
			if (parserOptionsObject == null)
			{
				return;
			}

			var ipnFragmentToken = parserOptionsObject.SelectToken(nameof(IpnFragment));
			var ipnFragmentObject = ipnFragmentToken as JObject;
			if (ipnFragmentToken == null)
			{
				ipnFragmentObject = new JObject();
				parserOptionsObject.Add(nameof(IpnFragment), ipnFragmentObject);
			}

			// Each of the six IPN keys is added only when missing, so a partly filled fragment
			// keeps its own values and gains just the absent ones.
			if (ipnFragmentObject != null)
			{
				if (ipnFragmentObject.SelectToken(nameof(IpnFragment.EnableDataTypeCheck)) == null)
				{
					ipnFragmentObject.Add(nameof(IpnFragment.EnableDataTypeCheck), new JValue(true));
				}

				if (ipnFragmentObject.SelectToken(nameof(IpnFragment.DataTypesToImport)) == null)
				{
					ipnFragmentObject.Add(nameof(IpnFragment.DataTypesToImport), new JArray((new JValue("AUTO"))));
				}

				if (ipnFragmentObject.SelectToken(nameof(IpnFragment.DataTypesToIgnore)) == null)
				{
					ipnFragmentObject.Add(nameof(IpnFragment.DataTypesToIgnore), new JArray((new JValue("MAN"))));
				}

				if (ipnFragmentObject.SelectToken(nameof(IpnFragment.ImportOtherDataTypes)) == null)
				{
					ipnFragmentObject.Add(nameof(IpnFragment.ImportOtherDataTypes), new JValue(false));
				}

				if (ipnFragmentObject.SelectToken(nameof(IpnFragment.OnIgnoredDataType)) == null)
				{
					ipnFragmentObject.Add(nameof(IpnFragment.OnIgnoredDataType), new JValue(nameof(DataTypeSeverity.Info)));
				}

				if (ipnFragmentObject.SelectToken(nameof(IpnFragment.OnOtherDataType)) == null)
				{
					ipnFragmentObject.Add(nameof(IpnFragment.OnOtherDataType), new JValue(nameof(DataTypeSeverity.Error)));
				}
			}
		}

		private void MigrateHolosEvlelixFormat(JObject jObject)
		{
			var parserOptionsObject = jObject.SelectToken(nameof(ImportOptions.ParserOptions)) as JObject;
			if (parserOptionsObject == null)
			{
				return;
			}

			var holosEvlelixFragmentToken = parserOptionsObject.SelectToken(nameof(HolosEvlelixFragment));
			var holosEvlelixFragmentObject = holosEvlelixFragmentToken as JObject;
			if (holosEvlelixFragmentToken == null)
			{
				holosEvlelixFragmentObject = new JObject();
				parserOptionsObject.Add(nameof(HolosEvlelixFragment), holosEvlelixFragmentObject);
			}

			if (holosEvlelixFragmentObject != null)
			{
				// ImportNamedSections is replaced by ApplySectionNameWhiteList, which has the
				// opposite meaning. If ApplySectionNameWhiteList already exists, this branch is
				// skipped and any ImportNamedSections key is left in place.
				if (holosEvlelixFragmentObject.SelectToken(nameof(HolosEvlelixFragment.ApplySectionNameWhiteList)) == null)
				{
					var oldNamedSectionToken = holosEvlelixFragmentObject.SelectToken("ImportNamedSections");
					if (oldNamedSectionToken == null)
					{
						holosEvlelixFragmentObject.Add(nameof(HolosEvlelixFragment.ApplySectionNameWhiteList), new JValue(true));
					}
					else
					{
						// Example: ImportNamedSections true becomes ApplySectionNameWhiteList
						// false, and false becomes true. A non-boolean old value, such as a
						// string, gives true, the same as when the old key is absent.
						var oldNamedSectionValue = true;
						if (oldNamedSectionToken.Type == JTokenType.Boolean)
						{
							oldNamedSectionValue = !(bool)oldNamedSectionToken;
						}

						// The old key is removed before the new one is added, so the fragment
						// never holds both.
						holosEvlelixFragmentObject.Remove("ImportNamedSections");
						holosEvlelixFragmentObject.Add(nameof(HolosEvlelixFragment.ApplySectionNameWhiteList), new JValue(oldNamedSectionValue));
					}
				}

				if (holosEvlelixFragmentObject.SelectToken(nameof(HolosEvlelixFragment.SectionNameWhiteList)) == null)
				{
					holosEvlelixFragmentObject.Add(nameof(HolosEvlelixFragment.SectionNameWhiteList), new JArray());
				}
			}
		}

		private void MigrateMergeOptions(JObject mergeOptionsObject)
		{
			// This drops the two catalog keys that the 5.0.2 to 6.0.0 step adds. Each is removed
			// only when it has the expected shape, a scalar or an array.
			var extendableCatalogsAction = mergeOptionsObject.SelectToken("ExtendableCatalogsAction") as JValue;
			if (extendableCatalogsAction != null)
			{
				mergeOptionsObject["ExtendableCatalogsAction"].Parent.Remove();
			}

			var nonExtendableCatalogsGuids = mergeOptionsObject.SelectToken("NonExtendableCatalogsGuids") as JArray;
			if (nonExtendableCatalogsGuids != null)
			{
				mergeOptionsObject["NonExtendableCatalogsGuids"].Parent.Remove();
			}

			// CatalogsOptions starts as an empty array and NewCatalogsAreExtendable as true.
			// Existing values of the right type are kept, while a key of another type is
			// overwritten.
			var catalogsOptionsObject = mergeOptionsObject.SelectToken(nameof(MergeOptions.CatalogsOptions)) as JArray;
			if (catalogsOptionsObject == null)
			{
				catalogsOptionsObject = new JArray();
				mergeOptionsObject[nameof(MergeOptions.CatalogsOptions)] = catalogsOptionsObject;
			}

			var newCatalogsAreExtendableObject = mergeOptionsObject.SelectToken(nameof(MergeOptions.NewCatalogsAreExtendable)) as JValue;
			if (newCatalogsAreExtendableObject == null)
			{
				newCatalogsAreExtendableObject = new JValue(true);
				mergeOptionsObject[nameof(MergeOptions.NewCatalogsAreExtendable)] = newCatalogsAreExtendableObject;
			}

			// NDefCatalogValueOverwritesExistingValues defaults to false here, and the 6.0.1 to
			// 6.0.2 step removes it again.
			var overwritesExistingValuesObject = mergeOptionsObject.SelectToken("NDefCatalogValueOverwritesExistingValues") as JValue;
			if (overwritesExistingValuesObject == null)
			{
				overwritesExistingValuesObject = new JValue(false);
				mergeOptionsObject["NDefCatalogValueOverwritesExistingValues"] = overwritesExistingValuesObject;
			}
		}

		private void MigrateVariousFormats(JObject jObject)
		{
			var parserOptionsObject = jObject.SelectToken(nameof(ImportOptions.ParserOptions)) as JObject;
			if (parserOptionsObject != null)
			{
				// A missing MandatoryFieldFragment is created empty, and MandatoryFields then
				// defaults to an empty array inside it.
				var mandatoryFragmentObject = parserOptionsObject.SelectToken(nameof(MandatoryFieldFragment));
				if (mandatoryFragmentObject == null)
				{
					mandatoryFragmentObject = new JObject();
					parserOptionsObject.Add(nameof(MandatoryFieldFragment), mandatoryFragmentObject);
				}

				var mandatoryFieldObject = mandatoryFragmentObject.SelectToken("MandatoryFields") as JArray;
				if (mandatoryFieldObject == null)
				{
					mandatoryFieldObject = new JArray();
					mandatoryFragmentObject["MandatoryFields"] = mandatoryFieldObject;
				}
			}
		}

		private void MigratePathRulesFragment(JObject jObject)
		{
			var parserOptionsObject = jObject.SelectToken(nameof(ImportOptions.ParserOptions)) as JObject;
			// Each level is looked up with a null-conditional cast, so a missing or wrongly typed
			// ParserOptions, PathRuleFragment or Rules ends the method. Unlike the format methods,
			// nothing is created here.
			var pathRuleFragmentObject = parserOptionsObject?.SelectToken(nameof(PathRuleFragment)) as JObject;
			var rulesObject = pathRuleFragmentObject?.SelectToken(nameof(PathRuleFragment.Rules)) as JArray;
			if (rulesObject == null)
			{
				return;
			}

			// Only properties inside each rule are set and the Rules array itself is not changed,
			// so assigning while enumerating it is valid.
			foreach (var ruleElement in rulesObject)
			{
				// A rule whose DefaultValue is missing, or holds an object or array, gets an empty
				// string.
				var overwritesExistingValuesObject = ruleElement.SelectToken(nameof(PathRule.DefaultValue)) as JValue;
				if (overwritesExistingValuesObject == null)
				{
					overwritesExistingValuesObject = new JValue(string.Empty);
					ruleElement[nameof(PathRule.DefaultValue)] = overwritesExistingValuesObject;
				}
			}
		}
	}
}
