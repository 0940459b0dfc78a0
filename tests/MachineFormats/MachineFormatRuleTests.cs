/*
 * Tests of the measuring-machine parsers (Dmo, Ins, Inl, Ipn, HolosAscii, HolosEvlelix) that give
 * the rules and error paths their results rest on. Each test builds its input from text lines or a
 * sample file, may change the parser options through a callback, and parses it into an image. It
 * then checks the image's entity paths, values and attributes, and the log's entries by state,
 * message and line. The Dmo tests share one set of definition lines. One test also puts parts on a
 * fresh server before parsing.
 */
using System;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.MachineFormats
{
	/// <summary>The rules and error paths the measuring-machine parsers' results rest on.</summary>
	public class MachineFormatRuleTests
	{
		private static readonly string[] DmoDefinitions =
		{
			"FILNAM/'HOUSING',4.0",
			"F(CIR1)=FEAT/CIRCLE,INNER,CART,10,20,0,0,0,1,5",
			"T(DIAM1)=TOL/DIAM,-0.1,0.1",
			"FA(CIR1)=FEAT/CIRCLE,INNER,CART,10.01,20.02,0,0,0,1,5.05",
			"TA(DIAM1)=TOL/DIAM,0.05,INTOL",
		};

		/// <summary>
		/// Each statement breaks one rule: mixing an actual feature with a nominal tolerance,
		/// mixing nominal and actual tolerances, having no feature actual, repeating a feature,
		/// using an unknown label (Info, not Warning), an unsupported feature type, or too few
		/// arguments.
		/// </summary>
		[Theory]
		[InlineData( "OUTPUT/FA(CIR1),T(DIAM1)", LogState.Warning, "cannot have feature actuals if nominal tolerances are defined" )]
		[InlineData( "OUTPUT/F(CIR1),T(DIAM1),TA(D9)", LogState.Warning, "either have nominal tolerances or tolerance actuals but not both" )]
		[InlineData( "OUTPUT/F(CIR1),TA(DIAM1)", LogState.Warning, "requires at least one feature actual" )]
		[InlineData( "OUTPUT/F(CIR1),F(CIR1)", LogState.Warning, "defined multiple times as feature" )]
		[InlineData( "OUTPUT/X(CIR1)", LogState.Info, "Unsupported label 'X(CIR1)'" )]
		[InlineData( "F(PL1)=FEAT/BOGUS,CART,1,2,3", LogState.Warning, "the parameter 'BOGUS' is not supported" )]
		[InlineData( "T(D2)=TOL/DIAM", LogState.Warning, "has not enough arguments" )]
		public void DmoStatementBreakingARuleIsLoggedWithItsLineAndAddsNoValue( string statement, LogState state, string message )
		{
			var log = new ImportLog();

			var image = Parse( "Dmo", log, null, Text( "rule.dmo", DmoDefinitions.Concat( new[] { statement } ).ToArray() ) );

			// The predicate lets other entries exist, but exactly one may carry the expected
			// message.
			var entry = Assert.Single( log.LogEntries, e => e.Message.Contains( message ) );
			Assert.Equal( state, entry.State );
			// Five definition lines plus the appended statement give 6, so the logged line is the
			// 1-based line in the file.
			Assert.Equal( DmoDefinitions.Length + 1, entry.Line );
			// The rule-breaking statement is the only OUTPUT, so no characteristic appears
			// anywhere.
			Assert.Empty( image.Measurements.SelectMany( m => m.Characteristics ) );
		}

		[Fact]
		public void DmoActualOutputWithoutNominalOutputStillGivesItsValue()
		{
			var image = Parse( "Dmo", new ImportLog(), null, Text( "actual.dmo", DmoDefinitions.Concat( new[] { "OUTPUT/FA(CIR1),TA(DIAM1)" } ).ToArray() ) );

			// The 0.05 comes from TA(DIAM1), so an actual OUTPUT is read even when no nominal
			// OUTPUT came before it.
			Assert.Equal( "0.05", Value( image, "CIR1/CIR1.D" ) );
		}

		[Fact]
		public void DmoActualOutputTakesTheOutfilNameOfItsNominalOutput()
		{
			// TEXT/OUTFIL,'MPA' stands before the nominal OUTPUT only, yet the test expects the
			// actual OUTPUT to land under MPA rather than under CIR1.
			var image = Parse( "Dmo", new ImportLog(), options => ( (DmoParserOptions)options ).DmoFragment.OutfilOutputNaming = true, Text( "outfil.dmo",
				"F(CIR1)=FEAT/CIRCLE,INNER,CART,10,20,0,0,0,1,5", "T(DIAM1)=TOL/DIAM,-0.1,0.1", "TEXT/OUTFIL,'MPA'", "OUTPUT/F(CIR1),T(DIAM1)",
				"FA(CIR1)=FEAT/CIRCLE,INNER,CART,10.01,20.02,0,0,0,1,5.05", "TA(DIAM1)=TOL/DIAM,0.05,INTOL", "OUTPUT/FA(CIR1),TA(DIAM1)", "ENDFIL" ) );

			Assert.Equal( new[] { "/", "/MPA", "/MPA/MPA.D" }, Paths( image ) );
		}

		[Fact]
		public void DmoLabelWithBlanksBeforeItsClosingBracketNamesTheSameFeature()
		{
			// Only the definitions get a blank before ')'; the OUTPUT lines keep the bare labels,
			// so a value found under CIR1 shows both spellings name one feature.
			var lines = DmoDefinitions.Select( line => line.Replace( "(CIR1)=", "(CIR1 )=" ).Replace( "(DIAM1)=", "(DIAM1 )=" ) )
				.Concat( new[] { "OUTPUT/F(CIR1),T(DIAM1)", "OUTPUT/FA(CIR1),TA(DIAM1)" } ).ToArray();

			var image = Parse( "Dmo", new ImportLog(), null, Text( "blank.dmo", lines ) );

			Assert.Equal( "0.05", Value( image, "CIR1/CIR1.D" ) );
		}

		[Fact]
		public void DmoStatementContinuedWithDollarIsJoinedAndLaterLinesKeepTheirFileLineNumbers()
		{
			var log = new ImportLog();

			var image = Parse( "Dmo", log, null, Text( "wrapped.dmo",
				"FILNAM/'HOUSING',4.0",
				"$$ a comment",
				"F(CIR1)=FEAT/CIRCLE,INNER,CART,$",
				"10,20,0,0,0,1,5",
				"T(DIAM1)=TOL/DIAM,-0.1,0.1",
				"OUTPUT/F(CIR1),T(DIAM1)",
				"FA(CIR1)=FEAT/CIRCLE,INNER,CART,10.01,20.02,0,0,0,1,5.05",
				"TA(DIAM1)=TOL/DIAM,0.05,INTOL",
				"OUTPUT/FA(CIR1),TA(DIAM1)",
				"OUTPUT/T(DIAM1)" ) );

			Assert.Equal( "5", AttributeValue( EntityAt( image, "CIR1/CIR1.D" ), 2100 ) );
			Assert.Equal( "0.05", Value( image, "CIR1/CIR1.D" ) );
			Assert.Equal( 10, Assert.Single( log.LogEntries ).Line );
		}

		[Fact]
		public void DmoSyntaxErrorIsLoggedWithTheLineItStandsOn()
		{
			var log = new ImportLog();

			Parse( "Dmo", log, null, Text( "syntax.dmo",
				"T(D1=TOL/DIAM,-0.1,0.1",
				"FILNAM/'HOUSING',4.0",
				"F(CIR1)=FEAT/CIRCLE,INNER,CART,$",
				"10,20,0,0,0,1,5",
				"T(D2=TOL/DIAM,-0.1,0.1" ) );

			Assert.Equal( new int?[] { 1, 5 }, log.LogEntries.Where( e => e.Message.Contains( "expected end of label" ) ).Select( e => e.Line ) );
		}

		[Theory]
		[InlineData( true, "Line/CIR1/CIR1.D" )]
		[InlineData( false, "CIR1/CIR1.D" )]
		public void DmoPartIdSearchPlacesThePlanBelowThePartFoundOnTheServer( bool serverHasPid, string expectedPath )
		{
			var server = NewServer();
			if( serverHasPid ) {
				// The three parts end in HOUSING, the name given by FILNAM; Wait blocks until the
				// server has them.
				using( var database = new QualityDatabaseFactory().CreateQualityDatabase( new DatabaseConnection( server ), EmptyLoginRequestHandler.Instance ) ) {
					database.DataServiceRest.CreateParts( new[] { "Line", "Line/ProgrammID", "Line/ProgrammID/HOUSING" }.Select( Part ).ToArray() ).Wait();
				}
			}
			var log = new ImportLog();

			var image = Parse( Connect( server ), "Dmo", log, options => {
				var dmo = (DmoParserOptions)options;
				dmo.PidFragment.EnablePidSearch = true;
				// The part-id expression is built from the PartName system value.
				dmo.PidFragment.PidExpression = ImportParserHelper.SysExp( "PartName" );
			}, Text( "pid.dmo", DmoDefinitions.Concat( new[] { "OUTPUT/F(CIR1),T(DIAM1)", "OUTPUT/FA(CIR1),TA(DIAM1)" } ).ToArray() ) );

			// With the parts on the server the plan sits below Line; without them it stays at the
			// root.
			Assert.Equal( "0.05", Value( image, expectedPath ) );
			// No entry of Warning or worse is logged exactly when the server has the parts.
			Assert.Equal( serverHasPid, !log.LogEntries.Any( e => e.State >= LogState.Warning ) );
		}

		/// <summary>
		/// Each segment of the slash-separated path becomes a part element; for example,
		/// "Line/ProgrammID" gives two elements. Each part gets a new Uuid.
		/// </summary>
		private static InspectionPlanPart Part( string path ) => new InspectionPlanPart {
			Uuid = Guid.NewGuid(),
			Path = new PathInformation( path.Split( '/' ).Select( name => new PathElement( InspectionPlanEntity.Part, name ) ) )
		};

		[Theory]
		[InlineData( true )]
		[InlineData( false )]
		public void InsComponentWithoutToleranceIsKeptOnlyWhenTheOptionsSaySo( bool createWithoutTolerance )
		{
			var image = Parse( "Ins", new ImportLog(), options => ( (InsParserOptions)options ).InsFragment.CreatePosCharacteristicsWithoutTolerance = createWithoutTolerance, Sample( "MachineFormats", "sample.ins" ) );

			// The test expects the N characteristic of P1 to depend on the option, while P1.X is
			// created either way.
			Assert.Equal( createWithoutTolerance, EntityAt( image, "P1/P1.N" ) != null );
			Assert.NotNull( EntityAt( image, "P1/P1.X" ) );
		}

		[Fact]
		public void InsFileWithoutHeaderIsWarnedAndItsEntriesStillRead()
		{
			var log = new ImportLog();
			// Drops every line before the first "-----" line, so the parsed text starts at that
			// separator.
			var lines = System.IO.File.ReadAllLines( Data( "MachineFormats", "sample.ins" ) ).SkipWhile( l => !l.StartsWith( "-----" ) ).ToArray();

			var image = Parse( "Ins", log, null, Text( "noheader.ins", lines ) );

			var entry = Assert.Single( log.LogEntries, e => e.State == LogState.Warning );
			Assert.Equal( 1, entry.Line );
			Assert.Contains( "header", entry.Message );
			Assert.Equal( "5.5", AttributeValue( EntityAt( image, "P2/P2.Z" ), 2100 ) );
		}

		[Fact]
		public void InsUpdateBlockLeftOpenAtTheEndOfTheFileEndsTheImport()
		{
			// The first 17 sample lines are followed by an update block that is opened and never
			// closed.
			var lines = System.IO.File.ReadAllLines( Data( "MachineFormats", "sample.ins" ) ).Take( 17 ).Concat( new[] { "$$START_UPDATE", "P3" } ).ToArray();

			// Parsing runs on a worker task so that a parser that never stops fails the 30-second
			// wait instead of hanging the test run.
			var parse = System.Threading.Tasks.Task.Run( () => Parse( "Ins", new ImportLog(), null, Text( "open.ins", lines ) ) );

			Assert.True( parse.Wait( TimeSpan.FromSeconds( 30 ) ), "the Ins parser did not stop" );
			// Entries read before the open block are still in the image.
			Assert.NotNull( EntityAt( parse.Result, "P1/P1.X" ) );
		}

		[Fact]
		public void InlCoordinateLineWithoutCreatedNormalRunsWithoutWpfAndTakesDeviationsAndAllowancesFromTheirTokens()
		{
			var log = new ImportLog();

			// With missing characteristics not created, P1.N must not exist.
			var image = Parse( "Inl", log, options => ( (InlParserOptions)options ).InlFragment.CreateMissingCharacteristics = false, Sample( "MachineFormats", "sample.inl" ) );

			Assert.Null( EntityAt( image, "P1/P1.N" ) );
			Assert.Equal( "0.02", Value( image, "P1/P1.X" ) );
			Assert.Equal( "-0.03", Value( image, "P1/P1.Y" ) );
			var y = EntityAt( image, "P1/P1.Y" );
			// Attributes 2112 and 2113 are taken from the line's own tokens, not derived from the
			// value.
			Assert.Equal( "-0.04", AttributeValue( y, 2112 ) );
			Assert.Equal( "0.05", AttributeValue( y, 2113 ) );
			// The N line keeps only its normal, whose length needs WPF where present.
			Assert.Null( EntityAt( image, "S1/S1.X" ) );
			// No log entry may quote the P1 line.
			Assert.DoesNotContain( log.LogEntries, e => e.Message.Contains( "'NAME: P1" ) );
		}

		[Theory]
		[InlineData( "AUTO", true, null, null )]
		[InlineData( "MAN", false, LogState.Info, "configured to be ignored" )]
		[InlineData( "HAND", false, LogState.Error, "data type 'HAND' is unknown" )]
		[InlineData( "", false, LogState.Error, "data type is undefined" )]
		public void IpnDataTypeDecidesWhetherTheMeasurementIsImported( string dataType, bool imported, LogState? state, string message )
		{
			// The data type decides the outcome: AUTO imports the value, MAN is ignored with Info,
			// an unknown type or an empty one is an Error.
			var log = new ImportLog();

			var image = Parse( "Ipn", log, null, Text( "type.ipn", "GAUGE ID\tDATA TYPE\tD P1 X", "G-1\t" + dataType + "\t0.25" ) );

			// The characteristic comes from the header column, so it exists even when the
			// measurement is not imported.
			Assert.NotNull( EntityAt( image, "P1/P1.X" ) );
			Assert.Equal( imported ? "0.25" : null, Value( image, "P1/P1.X" ) );
			if( state != null )
				Assert.Equal( state, Assert.Single( log.LogEntries, e => e.Message.Contains( message ) ).State );
		}

		/// <summary>
		/// Columns pair up by position: G-1, AUTO, 0.25 (P1 X), 0.8 (GAP.FLUSH), 0.4 (GAP), 1.5 (UT
		/// GAP). The fifth column, named GAP without a dot, gives 0.4.
		/// </summary>
		[Theory]
		[InlineData( "G-1", "P1/P1.X", null )]
		[InlineData( "G-1\tAUTO\t0.25", "P1/P1.X", "0.25" )]
		[InlineData( "G-1\tAUTO\t0.25\t0.8\t0.4\t1.5", "GAP", "0.4" )]
		public void IpnDataLineShorterThanItsHeaderOrWithADotlessCalculatedNameIsReadUpToItsLastColumn( string data, string path, string value )
		{
			var image = Parse( "Ipn", new ImportLog(), null, Text( "short.ipn", "GAUGE ID\tDATA TYPE\tD P1 X\tD GAP.FLUSH\tD GAP\tUT GAP", data ) );

			Assert.Equal( value, Value( image, path ) );
		}

		[Fact]
		public void IpnWithoutDataLineIsReportedAndGivesNothing()
		{
			var log = new ImportLog();

			// Only a header line is given, so there is no data row.
			var image = Parse( "Ipn", log, null, Text( "nodata.ipn", "GAUGE ID\tD P1 X" ) );

			Assert.Equal( LogState.Warning, Assert.Single( log.LogEntries, e => e.Message.Contains( "contains no data" ) ).State );
			Assert.Empty( image.Measurements );
		}

		/// <summary>
		/// The nominal line carries 3 numbers, or 11 (3 coordinates and 8 tolerance values), or 4,
		/// which is rejected.
		/// </summary>
		[Theory]
		[InlineData( "101 1 \"P1\" 1.0 2.0 3.0", "1", null, "1.1" )]
		[InlineData( "101 1 \"P1\" 1.0 2.0 3.0 -0.1 0.1 -0.1 0.1 -0.1 0.1 -0.2 0.2", "1", "-0.1", "1.1" )]
		[InlineData( "101 1 \"P1\" 1.0 2.0 3.0 -0.1", null, null, "1.1" )]
		public void HolosAsciiNominalTakesElementsAloneOrWithAllTolerancesAndRejectsOtherCounts( string nominal, string target, string lowerAllowance, string actual )
		{
			var log = new ImportLog();

			var image = Parse( "HolosAscii", log, null,
				Text( "a.nom", "401 \"Werkstueck\" \"W1\"", nominal ),
				Text( "a.act", "101 1 \"P1\" 1.1 2.0 3.0 0.1 0 0 0.1" ) );

			// The first nominal line makes W1 the part above P1, as the path shows.
			var x = EntityAt( image, "W1/P1/P1.X" );
			Assert.Equal( target, AttributeValue( x, 2101 ) );
			Assert.Equal( lowerAllowance, AttributeValue( x, 2112 ) );
			// The actual 1.1 is read even when the nominal line was rejected.
			Assert.Equal( actual, Value( image, "W1/P1/P1.X" ) );
			Assert.Equal( target == null, log.LogEntries.Any( e => e.Message.Contains( "Unexpected argument count for measurement point 'P1': expected 3 or 11 but found 4" ) && e.Line == 2 ) );
		}

		/// <summary>
		/// The special rule names a diameter with a 0.000 nominal N; without the rule, or with a
		/// nonzero nominal such as 12.000, it stays D.
		/// </summary>
		[Theory]
		[InlineData( "0.000", true, "P.N" )]
		[InlineData( "0.000", false, "P.D" )]
		[InlineData( "12.000", true, "P.D" )]
		public void HolosEvlelixDiameterWithZeroNominalIsNamedNormalUnderTheSpecialExtensionRule( string nominal, bool useRule, string expectedName )
		{
			// The value line is built column by column: 17 blanks, the component letter, then
			// fields padded to widths 10, 10, 7, 7, 7.
			var image = Parse( "HolosEvlelix", new ImportLog(), options => ( (HolosEvlelixParserOptions)options ).HolosEvlelixFragment.UseSpecialExtensionRule = useRule,
				Text( "rule.hol",
					"Teil       : T1",
					"Nr.|Name        |A |Ist       |Soll      |OT     |UT     |Abw    |Tend",
					"  1 P",
					$"{"",17}D  {nominal,10} {nominal,10} {"0.040",7} {"-0.040",7} {"0.000",7}" ) );

			Assert.NotNull( EntityAt( image, "P/" + expectedName ) );
		}

		[Theory]
		[InlineData( false, null, null )]
		[InlineData( false, "Kontur", "P/P.X" )]
		[InlineData( true, "Kontur", "Links/P/P.X" )]
		public void HolosEvlelixSectionsOutsideTheWhiteListAreDroppedAndLabelsMakeSubpartsWhenAsked( bool subpartPerLabel, string whiteListed, string expectedPath )
		{
			// Without a white-list entry, section Kontur is dropped and no P.X appears. With the
			// label Links and subparts per label, the path gains Links at its root.
			var image = Parse( "HolosEvlelix", new ImportLog(), options => {
				var fragment = ( (HolosEvlelixParserOptions)options ).HolosEvlelixFragment;
				fragment.CreateSubpartPerLabel = subpartPerLabel;
				if( whiteListed != null ) fragment.SectionNameWhiteList.Add( whiteListed );
			}, Text( "sections.hol",
				"Teil       : T1",
				"Nr.|Name        |A |Ist       |Soll      |OT     |UT     |Abw    |Tend",
				"Links:",
				"Kontur",
				"  1 P",
				$"{"",17}X  {"1.010",10} {"1.000",10} {"0.040",7} {"-0.040",7} {"0.010",7}" ) );

			// SingleOrDefault yields null when no P.X exists, which matches the case whose
			// expected path is null.
			Assert.Equal( expectedPath, image.InspectionPlan.Select( e => Name( e.Path ) ).SingleOrDefault( n => n.EndsWith( "P.X" ) ) );
			// A point left without coordinates is dropped.
			Assert.Equal( expectedPath != null, image.InspectionPlan.Any( e => e.Path.Name == "P" ) );
		}

		[Fact]
		public void HolosEvlelixLabelWithBlanksBeforeItsColonIsALabel()
		{
			// The label line has blanks before its colon and must still open subpart Links.
			var image = Parse( "HolosEvlelix", new ImportLog(), options => ( (HolosEvlelixParserOptions)options ).HolosEvlelixFragment.CreateSubpartPerLabel = true, Text( "label.hol",
				"Teil       : T1",
				"Nr.|Name        |A |Ist       |Soll      |OT     |UT     |Abw    |Tend",
				"Links  :",
				"  1 P",
				$"{"",17}X  {"1.010",10} {"1.000",10} {"0.040",7} {"-0.040",7} {"0.010",7}" ) );

			Assert.NotNull( EntityAt( image, "Links/P/P.X" ) );
		}
	}
}
