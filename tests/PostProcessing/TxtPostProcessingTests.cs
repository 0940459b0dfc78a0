using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using static Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments.ExternalToolsFragment;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.PostProcessing
{
	/// <summary>
	/// The post-processing rules of the Txt format's options, as its parser runs them on tests/Data/PostProcessing/bracket.txt.
	/// </summary>
	public class TxtPostProcessingTests
	{
		/// <summary>Parses bracket.txt to /Demo with the Txt format's built-in options changed by the test.</summary>
		private static DataImage Parse( Action<TxtParserOptions> change, ImportLog log ) =>
			TestImport.Parse( Connect(), "Txt", change, log, new[] { Sample( "PostProcessing", "bracket.txt" ) }, Demo );

		/// <summary>
		/// Single() throws unless the image holds exactly one measurement, so every test relies on
		/// bracket.txt giving one.
		/// </summary>
		private static string MeasurementAttribute( DataImage image, ushort key ) =>
			image.Measurements.Single().GetAttributeValue( key );

		[Fact]
		public void DefaultRulesMapTemplatesAndBuildThePartPathFromThem()
		{
			var log = new ImportLog();

			var image = Parse( o => { }, log );

			// Attribute 4 is compared by its raw value, so the default mapping must yield a
			// DateTime, not the text of the date.
			Assert.Equal( new DateTime( 2024, 3, 5, 13, 45, 10 ), image.Measurements.Single().GetAttribute( 4 ).RawValue );
			Assert.Equal( "Miller", MeasurementAttribute( image, 8 ) );
			Assert.Contains( "/Demo/Bracket/Left/P1/P1.X", Paths( image ) );
			// The unchanged options log nothing at all, so any message here is a regression.
			Assert.Empty( Messages( log ) );
		}

		[Theory]
		[InlineData( "de-DE", "2024-03-05" )]
		[InlineData( "en-US", "2024-05-03" )]
		public void MappingReadsTheDateInTheEntrysCulture( string culture, string date )
		{
			// The same date text reads as 5 March under de-DE and as 3 May under en-US, so the
			// culture set on the key 4 entry decides the order of day and month.
			var image = Parse( o => o.MappingFragment.Mappings.Single( m => m.AttributeKey == 4 ).Value.CultureIdent = new MappingCultureItem( CultureInfo.GetCultureInfo( culture ) ), new ImportLog() );

			// The expected date is parsed invariantly so the machine's culture can't change it,
			// then the time 13:45:10 is added.
			Assert.Equal( DateTime.Parse( date, CultureInfo.InvariantCulture ).Add( new TimeSpan( 13, 45, 10 ) ), image.Measurements.Single().GetAttribute( 4 ).RawValue );
		}

		[Theory]
		[InlineData( true, "Night" )]
		[InlineData( false, null )]
		public void AutomapFillsAttributesFromTemplatesNamedByKey( bool automap, string expected )
		{
			var image = Parse( o => o.MappingFragment.Automap = automap, new ImportLog() );

			// With automap off, key 6 has no mapping and the attribute stays null.
			Assert.Equal( expected, MeasurementAttribute( image, 6 ) );
		}

		[Fact]
		public void FilePropertiesAreTemplatesForMapping()
		{
			var image = Parse( o => o.MappingFragment.Mappings.Add( new MappingEntry( "Measurement", 9, new MappingValue( "${FilePath} in ${SourceFolder}" ) ) ), new ImportLog() );

			// ${FilePath} expands to the full path of bracket.txt and ${SourceFolder} to its
			// folder.
			Assert.Equal( Data( "PostProcessing", "bracket.txt" ) + " in " + System.IO.Path.GetDirectoryName( Data( "PostProcessing", "bracket.txt" ) ), MeasurementAttribute( image, 9 ) );
		}

		[Theory]
		[InlineData( "Mill*", "Smith", "Smith" )]
		[InlineData( "miller", "Smith", "Smith" )]
		[InlineData( "Mayer", "Smith", "Miller" )]
		public void TranslationTableReplacesMatchingValues( string match, string result, string expected )
		{
			// "Mill*" matches by wildcard and "miller" matches despite its case, so both replace
			// Miller; "Mayer" matches nothing and Miller stays.
			var image = Parse( o => o.MappingFragment.Mappings.Single( m => m.AttributeKey == 8 ).Value.TranslationTable.Add( new ReplacementTableEntry( match, result ) ), new ImportLog() );

			Assert.Equal( expected, MeasurementAttribute( image, 8 ) );
		}

		[Theory]
		[InlineData( CreateParentPartPolicy.BuildHierarchyOnImportRoot, true, false, "/Demo/Bracket/Left/P1" )]
		[InlineData( CreateParentPartPolicy.BuildHierarchyOnRoot, true, false, "/Bracket/Left/P1" )]
		[InlineData( CreateParentPartPolicy.AlwaysCreateParentPart, true, false, "/Demo/bracket/P1" )]
		[InlineData( CreateParentPartPolicy.CreateParentPartForRootImportOnly, true, false, "/Demo/P1" )]
		[InlineData( CreateParentPartPolicy.BuildHierarchyOnRoot, false, false, "/P1" )]
		[InlineData( CreateParentPartPolicy.BuildHierarchyOnRoot, false, true, "/bracket/P1" )]
		public void ParentPartPolicyDecidesWhereThePartGoes( CreateParentPartPolicy policy, bool rules, bool moveRootCharacteristics, string characteristic )
		{
			var image = Parse( o => {
				// The policy is stored as its enum name. With rules, ImportRoot gives
				// /Demo/Bracket/Left/P1, Root drops /Demo, AlwaysCreateParentPart puts P1 under a
				// part named after the file, and RootImportOnly gives /Demo/P1.
				o.PathRuleFragment.Policy = policy.ToString();
				o.PathRuleFragment.MoveRootCharacteristics = moveRootCharacteristics;
				// Without rules, Root puts P1 at /P1; MoveRootCharacteristics puts it under a part
				// named after the file instead (/bracket/P1).
				if( !rules )
					o.PathRuleFragment.Rules.Clear();
			}, new ImportLog() );

			Assert.Contains( characteristic, Paths( image ) );
		}

		[Fact]
		public void PathRuleFallsBackToDefaultAndAppliesValueMappings()
		{
			// The first rule turns the TYPE value through its value table, where "Br?cket" matches
			// Bracket and gives Holder; the second has no MISSING value and falls back to Unknown.
			var image = Parse( o => o.PathRuleFragment.Rules = new List<PathRule> {
				new PathRule( "${TYPE}", new[] { new ReplacementTableEntry( "#comment", "" ), new ReplacementTableEntry( "Br?cket", "Holder" ) } ),
				new PathRule( "${MISSING}" ) { DefaultValue = "Unknown" }
			}, new ImportLog() );

			Assert.Contains( "/Demo/Holder/Unknown/P1", Paths( image ) );
		}

		[Fact]
		public void WrongPathRuleIsLoggedAndSkipped()
		{
			var log = new ImportLog();

			// The broken rule goes first, so the rules after it still have to run.
			var image = Parse( o => o.PathRuleFragment.Rules.Insert( 0, new PathRule( "${ Substring( TYPE, }" ) ), log );

			Assert.Contains( "/Demo/Bracket/Left/P1", Paths( image ) );
			Assert.Contains( log.LogEntries, e => e.State == LogState.Error && e.Message.Contains( "Could not apply path rule" ) );
		}

		[Theory]
		[InlineData( "${OPERATOR}", FieldProperty.IsEmpty, ImportMessageType.Error, null )]
		[InlineData( "${ DateTime( DATE ) }", FieldProperty.IsEmpty, ImportMessageType.Error, null )]
		[InlineData( "${MISSING}", FieldProperty.IsEmpty, ImportMessageType.Warning, "Warning The value for the mandatory field expression '${MISSING}' is empty or does not exists." )]
		[InlineData( "${OPERATOR}", FieldProperty.IsTrue, ImportMessageType.Info, "Info The result for the mandatory field expression '${OPERATOR}' is 'true'." )]
		[InlineData( "${MISSING}", FieldProperty.IsFalse, ImportMessageType.Error, "Error The result for the mandatory field expression '${MISSING}' is 'false'." )]
		[InlineData( "${ DateTime( }", FieldProperty.IsEmpty, ImportMessageType.Info, "Error The expression '${ DateTime( }' for the mandatory field definition is not valid." )]
		[InlineData( "${ DateTime(OPERATOR) }", FieldProperty.IsEmpty, ImportMessageType.Warning, "Warning Could not find a value for the mandatory field expression '${ DateTime(OPERATOR) }' in the import file." )]
		public void MandatoryFieldIsReportedWithItsSeverity( string expression, FieldProperty property, ImportMessageType severity, string message )
		{
			var log = new ImportLog();

			// The trace: ${OPERATOR} and DateTime(DATE) have values, so IsEmpty reports nothing;
			// ${MISSING} is empty and IsFalse fails for it, each reported at its severity. An
			// invalid expression is logged as Error even at Info severity.
			Parse( o => o.MandatoryFieldFragment.MandatoryFields.Add( new MandatoryFieldEntry { FieldExpression = expression, FieldProperty = property, ImportMessageType = severity, IsActiv = true } ), log );

			// A null message means the log must stay empty.
			Assert.Equal( message == null ? new string[0] : new[] { message }, Messages( log ) );
		}

		[Fact]
		public void ExternalToolConvertsTheInputBeforeParsing()
		{
			var log = new ImportLog();

			// The tool receives the source and target paths through $SourcePath and $TargetPath,
			// and the parser then reads the target.
			var image = Parse( o => o.ExternalToolsFragment.ExternalToolConfigurations = new List<ExternalToolConfiguration> {
				new ExternalToolConfiguration { IsToolUsed = true, ToolPath = Data( "PostProcessing", "convert.sh" ), ToolArguments = "I $SourcePath $TargetPath" }
			}, log );

			// The Converted level shows that the parts come from the tool's output rather than
			// from bracket.txt.
			Assert.Contains( "/Demo/Converted/Left/P1", Paths( image ) );
			Assert.Contains( "Info The input source was converted to FlexTxt format.", Messages( log ) );
		}

		/// <summary>
		/// The cases are a missing tool, arguments whose expression can't be substituted, and a
		/// tool that fails on an input that does not exist.
		/// </summary>
		[Theory]
		[InlineData( "missing.sh", "I $SourcePath $TargetPath", "The following tool for the file conversation was not found" )]
		[InlineData( "convert.sh", "I ${ Substring( }", "cannot be substituted" )]
		[InlineData( "convert.sh", "I /nonexistent/file $TargetPath", "was cancelled with the following error output" )]
		public void FailingExternalToolIsLoggedAndTheFileIsNotImported( string tool, string arguments, string message )
		{
			var log = new ImportLog();

			var image = Parse( o => o.ExternalToolsFragment.ExternalToolConfigurations = new List<ExternalToolConfiguration> {
				new ExternalToolConfiguration { IsToolUsed = true, ToolPath = Data( "PostProcessing", tool ), ToolArguments = arguments }
			}, log );

			// Any failure of the tool leaves the image without characteristics.
			Assert.Empty( image.InspectionPlan.Characteristics );
			Assert.Contains( log.LogEntries, e => e.State == LogState.Error && e.Message.Contains( message ) );
		}
	}
}
