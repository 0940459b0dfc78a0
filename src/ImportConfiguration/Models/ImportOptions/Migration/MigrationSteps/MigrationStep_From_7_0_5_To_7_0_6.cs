/*
 * Upgrades the custom CSV options of an import-options JSON tree in place from 7.0.5 to 7.0.6. It
 * walks ParserOptions, CustomCsvFragment and OneMeasurementPerRowConfiguration down to a list of
 * column definitions. It then sets the attribute-type array of every Attribute column to the
 * single entry MeasurementAttribute. Definitions that lack a type or an attribute-type array are
 * logged and left unchanged.
 */
using log4net;
using Newtonsoft.Json.Linq;
using System.Globalization;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps;

public class MigrationStep_From_7_0_5_To_7_0_6 : AbstractMigrationStep
{
	#region Private static fields

	private static readonly ILog Log = LogManager.GetLogger("MigrationStep_From_7_0_5_To_7_0_6");

	#endregion

	#region Constructors

	/// <summary>
	///   Initializes a new instance of the <see cref="MigrationStep_From_7_0_5_To_7_0_6" /> class.
	/// </summary>
	public MigrationStep_From_7_0_5_To_7_0_6()
			: base(MigrationVersions.V7_0_5_0, MigrationVersions.V7_0_6_0) { }

	#endregion

	#region Protected methods

	/// <summary>
	///   Performs the actual migration.
	/// </summary>
	/// <param name="jObject">The JSON object to be upgraded.</param>
	protected override void DoMigration(JObject jObject)
	{
		var parserOptionsJObject = jObject.SelectToken("ParserOptions") as JObject;
		if (parserOptionsJObject != null)
		{
			MigrateCustomCsvFragment(parserOptionsJObject);
		}
	}

	private void MigrateCustomCsvFragment(JObject parserOptionsObject)
	{
		var customCsvFragmentJObject = parserOptionsObject.SelectToken("CustomCsvFragment") as JObject;
		if (customCsvFragmentJObject == null)
		{
			return;
		}

		// This takes the first property of the configuration object whatever its name, and its
		// value (jProperty.First) is treated as the column-definition list, while an empty or
		// non-object configuration ends the migration.
		var jProperty = (customCsvFragmentJObject.SelectToken("OneMeasurementPerRowConfiguration") as JObject)?.First;
		if (jProperty == null)
		{
			return;
		}
		MigrateOneMeasurementPerRowColumnDefinitions(jProperty.First);
	}

	private void MigrateOneMeasurementPerRowColumnDefinitions(JToken columnDefinitionsList)
	{
		// Children that are not JSON objects give a null type through the ?. chain, so they fall
		// into the first warning.
		foreach (var child in columnDefinitionsList.Children())
		{
			var currentColumnDefinitionsObject = child as JObject;
			var columnDefinitionType = currentColumnDefinitionsObject?.SelectToken("ColumnDefinitionType") as JValue;
			if (columnDefinitionType == null)
			{
				Log.Warn("Empty column definition type detected. The upgrade will not be complete.");
			}
			else if (!(currentColumnDefinitionsObject?.SelectToken("ColumnAttributeTypes") is JArray))
			{
				Log.Warn("Empty column attribute type detected. The upgrade will not be complete.");
			}
			else if (columnDefinitionType.ToString(CultureInfo.InvariantCulture).Equals(ColumnDefinitionType.Attribute.ToString()))
			{
				// This replaces the whole array, so e.g. ["A", "B"] becomes
				// ["MeasurementAttribute"] and earlier entries are not kept.
				currentColumnDefinitionsObject["ColumnAttributeTypes"] = new JArray(ColumnAttributeType.MeasurementAttribute.ToString());
			}
		}
	}

	#endregion
}
