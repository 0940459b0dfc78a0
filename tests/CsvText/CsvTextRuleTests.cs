/*
 * Checks the rules behind each text and CSV format: format detection, the Solnedor dialects,
 * separators and qualifiers, and how bad lines are logged. Most tests parse one input straight
 * into a DataImage with TestImport.Parse and look at its inspection plan and measurements. Inputs
 * are either sample files or inline text wrapped by Text. Several tests append lines to the
 * Solnedor sample so that a new feature is read in the context of the sample's own points. Error
 * cases read the ImportLog that was passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.CsvText
{
	/// <summary>The rules the CSV and text imports rest on: detection, dialects, separators, qualifiers and the error paths.</summary>
	public class CsvTextRuleTests
	{
		/// <summary>
		/// Text puts the string's UTF-8 bytes into memory under a /data/ path, so inline content
		/// has a file name like a sample has.
		/// </summary>
		private static IInputSource Text( string name, string content ) => new MemoryInputSource( "/data/" + name, Encoding.UTF8.GetBytes( content ) );

		/// <summary>Parses one input to /Demo with the format's built-in default options (changed where a test says so).</summary>
		private static DataImage Parse( string formatId, IInputSource source, ImportLog log, CsvSettings settings = null, Action<ParserOptionsBase> adjust = null ) =>
			TestImport.Parse( Connect(), formatId, adjust, log, new[] { source }, Demo, settings );

		[Fact]
		public void DetectionGivesEachTxtFileTheFormatWhoseFilterTakesItFirst()
		{
			var files = new[] { "Txt/Metrolog.txt", "Txt/Faro.txt", "Txt/Flex.txt", "Txt/Sample.doa", "Csv/Lorenz.csv" };

			// Each file gets its own FileInputSource, and InputGroupBuilder picks a format for
			// every group it builds.
			var groups = new InputGroupBuilder().Build( files.Select( file => new FileInputSource( Data( file ), true ) ) ).ToList();

			// Single throws if any group has more than one source. ToDictionary throws if two
			// groups share a file name, so each file must end up in a group of its own.
			var formats = groups.ToDictionary( g => Path.GetFileName( g.InputSources.Single().GetSourceName() ), g => g.ImportFormat.FormatIdentifier );
			Assert.Equal( new Dictionary<string, string> {
				{ "Flex.txt", "Txt" }, { "Faro.txt", "FaroTxt" }, { "Metrolog.txt", "Metrolog" }, { "Sample.doa", "Datamyte" }, { "Lorenz.csv", "LegacyCsv" }
			}, formats );
		}

		[Theory]
		[InlineData( SolnedorCsvImporterDialect.RalvaLio, "Demo/PL001/PL001.X", "0", "-0.3", "0.5", "A1" )]
		[InlineData( SolnedorCsvImporterDialect.Evlelix, "Demo/PL001/PL001.X", "100", "-0.3", "0.5", null )]
		[InlineData( SolnedorCsvImporterDialect.Lanromex, "Demo/PL001/X", "100", "99.7", "100.5", null )]
		public void SolnedorDialectDecidesNamesActualsLimitsAndAlignments( SolnedorCsvImporterDialect dialect, string path, string actual, string lower, string upper, string alignment )
		{
			var image = Parse( "LegacyCsv", Sample( "Csv/Solnedor.csv" ), new ImportLog(), Settings( dialect ) );

			var x = image.InspectionPlan.Characteristics.Single( c => Name( c.Path ) == path );
			// All three dialects agree on key 2100. They differ in the child's name (Lanromex
			// drops the feature-name prefix) and in key 2101. They also differ in whether keys
			// 2110 and 2111 hold offsets (-0.3 and 0.5) or absolute values (99.7 = 100 - 0.3 and
			// 100.5 = 100 + 0.5).
			Assert.Equal( "100", x.GetAttributeValue( 2100 ) );
			Assert.Equal( actual, x.GetAttributeValue( 2101 ) );
			Assert.Equal( lower, x.GetAttributeValue( 2110 ) );
			Assert.Equal( upper, x.GetAttributeValue( 2111 ) );
			// RalvaLio reads the alignment block; Evlelix and Lanromex use the alignment parser that reads none
			Assert.Equal( alignment, x.GetAttributeValue( 2511 ) );
			// the line with too few columns is left out
			Assert.DoesNotContain( image.InspectionPlan.Characteristics, c => Name( c.Path ).Contains( "PL003" ) );
		}

		[Fact]
		public void SolnedorDistanceOperationGetsFormulaAndNominalsFromItsPoints()
		{
			// The appended opr line names a DIST operation between PL001 and CL002, and the dist
			// line after it defines D1's own record.
			var content = File.ReadAllText( Data( "Csv/Solnedor.csv" ) ) + "opr,D1,DIST,2,PL001,CL002\ndist,D1,0,0,0,0,0,0,,,,,,,outer,T2,S1\n";

			var image = Parse( "LegacyCsv", Text( "opr.csv", content ), new ImportLog(), Settings( SolnedorCsvImporterDialect.Evlelix ) );

			var y = image.InspectionPlan.Characteristics.Single( c => Name( c.Path ) == "Demo/D1/D1.Y" );
			// The formula refers to both points as siblings through ../ and names the axis as its
			// last argument.
			Assert.Equal( "PT_DIST({../PL001};{../CL002};\"Y\")", y.GetAttributeValue( 2021 ) );
			// PL001 lies at (100, -512.5, 30), CL002 at (200, -400, 40)
			Assert.Equal( "112.5", y.GetAttributeValue( 2100 ) );
			// The X nominal follows the same difference rule as Y: 200 - 100 = 100, while for Y
			// -400 - (-512.5) = 112.5.
			Assert.Equal( "100", image.InspectionPlan.Characteristics.Single( c => Name( c.Path ) == "Demo/D1/D1.X" ).GetAttributeValue( 2100 ) );
		}

		[Theory]
		[InlineData( "hex,H1,0,0,0,0,0,1,,10.0,12.0,,,,outer,T2,S1", "Demo/H1/H1.L2" )]
		[InlineData( "udf,U1,0,0,0,0,0,1,,10.0,12.0,,,,outer,T2,S1", "Demo/U1/U1.L2" )]
		[InlineData( "ell,E1,0,0,0,0,0,1,,10.0,12.0,,,,outer,T2,S1", "Demo/E1/E1.L2" )]
		public void SolnedorSecondLengthReadsTheEleventhField( string line, string path )
		{
			// Counted from one, the eleventh comma-separated field of each line is 12.0, and it
			// must become the second length. The tenth field is 10.0.
			var content = File.ReadAllText( Data( "Csv/Solnedor.csv" ) ) + line + "\n";

			var image = Parse( "LegacyCsv", Text( "l2.csv", content ), new ImportLog(), Settings( SolnedorCsvImporterDialect.Evlelix ) );

			// The text 12.0 comes back as "12", so the value is stored as a number and not as the
			// original text.
			Assert.Equal( "12", image.InspectionPlan.Characteristics.Single( c => Name( c.Path ) == path ).GetAttributeValue( 2100 ) );
		}

		[Fact]
		public void RalvaLioNamesTheDistanceOfADistOperationByItsStrategy()
		{
			var content = File.ReadAllText( Data( "Csv/Solnedor.csv" ) ) + "opr,D1,DIST,2,PL001,CL002\ndist,D1,0,0,0,0,0,0,,,,,,,outer,T2,S1\n";

			var image = Parse( "LegacyCsv", Text( "opr.csv", content ), new ImportLog(), Settings( SolnedorCsvImporterDialect.RalvaLio ) );

			// The same input as the distance test above gets a child ending in .E under RalvaLio,
			// where Evlelix gives .X and .Y children.
			Assert.Contains( image.InspectionPlan.Characteristics, c => Name( c.Path ) == "Demo/D1/D1.E" );
		}

		[Fact]
		public void CsvStartingLikeSolnedorButShorterThanTenLinesIsReadAsTable()
		{
			// The input starts like a Solnedor file but has three lines. It is therefore read as a
			// table: the header cells MAP and Body become characteristics, and the two lines after
			// the header become two measurements.
			var image = Parse( "LegacyCsv", Text( "short.csv", "MAP,Body\nMODEL,Door\n1,2\n" ), new ImportLog() );

			Assert.Equal( new[] { "Demo/Body", "Demo/MAP" }, image.InspectionPlan.Characteristics.Select( c => Name( c.Path ) ).OrderBy( n => n ) );
			Assert.Equal( 2, image.Measurements.Count );
		}

		[Fact]
		public void CustomCsvWithOneMeasurementPerRowTakesQualifiedCellsWhole()
		{
			var image = Parse( "LegacyCsv", Sample( "Csv/MeasurementPerRow.csv" ), new ImportLog(), adjust: options => UseCustomCsv( options, "OneMeasurementPerRow" ) );

			Assert.Equal( new[] { "Demo/C1", "Demo/C2" }, image.InspectionPlan.Characteristics.Select( c => Name( c.Path ) ).OrderBy( n => n ) );
			var b2 = image.Measurements.Single( m => m.GetAttributeValue( 6 ) == "B2" );
			Assert.StartsWith( "2026-12-14T11:00:00", b2.GetAttributeValue( 4 ) );
			// "x, quoted" is one cell, so C1 stays in its column
			Assert.Equal( "10.04", Value( image, b2, "Demo/C1" ) );
			Assert.Null( Value( image, b2, "Demo/C2" ) );
		}

		[Fact]
		public void CustomCsvWithOneMeasuredValuePerRowGroupsRowsByKeyAndLogsValuesThatAreNoNumbers()
		{
			var log = new ImportLog();
			var image = Parse( "LegacyCsv", Sample( "Csv/ValuePerRow.csv" ), log, adjust: options => UseCustomCsv( options, "OneMeasuredValuePerRow" ) );

			var c2 = image.InspectionPlan.Characteristics.Single( c => Name( c.Path ) == "Demo/C2" );
			Assert.Equal( "20", c2.GetAttributeValue( 2101 ) );
			Assert.Equal( "-0.2", c2.GetAttributeValue( 2110 ) );
			Assert.Equal( "0.2", c2.GetAttributeValue( 2111 ) );
			// The rows are grouped by their key into two measurements, one for each distinct key.
			Assert.Equal( 2, image.Measurements.Count );
			var first = image.Measurements.Single( m => m.GetAttributeValue( 4 ).StartsWith( "2026-12-14T10:00:00" ) );
			Assert.Equal( "10.02", Value( image, first, "Demo/C1" ) );
			Assert.Null( Value( image, first, "Demo/C2" ) );
			// The cell 19,95 has a comma where a decimal point is expected, so the conversion
			// fails. This is logged as Info, not as an Error, and the import goes on without that
			// value.
			Assert.Contains( "Info Cannot convert value '19,95' from mapping entry '19,95' to attribute type Double for target 'Value' attribute '1'", Messages( log ) );
		}

		/// <summary>
		/// The two inputs differ in the part line's marker (':' or '=') and in the field separator
		/// (';' or ','). Both must yield the same characteristic and value.
		/// </summary>
		[Theory]
		[InlineData( "Part: P-400\nNr;Merkmal;Richtung;Ist;Soll;Abw;UT;OT\n1;B1;X;10.02;10.0;0.02;-0.1;0.1\n" )]
		[InlineData( "Part= P-400\nNr,Merkmal,Richtung,Ist,Soll,Abw,UT,OT\n1,B1,X,10.02,10.0,0.02,-0.1,0.1\n" )]
		public void MetrologDetectsItsSeparators( string content )
		{
			var image = Parse( "Metrolog", Text( "m.txt", content ), new ImportLog() );

			var x = image.InspectionPlan.Characteristics.Single( c => Name( c.Path ) == "Demo/B1/X" );
			// The nominal 10.0 comes back as "10", so the Soll column is read as a number.
			Assert.Equal( "10", x.GetAttributeValue( 2100 ) );
			Assert.Equal( "0.1", x.GetAttributeValue( 2111 ) );
			Assert.Equal( "10.02", Value( image, image.Measurements.Single(), "Demo/B1/X" ) );
		}

		[Fact]
		public void FlexTxtCharacteristicRowShorterThanItsExtensionColumnIsImported()
		{
			// The appended line holds only the name C3. It is shorter than the column that holds
			// the extension, yet it must still create a characteristic without disturbing the rows
			// before it.
			var image = Parse( "Txt", Text( "short.txt", File.ReadAllText( Data( "Txt", "Flex.txt" ) ) + "C3\r\n" ), new ImportLog() );

			Assert.Contains( image.InspectionPlan.Characteristics, c => Name( c.Path ) == "Demo/C3" );
			Assert.Contains( image.InspectionPlan.Characteristics, c => Name( c.Path ) == "Demo/C1/C1.X" );
		}

		[Fact]
		public void FlexTxtDelimiterLineSetsTheFieldSeparator()
		{
			// The Delimiter line makes ';' the separator, so 1,5 stays one field, read with a
			// decimal comma as 1.5.
			var image = Parse( "Txt", Text( "d.txt", "Delimiter: ;\n#POINT;Extension;%2101;MeasurementValue\nC1;X;1,5;1,52\n" ), new ImportLog() );

			var x = image.InspectionPlan.Characteristics.Single( c => Name( c.Path ) == "Demo/C1/C1.X" );
			Assert.Equal( "1.5", x.GetAttributeValue( 2101 ) );
			Assert.Equal( "1.52", Value( image, image.Measurements.Single(), "Demo/C1/C1.X" ) );
		}

		[Fact]
		public void FlexTxtEmptyMeasuredValueStaysEmptyWhileAgreedAttributesGoToTheParent()
		{
			// Both rows of C1 carry 10 for key 2101, so the value goes to C1 itself. The empty
			// last field of the Y row gives no value at all rather than zero.
			var image = Parse( "Txt", Text( "e.txt", "Delimiter: ;\n$POINT ; Extension ; $2101 ; $1\nC1 ; X ; 10 ; 0.5\nC1 ; Y ; 10 ; \n" ), new ImportLog() );

			Assert.Equal( "10", image.InspectionPlan.Characteristics.Single( c => Name( c.Path ) == "Demo/C1" ).GetAttributeValue( 2101 ) );
			Assert.Equal( "0.5", Value( image, image.Measurements.Single(), "Demo/C1/C1.X" ) );
			Assert.Null( Value( image, image.Measurements.Single(), "Demo/C1/C1.Y" ) );
		}

		[Fact]
		public void DatamyteHeaderNamedTwiceTakesTheLaterColumnsValue()
		{
			var log = new ImportLog();
			// The second Gap1 header starts 59 characters into the line (Date, Time, Collector ID,
			// OPERATOR, SHIFT, PART, ASSY, MODEL and Gap1, each followed by a tab), hence column
			// 60. Its value 2.5 replaces the 1.5 from the first Gap1 column.
			var image = Parse( "Datamyte", Text( "e.doa", "Date\tTime\tCollector ID\tOPERATOR\tSHIFT\tPART\tASSY\tMODEL\tGap1\tGap1\n12/14/2026\t10:15:00\tC7\tMeier\t1\tP-100\tA1\tM1\t1.5\t2.5\n" ), log );

			Assert.Equal( "2.5", Value( image, image.Measurements.Single(), "Demo/Gap1" ) );
			Assert.Contains( "Warning Line 1, column 60: Header 'Gap1' is redefined; measurement values will be overwritten", Messages( log ) );
		}

		[Theory]
		[InlineData( "Datamyte", "e.doa", "Date\tTime\tCollector\nx\n", "Error Line 1, column 11: Expected header 'Collector ID' but found header 'Collector'" )]
		[InlineData( "FaroTxt", "e.txt", "+--\n| Name |\n| C1 |\n+--\n", "Error Cannot import table from line 2. A table must contain at minimum 2 columns." )]
		[InlineData( "FaroTxt", "e.txt", "+--\n| Name | Abw | Ist |\n| C1 | X |\n| C2 | X | 1 |\n+--\n", "Error Cannot import line 3 because the number of columns 2 do not match with 3" )]
		[InlineData( "Metrolog", "e.txt", "Nr;Merkmal;Richtung;Ist;Soll\n1;B1;;10.02;10.0\n2;B2;X;1;1\n", "Warning Line 2 contains no direction name in column 3. Therefore this data line is ignored." )]
		public void MalformedLinesAreLoggedWithTheirLine( string format, string name, string content, string message )
		{
			// Each case gets a new log, so a message from one case cannot satisfy another case's
			// check.
			var log = new ImportLog();
			Parse( format, Text( name, content ), log );

			Assert.Contains( message, Messages( log ) );
		}

		private static void UseCustomCsv( ParserOptionsBase options, string layout )
		{
			// The cast assumes the LegacyCsv format's options are CsvParserOptions. Any other
			// options type makes this throw InvalidCastException.
			var csvOptions = (CsvParserOptions)options;
			csvOptions.GeneralCsvFragment.UseCustomCsvImporter = true;
			csvOptions.CustomCsvFragment.BasicCsvLayout = layout;
		}
	}
}
