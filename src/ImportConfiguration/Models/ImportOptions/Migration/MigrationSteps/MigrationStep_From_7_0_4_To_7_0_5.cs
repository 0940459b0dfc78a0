/*
 * Upgrades an import-options JSON tree in place from the 7.0.4 layout to 7.0.5 by filling in
 * settings that older files lack. DoMigration runs four independent steps in a fixed order. Two
 * steps set boolean defaults of true inside ParserOptions and MergeOptions. One step copies
 * consistency-check settings from an embedded JSON snippet into the Dmo fragment, and one adds a
 * zero-value filter flag to the Weldetro fragment. Each step returns quietly when an enclosing
 * object is absent, and the last two read ImportFormat at the root, so at most one of them changes
 * a given document.
 */
using Newtonsoft.Json.Linq;
using System.Reflection;
using log4net;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps;

/// <summary>
///   Contains the migration steps necessary to update ImportOptions from version 7.0.4 to version 7.0.5
/// </summary>
public class MigrationStep_From_7_0_4_To_7_0_5 : AbstractMigrationStep
{
	#region Private static fields

	/// <summary>
	/// Used only for the warnings written when the embedded snippet lacks one of the Dmo settings.
	/// </summary>
	private static readonly ILog Log = LogManager.GetLogger("MigrationStep_From_7_0_4_To_7_0_5");

	#endregion

	#region Private constants

	/// <summary>
	///   The subdirectory containing the json snippets for this migration.
	/// </summary>
	private const string JsonSnippetResourceSubDirectory = "From_7_0_4_to_7_0_5";

	#endregion

	#region Constructors

	/// <summary>
	///   Initializes a new instance of the <see cref="MigrationStep_From_7_0_4_To_7_0_5" /> class.
	/// </summary>
	public MigrationStep_From_7_0_4_To_7_0_5()
			: base(MigrationVersions.V7_0_4_0, MigrationVersions.V7_0_5_0) { }

	#endregion

	#region Protected methods

	/// <summary>
	///   Performs the actual migration.
	/// </summary>
	/// <param name="jObject">The JSON object to be upgraded.</param>
	protected override void DoMigration(JObject jObject)
	{
		// SelectToken with 'as JObject' yields null both when ParserOptions is missing and when it
		// is not an object, and either way the path-rule step is skipped.
		var parserOptionsObject = jObject.SelectToken("ParserOptions") as JObject;
		if (parserOptionsObject != null)
		{
			MigratePathRuleFragment(parserOptionsObject);
		}

		var mergeOptionsObject = jObject.SelectToken("MergeOptions") as JObject;
		if (mergeOptionsObject != null)
		{
			MigrateMergeOptions(mergeOptionsObject);
		}

		// These steps get the root rather than ParserOptions because they must first check
		// ImportFormat, which sits at the top level.
		MigrateDmoFragment(jObject);

		MigrateWeldetroTransferFragment(jObject);
	}

	private void MigratePathRuleFragment(JObject parserOptionsObject)
	{
		var pathRuleFragmentObject = parserOptionsObject.SelectToken("PathRuleFragment") as JObject;
		if (pathRuleFragmentObject == null)
		{
			return;
		}

		var pathRuleFragmentObjectRootPath = pathRuleFragmentObject.SelectToken("MoveRootCharacteristics") as JValue;
		// A missing value or one of another type, e.g. the string "false", is replaced with true,
		// while an existing boolean, even false, is kept.
		if (pathRuleFragmentObjectRootPath == null || pathRuleFragmentObjectRootPath.Type != JTokenType.Boolean)
		{
			pathRuleFragmentObject["MoveRootCharacteristics"] = new JValue(true);
		}
	}

	private void MigrateMergeOptions(JObject mergeOptionsObject)
	{
		var preventRootUpdates = mergeOptionsObject.SelectToken("PreventRootUpdates") as JValue;
		// Same rule as for MoveRootCharacteristics: only a missing or non-boolean
		// PreventRootUpdates becomes true.
		if (preventRootUpdates == null || preventRootUpdates.Type != JTokenType.Boolean)
		{
			mergeOptionsObject["PreventRootUpdates"] = new JValue(true);
		}
	}

	private void MigrateDmoFragment(JObject jObject)
	{
		var importFormatValue = jObject.SelectToken("ImportFormat") as JValue;
		if (importFormatValue == null)
		{
			return;
		}

		// This is an ordinal, case-sensitive comparison of the token text, so an ImportFormat of
		// "dmo" or "DMO" leaves the document unchanged.
		if (!importFormatValue.Value.ToString().Equals("Dmo"))
		{
			return;
		}

		var parserOptions = jObject.SelectToken("ParserOptions") as JObject;
		if (parserOptions == null)
		{
			return;
		}

		var dmoFragment = parserOptions.SelectToken("DmoFragment") as JObject;
		if (dmoFragment == null)
		{
			return;
		}

		MigrateDeviationConsistency(dmoFragment);
	}

	private void MigrateDeviationConsistency(JObject dmoFragmentObject)
	{
		// The resource name joins the namespace prefix, this step's subdirectory and the file name
		// with dots, and the ?. on each lookup turns a null result into four warnings instead of
		// an exception.
		var jsonResource = JsonSnippetReader.ReadEmbeddedResource(Assembly.GetExecutingAssembly(), "Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Resources.JsonSnippets." + JsonSnippetResourceSubDirectory, "Dmo_DmoFragment.json");

		// add UseDeviationConsistencyCheck
		var jTokenUseDeviationConsistencyCheck = jsonResource?.SelectToken("UseDeviationConsistencyCheck");
		if (jTokenUseDeviationConsistencyCheck != null)
		{
			// JObject.Add throws if the property already exists, so this step expects a
			// DmoFragment that does not yet carry these four settings.
			dmoFragmentObject.Add("UseDeviationConsistencyCheck", jTokenUseDeviationConsistencyCheck);
		}
		else
		{
			Log.Warn("Cannot add UseDeviationConsistencyCheck in ImportOptionsUpgradeHandler for Dmo ImportOption.");
		}

		// add UseToleranceForConsistencyCheck
		var jTokenUseToleranceForConsistencyCheck = jsonResource?.SelectToken("UseToleranceForConsistencyCheck");
		if (jTokenUseToleranceForConsistencyCheck != null)
		{
			dmoFragmentObject.Add("UseToleranceForConsistencyCheck", jTokenUseToleranceForConsistencyCheck);
		}
		else
		{
			Log.Warn("Cannot add UseToleranceForConsistencyCheck in ImportOptionsUpgradeHandler for Dmo ImportOption.");
		}

		// add MaximumToleranceForConsistencyCheck
		var jTokenMaximumToleranceForConsistenzCheck = jsonResource?.SelectToken("MaximumToleranceForConsistencyCheck");
		// As with the settings above, a token missing from the snippet is only logged, and the
		// remaining ones are still added.
		if(jTokenMaximumToleranceForConsistenzCheck != null)
		{
			dmoFragmentObject.Add("MaximumToleranceForConsistencyCheck", jTokenMaximumToleranceForConsistenzCheck);
		}
		else
		{
			Log.Warn("Cannot add MaximumToleranceForConsistencyCheck in ImportOptionsUpgradeHandler for Dmo ImportOption.");
		}

		// add MessageTypeForConsistencyCheck
		var jTokenMessageTypeForConsistencyCheck = jsonResource?.SelectToken("MessageTypeForConsistencyCheck");
		if (jTokenMessageTypeForConsistencyCheck != null)
		{
			dmoFragmentObject.Add("MessageTypeForConsistencyCheck", jTokenMessageTypeForConsistencyCheck);
		}
		else
		{
			Log.Warn("Cannot add MessageTypeForConsistencyCheck in ImportOptionsUpgradeHandler for Dmo ImportOption.");
		}
	}

	private void MigrateWeldetroTransferFragment(JObject jObject)
	{
		var importFormatValue = jObject.SelectToken("ImportFormat") as JValue;
		if (importFormatValue == null)
		{
			return;
		}

		// Like the Dmo check, this requires ImportFormat to equal "WeldetroTransfer" exactly.
		if (!importFormatValue.Value.ToString().Equals("WeldetroTransfer"))
		{
			return;
		}

		var parserOptions = jObject.SelectToken("ParserOptions") as JObject;
		if (parserOptions == null)
		{
			return;
		}

		var dmoFragment = parserOptions.SelectToken("WeldetroFragment") as JObject;
		if (dmoFragment == null)
		{
			return;
		}

		// Properties "IgnoreMeasurementValuesWithZeroValue" was added to the WELDETRO Transfer ImportOptions in version 7.0.5.
		// Before the introduction of this ImportOption the "Auswhlkriterien: Ergebnisse mit 0-Werten verwenden" was true,
		// this means Zero values were not filtered out. 
		var ignoreMeasurementValuesWithZeroValue = dmoFragment.SelectToken("IgnoreMeasurementValuesWithZeroValue") as JValue;
		// Unlike the two boolean defaults, only an absent token is filled here, and a present
		// value of any type is left as it is.
		if (ignoreMeasurementValuesWithZeroValue == null)
		{
			dmoFragment["IgnoreMeasurementValuesWithZeroValue"] = new JValue(false);
		}
	}

	#endregion Protected methods
}
