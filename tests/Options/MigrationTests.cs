using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories.Exceptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.Options
{
	/// <summary>
	/// Stored options of older versions pass through every migration step (ImportOptionsUpgradeHandler) to the
	/// current version, deserialize and import.
	/// </summary>
	public class MigrationTests
	{
		/// <summary>
		/// Loads a sample by file name from Data/Options and returns the same JObject after
		/// migration, so callers see the upgraded tree and not a copy.
		/// </summary>
		private static JObject Upgrade( string file )
		{
			var tree = JObject.Parse( File.ReadAllText( Data( "Options", file ) ) );
			// Upgrade changes the tree in place, so its result is not needed here.
			new ImportOptionsUpgradeHandler().Upgrade( tree );
			return tree;
		}

		[Fact]
		public void OptionsStoredAtVersion1AreMigratedAndImport()
		{
			// The raw 1.0 sample is saved under a GUID name in the temp folder, so parallel test
			// runs never share a file.
			var file = SaveFile( Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".ImportOptions" ), JObject.Parse( File.ReadAllText( Data( "Options", "txt-1.0.json" ) ) ) );
			var run = new OptionsRun();

			// The factory reads the options from the saved file for this import. The returned list
			// holds the server paths below /Demo after the import.
			var paths = run.Import( Part( "Demo" ), new FileImportOptionsSourceFactory( file ), Data( "Options", "part.txt" ) );

			// OptionsRun collects every message of the settings error handler, so an empty list
			// means the 1.0 file was read and accepted.
			Assert.Empty( run.SettingsErrors );
			// The path rule of 1.0 (its value mapping renamed at 3.0) builds the part Lot-A below the import root.
			Assert.Equal( new[] { "/Demo", "/Demo/Lot-A", "/Demo/Lot-A/C1", "/Demo/Lot-A/C1/C1.X", "/Demo/Lot-A/C1/C1.Y" }, paths );
			// The comment stored in the 1.0 sample must survive the migration; Create builds a
			// source straight from the file, outside any import.
			Assert.Equal( "stored at 1.0", FileImportOptionsSourceFactory.Create( file ).GetComment() );
			File.Delete( file );
		}

		/// <summary>
		/// Each version is stamped onto the same minimal tree, so every starting point of the chain
		/// must migrate far enough for the import to use the path rule.
		/// </summary>
		[Theory]
		[InlineData( "1.0" )]
		[InlineData( "2.0" )]
		[InlineData( "3.0" )]
		[InlineData( "4.0.0.0" )]
		[InlineData( "4.1.0.0" )]
		[InlineData( "4.1.1.0" )]
		[InlineData( "4.1.2.0" )]
		[InlineData( "4.1.3.0" )]
		[InlineData( "4.1.4.0" )]
		[InlineData( "5.0.0.0" )]
		[InlineData( "5.0.1.0" )]
		[InlineData( "5.0.2.0" )]
		[InlineData( "6.0.0.0" )]
		[InlineData( "6.0.1.0" )]
		[InlineData( "6.0.2.0" )]
		[InlineData( "6.0.3.0" )]
		[InlineData( "7.0.0.0" )]
		[InlineData( "7.0.1.0" )]
		[InlineData( "7.0.2.0" )]
		[InlineData( "7.0.3.0" )]
		[InlineData( "7.0.4.0" )]
		[InlineData( "7.0.5.0" )]
		[InlineData( "7.0.6.0" )]
		public void OptionsStoredAtEachStepVersionImport( string version )
		{
			// Newtonsoft accepts the single-quoted JSON. The tree holds only the format and a
			// one-rule path rule whose value Lot7 must end up as a part below /Demo.
			var tree = JObject.Parse( "{ 'ImportFormat': 'Txt', 'ParserOptions': { 'PathRuleFragment': { 'Policy': 'BuildHierarchyOnImportRoot', 'Rules': [ { 'Value': 'Lot7' } ] } } }" );
			// AddFirst puts Version ahead of the other properties. ExtractVersion reads it, and
			// the handler uses it to choose the steps to run.
			tree.AddFirst( new JProperty( "Version", version ) );
			var file = SaveFile( Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".ImportOptions" ), tree );
			var run = new OptionsRun();

			var paths = run.Import( Part( "Demo" ), new FileImportOptionsSourceFactory( file ), Data( "Options", "part.txt" ) );

			Assert.Empty( run.SettingsErrors );
			// Contains rather than Equal, because only the part built by the rule matters here,
			// not the whole hierarchy.
			Assert.Contains( "/Demo/Lot7/C1/C1.X", paths );
			File.Delete( file );
		}

		/// <summary>
		/// One sample per format, named after the version it was stored at. The second value is the
		/// identifier under which ImportFormatCollection holds that format.
		/// </summary>
		[Theory]
		[InlineData( "csv-1.0.json", "LegacyCsv" )]
		[InlineData( "txt-1.0.json", "Txt" )]
		[InlineData( "dmo-2.0.json", "Dmo" )]
		[InlineData( "holos-4.1.0.0.json", "HolosAscii" )]
		[InlineData( "weldetro-4.1.4.0.json", "WeldetroTransfer" )]
		[InlineData( "ipn-5.0.2.0.json", "Ipn" )]
		[InlineData( "holosevlelix-6.0.0.0.json", "HolosEvlelix" )]
		[InlineData( "metrolog-7.0.0.0.json", "Metrolog" )]
		public void EachStoredVersionReachesTheCurrentAndDeserializes( string file, string formatId )
		{
			var tree = Upgrade( file );

			// Every sample, whatever its starting version, must end at the current version
			// 7.0.6.0.
			Assert.Equal( "7.0.6.0", (string)tree[ "Version" ] );
			// The location only names the sample; the source works on the already upgraded tree.
			var source = new ImportOptionsSource( new FileSystemImportSettingsLocation( file ), tree );
			// On failure the assert message shows the first exception the source recorded.
			Assert.True( source.IsValidConfiguration(), source.GetFirstException()?.ToString() );
			// Assert.Same compares identity, because formats are shared instances handed out by
			// ImportFormatCollection.
			Assert.Same( ImportFormatCollection.GetFormat( formatId ), source.GetConfigurationFormat() );
			// Deserializing through ConfigurationStorage must give the same format instance as the
			// source reports, so both reading paths agree.
			Assert.Same( source.GetConfigurationFormat(), ConfigurationStorage.CreateInstance<ImportOptionsBase>( tree ).ImportFormat );
		}

		[Theory]
		[InlineData( "{ 'Version': '3.0', 'ImportFormat': 'Dmo', 'ParserOptions': { 'DmoFragment': { } } }" )]
		[InlineData( "{ 'Version': '5.0.0.0', 'ImportFormat': 'MDM', 'ParserOptions': { 'MdmFragment': null } }" )]
		public void IncompleteStoredFragmentsReachTheCurrentVersion( string json )
		{
			var tree = JObject.Parse( json );

			// This must not throw, even though the fragments have nothing to migrate.
			new ImportOptionsUpgradeHandler().Upgrade( tree );

			Assert.Equal( "7.0.6.0", (string)tree[ "Version" ] );
		}

		[Theory]
		// 1.0 -> 2.0: CreateMissingCharacteristics is copied into the InlFragment
		[InlineData( "csv-1.0.json", "ParserOptions.InlFragment.CreateMissingCharacteristics", "true" )]
		// 2.0 -> 3.0: value mappings capitalized, DMODialect renamed, user header syntax added
		[InlineData( "csv-1.0.json", "ParserOptions.PathRuleFragment.Rules[0].ValueMappings[0]", "{ 'Match': 'Lot7', 'Result': 'Lot-A' }" )]
		[InlineData( "dmo-2.0.json", "ParserOptions.DmoFragment.DmoDialect", "'FAW'" )]
		[InlineData( "dmo-2.0.json", "ParserOptions.DmoFragment.UserHeaderSyntax", "'None'" )]
		// 3.0 -> 4.0: the single extend key becomes a key list (kept when active, emptied when not); FAW maps D to E
		[InlineData( "csv-1.0.json", "MergeOptions.ExtendExistingMeasurementsKeys", "[ 6 ]" )]
		[InlineData( "dmo-2.0.json", "MergeOptions.ExtendExistingMeasurementsKeys", "[]" )]
		[InlineData( "dmo-2.0.json", "ParserOptions.DmoFragment.FDExtFromTolMapping", "{ 'D': 'E' }" )]
		// 4.1.2 -> 4.1.3 and 4.1.4 -> 5.0: Holos ignore list added and renamed, extension mapping gets a default column
		[InlineData( "holos-4.1.0.0.json", "ParserOptions.HolosAsciiFragment.IgnoreCharacteristicsMapping", "{ 'Diameter': null }" )]
		[InlineData( "holos-4.1.0.0.json", "ParserOptions.HolosAsciiFragment.CustomExtensionMapping", "{ 'nom': { 'default': 'act' } }" )]
		// 4.1.4 -> 5.0: mapping entries without a value are dropped, SimpleValue becomes Expr with the culture
		[InlineData( "csv-1.0.json", "ParserOptions.MappingFragment.Mappings[1]", "null" )]
		[InlineData( "csv-1.0.json", "ParserOptions.MappingFragment.Mappings[0].Value", "{ 'Expr': '$Batch', 'CultureIdent': 'de-DE', 'TranslationTable': [] }" )]
		[InlineData( "dmo-2.0.json", "ParserOptions.DmoFragment.CoordinateSystemsMapping", "{ 'PCS': 'Part' }" )]
		[InlineData( "dmo-2.0.json", "ParserOptions.PidFragment.PidPartName", "'ProgrammID'" )]
		[InlineData( "weldetro-4.1.4.0.json", "ParserOptions.WeldetroFragment.PartNameKey", "1002" )]
		// 5.0.2 -> 6.0: CreateNewItems and NewItemsAction split into parts and characteristics
		[InlineData( "csv-1.0.json", "MergeOptions.CreateNewCharacteristics", "true" )]
		[InlineData( "csv-1.0.json", "MergeOptions.NewPartsAction", "'Ignore'" )]
		// 6.0 -> 6.0.1: IPN data types, Holos section white list (inverted from ImportNamedSections), path rule default
		[InlineData( "ipn-5.0.2.0.json", "ParserOptions.IpnFragment.OnOtherDataType", "'Error'" )]
		[InlineData( "holosevlelix-6.0.0.0.json", "ParserOptions.HolosEvlelixFragment.ApplySectionNameWhiteList", "true" )]
		[InlineData( "csv-1.0.json", "ParserOptions.PathRuleFragment.Rules[0].DefaultValue", "''" )]
		// 6.0.3 -> 7.0: RetainExistingValues / RetainIfNewer become OverwriteExistingValues
		[InlineData( "csv-1.0.json", "MergeOptions.OverwriteExistingValues", "'NoUpdate'" )]
		[InlineData( "ipn-5.0.2.0.json", "MergeOptions.OverwriteExistingValues", "'UpdateIfNewer'" )]
		// 7.0 -> 7.0.1: Metrolog column variables
		[InlineData( "metrolog-7.0.0.0.json", "ParserOptions.MetrologFragment.NominalValueVariable", "'Column5'" )]
		// 7.0.1 -> 7.0.6: the CSV fragments and the DMO consistency check come from the JSON snippets
		[InlineData( "csv-1.0.json", "ParserOptions.GeneralCsvFragment.UseCustomCsvImporter", "false" )]
		[InlineData( "csv-1.0.json", "ParserOptions.CustomCsvFragment.GeneralHeaderSynthesisConfiguration.HeaderSynthesisMode", "'None'" )]
		[InlineData( "csv-1.0.json", "ParserOptions.CustomCsvFragment.OneMeasuredValuePerRowConfiguration.ColumnDefinitions[4].ColumnCharacteristicNameConfiguration.ColumnCharacteristicNameType", "'Characteristic'" )]
		[InlineData( "csv-1.0.json", "ParserOptions.CustomCsvFragment.OneMeasuredValuePerRowConfiguration.ColumnDefinitions[1].ColumnAttributeTypes", "[ 'CharacteristicAttribute' ]" )]
		[InlineData( "csv-1.0.json", "ParserOptions.CustomCsvFragment.OneMeasurementPerRowConfiguration.ColumnDefinitions[0].ColumnAttributeTypes", "[ 'MeasurementAttribute' ]" )]
		[InlineData( "dmo-2.0.json", "ParserOptions.DmoFragment.MaximumToleranceForConsistencyCheck", "0.02" )]
		// 7.0.4 -> 7.0.5: root characteristics move, root updates prevented
		[InlineData( "csv-1.0.json", "ParserOptions.PathRuleFragment.MoveRootCharacteristics", "true" )]
		[InlineData( "csv-1.0.json", "MergeOptions.PreventRootUpdates", "true" )]
		public void StepsChangeTheStructure( string file, string path, string expected )
		{
			// SelectToken returns null when the path does not exist in the upgraded tree.
			var actual = Upgrade( file ).SelectToken( path );

			// The expected text is JSON, so "null" parses to a token of type Null rather than to a
			// C# null.
			var expectedToken = JToken.Parse( expected );
			// An expected null demands a missing path, for example Mappings[1] of csv-1.0.json:
			// the mapping entry without a value is removed, not set to null. Any other value must
			// match deeply. The assert message prints the path and what was found there.
			Assert.True( expectedToken.Type == JTokenType.Null ? actual == null : JToken.DeepEquals( expectedToken, actual ), path + " = " + actual );
		}

		[Theory]
		[InlineData( "From_7_0_1_to_7_0_2", "Csv_GeneralCsvFragment.json", "GeneralCsvFragment" )]
		[InlineData( "From_7_0_1_to_7_0_2", "Csv_CustomCsvFragment.json", "CustomCsvFragment" )]
		[InlineData( "From_7_0_1_to_7_0_2", "Csv_MandatoryFieldFragment.json", "MandatoryFieldFragment" )]
		[InlineData( "From_7_0_1_to_7_0_2", "Csv_MappingFragment.json", "MappingFragment" )]
		[InlineData( "From_7_0_1_to_7_0_2", "Csv_PathRuleFragment.json", "PathRuleFragment" )]
		[InlineData( "From_7_0_2_to_7_0_3", "Csv_GeneralHeaderSynthesisConfiguration.json", "GeneralHeaderSynthesisConfiguration" )]
		[InlineData( "From_7_0_2_to_7_0_3", "Csv_ColumnCharacteristicNameConfiguration.json", "ColumnCharacteristicNameConfiguration" )]
		[InlineData( "From_7_0_3_to_7_0_4", "Csv_ColumnAttributeTypesOneMeasuredValuePerRow.json", "ColumnAttributeTypes" )]
		[InlineData( "From_7_0_3_to_7_0_4", "Csv_ColumnAttributeTypesOneMeasurementPerRow.json", "ColumnAttributeTypes" )]
		[InlineData( "From_7_0_4_to_7_0_5", "Dmo_DmoFragment.json", "UseDeviationConsistencyCheck" )]
		public void TheStepsFindTheirJsonSnippets( string step, string file, string token )
		{
			// The resource name is the namespace prefix plus the step name, for example
			// "...JsonSnippets.From_7_0_1_to_7_0_2", and the file such as
			// Csv_GeneralCsvFragment.json is looked up within it, in the assembly that holds
			// AbstractMigrationStep.
			var snippet = JsonSnippetReader.ReadEmbeddedResource( typeof( AbstractMigrationStep ).Assembly, "Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Resources.JsonSnippets." + step, file );

			// The null-conditional turns a null snippet into a failed NotNull instead of an
			// exception, and the token proves the right snippet was read.
			Assert.NotNull( snippet?.SelectToken( token ) );
		}

		[Theory]
		[InlineData( "8.0.0.0" )]
		[InlineData( "7.1.0.0" )]
		public void NewerVersionsAreLeftAsTheyAreAndRefused( string version )
		{
			// The 7.0 to 7.0.1 step creates ParserOptions.MetrologFragment for this sample (see
			// StepsChangeTheStructure), so it serves to show whether any step ran.
			var tree = JObject.Parse( File.ReadAllText( Data( "Options", "metrolog-7.0.0.0.json" ) ) );
			tree[ "Version" ] = version;

			new ImportOptionsUpgradeHandler().Upgrade( tree );

			// The fragment is still missing, so Upgrade ran no step on a version it does not know
			// and left the tree alone.
			Assert.Null( tree.SelectToken( "ParserOptions.MetrologFragment" ) );
			// The refusal comes from CheckVersionCeiling on the extracted version, not from
			// Upgrade itself.
			var exception = Assert.Throws<ImportOptionsException>( () => ImportOptionsUpgradeHandler.CheckVersionCeiling( ImportOptionsUpgradeHandler.ExtractVersion( tree ) ) );
			Assert.Equal( $"Expected version 7.0.x.x or lower but found version {version}", exception.Message );
		}

		[Fact]
		public void AVersionOutsideTheStepChainStopsTheMigration()
		{
			var tree = JObject.Parse( File.ReadAllText( Data( "Options", "holos-4.1.0.0.json" ) ) );
			tree[ "Version" ] = "4.1.0";

			// Here Upgrade throws instead of skipping steps or leaving the tree as it is.
			var exception = Assert.Throws<InvalidOperationException>( () => new ImportOptionsUpgradeHandler().Upgrade( tree ) );

			Assert.Equal( "The migration from version 4.1.0 to version 4.1.0.0 requires version 4.0.0.0.", exception.Message );
		}
	}
}
