/*
 * Checks the rules that the format results rest on, one parser or input filter at a time instead
 * of through a full import. Inputs are small files written with Temp or the shared samples from
 * Data. Parse turns them into an image whose plan, measured values and log messages are compared
 * as exact text. The cases cover XML format detection, Weldetro .dfd/.dfx pairing, Weldetro line
 * mistakes and structure grouping, ValviviaZwi data and header warnings, LegacyHgvXml document
 * errors, MDM empty alignments and Prf line handling. They also cover the Qdb parser's preview
 * limit and root placement across two ImportStep calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.RemainingFormats
{
	/// <summary>
	/// The rules and error paths the remaining formats' results rest on.
	/// </summary>
	public class RemainingFormatsRulesTests
	{
		private const string WeldetroHeader = "K0100 2\r\nK1001/1 P-100\r\nK1002/1 Shaft\r\nK2001/1 C1\r\nK2002/1 {0}\r\nK2001/2 C2\r\nK2002/2 {1}\r\n";

		[Fact]
		public void XmlFilesGoToMdmOnlyWithAnMdmExportRoot()
		{
			var listener = new ImportViewModelErrorListener( Connect() );
			// Both XML files go through one builder; each group must hold exactly one source and
			// is found by that source's name.
			var groups = new InputGroupBuilder( listener ).Build( new[] { Data( "Mdm", "door-plan.xml" ), Data( "LegacyHgvXml", "door.xml" ) }.Select( file => new FileInputSource( file, true ) ) ).ToList();

			// Only door-plan.xml has the MDM export root, so it goes to MDM while door.xml falls
			// to LegacyHgvXml.
			Assert.Equal( "MDM", groups.Single( g => g.InputSources.Single().GetSourceName() == "door-plan.xml" ).ImportFormat.FormatIdentifier );
			Assert.Equal( "LegacyHgvXml", groups.Single( g => g.InputSources.Single().GetSourceName() == "door.xml" ).ImportFormat.FormatIdentifier );
		}

		/// <summary>
		/// waitForCompletion is the answer for every source. A lone .dfd with false is imported
		/// alone, and with true it is held back. A lone .dfx is held back either way. With a .dfd,
		/// its .dfx and an unrelated .dfq, the group is the pair, .dfd first, and the .dfq is left
		/// out.
		/// </summary>
		[Theory]
		[InlineData( "pair.dfd", false, "pair.dfd", null )]
		[InlineData( "pair.dfd", true, "", "pair.dfd" )]
		[InlineData( "pair.dfx", false, "", "pair.dfx" )]
		[InlineData( "pair.dfx pair.dfd shaft.dfq", false, "pair.dfd pair.dfx", null )]
		public void WeldetroFilterGroupsADfdWithItsDfxOrWaitsForTheOtherHalf( string files, bool waitForCompletion, string group, string incomplete )
		{
			var sources = files.Split( ' ' ).Select( file => (IInputSource)new FileInputSource( Data( "WeldetroTransfer", file ), true ) ).ToList();
			var incompletes = new List<IInputSource>();

			// Besides the wait decision and the incomplete callback, the two further callbacks are
			// left empty; the result is the sources of one group.
			var found = ImportFormatCollection.GetFormat( "WeldetroTransfer" ).FormatInformation.InputFilter.FilterSources( sources, source => waitForCompletion, incompletes.Add, source => { }, ( source, message, exception ) => { } );

			Assert.Equal( group, string.Join( " ", found.Select( source => source.GetSourceName() ) ) );
			// SingleOrDefault fails the test if more than one source is marked incomplete.
			Assert.Equal( incomplete, incompletes.SingleOrDefault()?.GetSourceName() );
		}

		[Theory]
		[InlineData( "K7000 x", "Warning Line 8, column 2: Unknown K field 7000; it is ignored." )]
		[InlineData( "Kx 1", "Error Line 8, column 2: A number from 0 to 65535 was expected, but 'x' was found." )]
		public void WeldetroLineMistakesAreReportedWithLineAndColumnAndTheRestImports( string line, string message )
		{
			var log = new ImportLog();
			// The data line after the mistake holds 10.02 for the first characteristic and 50.1
			// for the second, so the value check proves that reading went on.
			var file = Temp( "mistake.dfq", string.Format( WeldetroHeader, "Diameter", "Length" ) + line + "\r\n10.02\u00140\u001412.03.2020/08:15:30\u000f50.1\u00140\u001412.03.2020/08:15:30\r\n" );

			var image = Parse( "WeldetroTransfer", log, file );

			// The mistake message must be the first one logged.
			Assert.Equal( message, Messages( log ).First() );
			Assert.Equal( "50.1", Value( image, 0, "Shaft/Length" ) );
		}

		[Theory]
		// Only an underscore before the last character goes: "Bore_1" joins "Bore", "Bore_12" makes "Bore_1".
		[InlineData( "Bore_1", "Bore_12", "Shaft/Bore, Shaft/Bore/Bore.1, Shaft/Bore_1, Shaft/Bore_1/Bore_1.2", "Shaft/Bore_1/Bore_1.2" )]
		// A one-character name stays as it is.
		[InlineData( "D", "Bore_1", "Shaft/Bore, Shaft/Bore/Bore.1, Shaft/D", "Shaft/Bore/Bore.1" )]
		public void WeldetroStructureModificationGroupsByNameWithoutItsLastCharacter( string first, string second, string expected, string secondPath )
		{
			// The defaults are cast to the Weldetro parser options so the structure switch can be
			// reached.
			var options = (WeldetroTransferParserOptions)DefaultOptions( "WeldetroTransfer" );
			// Switches on the grouping by name without its last character. Bore_1 goes under a
			// Bore group as Bore.1, and Bore_12 goes under a Bore_1 group as Bore_1.2.
			options.WeldetroFragment.ModifyCharacteristicStructure = true;
			var file = Temp( "bores.dfq", string.Format( WeldetroHeader, first, second ) + "10.02\u00140\u001412.03.2020/08:15:30\u000f50.1\u00140\u001412.03.2020/08:15:30\r\n" );

			var image = Parse( Connect(), options, new ImportLog(), file );

			// Names are sorted ordinally so the comparison depends neither on the order the parser
			// emits them nor on the culture.
			Assert.Equal( expected, string.Join( ", ", image.InspectionPlan.Characteristics.Select( Name ).OrderBy( n => n, StringComparer.Ordinal ) ) );
			// The second characteristic's 50.1 follows it into its new path.
			Assert.Equal( "50.1", Value( image, 0, secondPath ) );
		}

		[Fact]
		public void ValviviaZwiDataLineWithoutPointNameIsSkipped()
		{
			// The bare 'd2' line has no point name; it is skipped, and P1 still gets 0.1 from the
			// first measurement.
			var file = Temp( "short.zwi", "t1 1 12.03.2020 08:15:30\nd1 P1 0.1\nd2\n" );

			Assert.Equal( "0.1", Value( Parse( "ValviviaZwi", new ImportLog(), file ), 0, "P1/P1.X" ) );
		}

		[Theory]
		[InlineData( "t3 1 12.03.2020 08:15:30", "Line 3: No consecutive number is used for the measurement number!" )]
		[InlineData( "tx 1 12.03.2020 08:15:30", "Line 3: The measurement number (after 't') is missed!" )]
		[InlineData( "t2 1 12.03.2020 08:15:30 L W S G G G G #AB", "Line 3, column 40: The string for the variant coding (string prefix: #) contains less than 10 characters and is ignored!" )]
		[InlineData( "t2 1 12.03.2020 08:15:30 L W S G G G G #A4LQE NSS x 99", "Line 3: All optional parameters for this measurement are ignored, because the identifier 'p' is missed!" )]
		[InlineData( "t2 1 12.03.2020 08:15:30 L W S G G G G #A4LQE NSS p 99 L2 extra", "Line 3: The line contains more measurement parameters than specified for this format (additional parameters are ignored)!" )]
		public void ValviviaZwiHeaderMistakesAreWarnedWithTheirLine( string header, string warning )
		{
			var log = new ImportLog();
			var file = Temp( "body.zwi", "t1 1 12.03.2020 08:15:30\nd1 P1 0.1\n" + header + "\nd1 P1 0.2\n" );

			var image = Parse( "ValviviaZwi", log, file );

			// Assert.Single fails if the mistake gives more or fewer than one message.
			Assert.Equal( "Warning " + warning, Assert.Single( Messages( log ) ) );
			// Both measurements keep their P1 value, so the warned header does not drop its data
			// line.
			Assert.Equal( new[] { "0.1", "0.2" }, new[] { 0, 1 }.Select( i => Value( image, i, "P1/P1.X" ) ) );
		}

		/// <summary>
		/// Four ways a file yields no characteristics: broken XML, a wrong root, an empty
		/// MEASUREMENTS root that only gives info, and a date that does not fit its lextype
		/// pattern.
		/// </summary>
		[Theory]
		[InlineData( "<MEASUREMENTS><MEASUREMENT>", "Error The file '{0}' is not a valid xml document." )]
		[InlineData( "<RESULTS/>", "Error Invalid xml import file: {0}. The root element must be: MEASUREMENTS" )]
		[InlineData( "<MEASUREMENTS/>", "Info No measurements to import." )]
		[InlineData( "<MEASUREMENTS><MEASUREMENT><HEADER><MEASDATE lextype=\"DD.mm.YYYY\">2020-03-12</MEASDATE></HEADER><MEASDATA/></MEASUREMENT></MEASUREMENTS>", "Error Cannot convert measurement date: 2020-03-12" )]
		public void LegacyHgvXmlDocumentMistakesAreLogged( string xml, string message )
		{
			var log = new ImportLog();
			var file = Temp( "bad.xml", xml );

			var image = Parse( "LegacyHgvXml", log, file );

			// {0} in the expected text becomes the temp file's full path.
			Assert.Contains( string.Format( message, file ), Messages( log ) );
			Assert.Empty( image.InspectionPlan.Characteristics );
		}

		[Fact]
		public void LegacyHgvXmlMeasurementWithoutHeaderKeepsItsValues()
		{
			// The MEASUREMENT has no HEADER element, only MEASDATA with one feature.
			var file = Temp( "nohdr.xml", "<MEASUREMENTS><MEASUREMENT><MEASDATA><FEATURE><FEATURENAME>Hole1</FEATURENAME><NOM><X>10.0</X></NOM><ACT><X>10.25</X></ACT></FEATURE></MEASDATA></MEASUREMENT></MEASUREMENTS>" );

			// This Value overload takes no measurement index.
			Assert.Equal( "10.25", Value( Parse( "LegacyHgvXml", new ImportLog(), file ), "Hole1/Hole1.X" ) );
		}

		[Fact]
		public void MdmKeepsEmptyAlignmentsWhenAskedTo()
		{
			var options = (MdmParserOptions)DefaultOptions( "MDM" );
			// With the default true, Door/Unused is dropped, as the MDM plan test in
			// RemainingFormatsTests expects.
			options.MdmFragment.DeleteEmptyPartItems = false;

			var image = Parse( Connect(), options, new ImportLog(), Data( "Mdm", "door-plan.xml" ) );

			// The root part's name is the empty string and comes first.
			Assert.Equal( new[] { "", "Door", "Door/RPS", "Door/Unused" }, image.InspectionPlan.Parts.Select( Name ) );
		}

		[Fact]
		public void PrfSkipsIncompleteLinesStopsAtAnEmptyLineAndNamesWithoutIdWhenAskedTo()
		{
			var options = (PrfParserOptions)DefaultOptions( "Prf" );
			// With PrependID off, names are the plain Dia and Wid instead of F1_Dia-style names.
			options.ConcatenationFragment.PrependID = false;
			// Builds a tab-separated line of ten fields, with the name in the fourth and the
			// feature in the tenth; the other fields are the same for every line.
			var line = new Func<string, string, string>( ( name, feature ) => string.Join( "\t", "1", "0", "1", name, "", "10", "-0.1", "0.1", "", feature ) );
			// The lines are, in order: Dia with F1, a four-field Short line, Len with no feature,
			// Wid with F3, an empty line, then After with F4. Only Dia and Wid remain: Short and
			// Len are incomplete, and reading stops at the empty line before After.
			var file = Temp( "plan.prf", line( "Dia", "F1" ) + "\r\n" + "2\t0\t1\tShort\r\n" + line( "Len", "" ) + "\r\n" + line( "Wid", "F3" ) + "\r\n\r\n" + line( "After", "F4" ) + "\r\n" );

			var image = Parse( Connect(), options, new ImportLog(), file );

			Assert.Equal( new[] { "Dia", "Wid" }, image.InspectionPlan.Characteristics.Select( Name ) );
			// The expected 9.9 equals Dia's 10 plus its -0.1.
			Assert.Equal( "9.9", image.InspectionPlan.Characteristics.First().GetAttributeValue( 2110 ) );
		}

		[Fact]
		public void QdbPreviewLimitedToInitialDataGivesThePlanOnly()
		{
			var model = Connect();
			// The parser is made for the source by the factory; it is not obtained through Parse.
			var parser = ParserFactory( model ).CreateImportParser( new FileInputSource( Data( "Qdb", "block.qdb" ), true ), DefaultOptions( "LegacyQdb" ) );
			var context = new ImportContext( PathInformation.Root );
			// Measurements and raw data are asked for, but the preview limit has the last word.
			var hints = Parsers.ImportRequestHints.Measurements | Parsers.ImportRequestHints.RawData | Parsers.ImportRequestHints.LimitToInitialPreviewData;

			// Each ImportStep call returns the next piece. Under the limit the first call gives
			// only the plan, and the second is already empty.
			var first = parser.ImportStep( context, hints, new ImportLog() );
			var second = parser.ImportStep( context, hints, new ImportLog() );

			Assert.Equal( new[] { "Block/Bore" }, first.InspectionPlan.Characteristics.Select( Name ) );
			Assert.Empty( first.Measurements );
			Assert.True( second.IsEmpty() );
		}

		[Theory]
		[InlineData( true, "Demo/Block/Bore" )]
		[InlineData( false, "Demo/Bore" )]
		public void QdbRootBecomesASubpartOfTheTargetOrIsReplacedByIt( bool createRootAsSubpart, string characteristic )
		{
			var options = (QdbImageParserOptions)DefaultOptions( "LegacyQdb" );
			// true keeps the file's Block part as a subpart of the target, and false lets the
			// target Demo take its place.
			options.QdbImageFragment.CreateRootAsSubpart = createRootAsSubpart;
			var model = Connect();
			var parser = ParserFactory( model ).CreateImportParser( new FileInputSource( Data( "Qdb", "block.qdb" ), true ), options );
			// The target part is Demo, so paths start with it.
			var context = new ImportContext( new PathInformation( new PathElement( InspectionPlanEntity.Part, "Demo" ) ) );

			// The first step returns the plan and the second the measurements; both must place the
			// characteristic the same way.
			var plan = parser.ImportStep( context, Parsers.ImportRequestHints.Measurements, new ImportLog() );
			var measurements = parser.ImportStep( context, Parsers.ImportRequestHints.Measurements, new ImportLog() );

			Assert.Equal( characteristic, Name( plan.InspectionPlan.Characteristics.Single() ) );
			// The measurement's characteristic path is joined with '/' so it compares with the
			// plan name.
			Assert.Equal( characteristic, string.Join( "/", measurements.Measurements.Single().Characteristics.Single().Path.Select( e => e.Value ) ) );
		}
	}
}
