/*
 * Runs whole imports of sample files through ImportIntoNewServer from TestImport and checks the
 * results. Each test checks the detected format, the characteristic paths, chosen attribute
 * values, the measurements and the logged messages. Path lists are sorted with OrderBy before they
 * are compared, so the order in which the import creates entities does not matter. The culture
 * test changes the thread's cultures and restores them in finally, so other tests on the same
 * thread keep their culture.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.CsvText
{
	/// <summary>
	/// One import per format, as the host runs it: detection, the built-in default options, preview and write into the
	/// stand-in server; each sample holds one harmless mistake, which is logged while the good lines are imported.
	/// </summary>
	public class CsvTextFormatTests
	{
		[Fact]
		public void SolnedorCsvGivesFeaturesWithCoordinatesNominalsAndTolerances()
		{
			var result = ImportIntoNewServer( Demo, "Csv/Solnedor.csv" );

			Assert.Equal( new[] { "LegacyCsv" }, result.Formats );
			// Each feature comes back as a parent plus one child per coordinate or size. The
			// expected paths are already in ordinal order, so the sorted result can be compared
			// directly.
			Assert.Equal( new[] { "Demo/CL002", "Demo/CL002/CL002.D", "Demo/CL002/CL002.X", "Demo/CL002/CL002.Y", "Demo/CL002/CL002.Z",
				"Demo/PL001", "Demo/PL001/PL001.N", "Demo/PL001/PL001.X", "Demo/PL001/PL001.Y", "Demo/PL001/PL001.Z" },
				result.Characteristics.Select( c => Name( c.Path ) ).OrderBy( n => n ) );
			var y = result.Characteristic( "Demo/PL001/PL001.Y" );
			// The value is kept as written in the sample. The negative -512.5 keeps its sign and
			// is not rounded.
			Assert.Equal( "-512.5", y.GetAttributeValue( 2100 ) );
			// tol,T1,0,0.5,-0.3: upper 0.5, lower -0.3
			Assert.Equal( "-0.3", y.GetAttributeValue( 2110 ) );
			Assert.Equal( "0.5", y.GetAttributeValue( 2111 ) );
			Assert.Equal( "12", result.Characteristic( "Demo/CL002/CL002.D" ).GetAttributeValue( 2100 ) );
			Assert.Equal( "Circle", result.Characteristic( "Demo/CL002" ).GetAttributeValue( 13015 ) );
			// This sample yields only inspection plan entities, so the import must not make up a
			// measurement.
			Assert.Empty( result.Measurements );
		}

		[Fact]
		public void CsvTableGivesOneMeasurementPerRow()
		{
			var result = ImportIntoNewServer( Demo, "Csv/Lorenz.csv" );

			Assert.Equal( new[] { "LegacyCsv" }, result.Formats );
			Assert.Equal( new[] { "Demo/Bohrung", "Demo/Laenge" }, result.Characteristics.Select( c => Name( c.Path ) ).OrderBy( n => n ) );
			// Attribute 6 tells the two rows' measurements apart. The values are sorted so the
			// check does not rest on the order in which the rows were written.
			Assert.Equal( new[] { "M-1", "M-2" }, result.Measurements.Select( m => m.GetAttributeValue( 6 ) ).OrderBy( v => v ) );
			// There are exactly two measurements, so with first being the index of M-1, 1 - first
			// is the index of M-2.
			var first = result.Measurements.FindIndex( m => m.GetAttributeValue( 6 ) == "M-1" );
			Assert.Equal( "10.02", result.Value( first, "Demo/Bohrung" ) );
			Assert.Equal( "25.5", result.Value( first, "Demo/Laenge" ) );
			// M-2 has no value for Laenge, and Value gives null rather than an empty string or
			// zero.
			Assert.Null( result.Value( 1 - first, "Demo/Laenge" ) );
		}

		[Fact]
		public void PiWebCsvGivesCharacteristicAttributesByKeyColumns()
		{
			var result = ImportIntoNewServer( Demo, "Csv/PiWeb.csv" );

			Assert.Equal( new[] { "Demo/C1", "Demo/C2" }, result.Characteristics.Select( c => Name( c.Path ) ).OrderBy( n => n ) );
			var c2 = result.Characteristic( "Demo/C2" );
			Assert.Equal( "20.5", c2.GetAttributeValue( 2101 ) );
			Assert.Equal( "-0.2", c2.GetAttributeValue( 2110 ) );
			Assert.Equal( "0.2", c2.GetAttributeValue( 2111 ) );
			// a qualified cell keeps the separator and turns a doubled qualifier into one
			Assert.Equal( "Bohrung, \"gross\"", c2.GetAttributeValue( 2022 ) );
		}

		[Fact]
		public void PiWebCsvQualifiedCellKeepsTheSeparatorItWasSplitOn()
		{
			// Both cultures are saved before they are changed, because the finally block must put
			// back the exact objects that were in place.
			var culture = Thread.CurrentThread.CurrentCulture;
			var uiCulture = Thread.CurrentThread.CurrentUICulture;
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo( "de-DE" );	// list separator ';'
				Thread.CurrentThread.CurrentUICulture = new CultureInfo( "en-US" );	// list separator ','
				var result = ImportIntoNewServer( Demo, "Csv/PiWeb.csv" );
				Assert.Equal( "Bohrung, \"gross\"", result.Characteristic( "Demo/C2" ).GetAttributeValue( 2022 ) );
			}
			finally
			{
				// This runs even when an assertion throws, so the German culture does not leak
				// into later tests that run on this thread.
				Thread.CurrentThread.CurrentCulture = culture;
				Thread.CurrentThread.CurrentUICulture = uiCulture;
			}
		}

		[Fact]
		public void FlexTxtGivesFeaturesWithExtensionsAndOneMeasurement()
		{
			var result = ImportIntoNewServer( Demo, "Txt/Flex.txt" );

			Assert.Equal( new[] { "Txt" }, result.Formats );
			Assert.Equal( new[] { "Demo/C1", "Demo/C1/C1.X", "Demo/C1/C1.Y", "Demo/C2", "Demo/C2/C2.D" }, result.Characteristics.Select( c => Name( c.Path ) ).OrderBy( n => n ) );
			var d = result.Characteristic( "Demo/C2/C2.D" );
			Assert.Equal( "5.5", d.GetAttributeValue( 2101 ) );
			Assert.Equal( "-0.05", d.GetAttributeValue( 2110 ) );
			var measurement = Assert.Single( result.Measurements );
			Assert.Equal( "Schulz", measurement.GetAttributeValue( 8 ) );
			Assert.Equal( "P-200", measurement.GetAttributeValue( 14 ) );
			// StartsWith pins only the date and time to the second, so whatever follows in the
			// stored string does not affect the test.
			Assert.StartsWith( "2026-12-14T11:30:00", measurement.GetAttributeValue( 4 ) );
			Assert.Equal( "10.05", result.Value( 0, "Demo/C1/C1.X" ) );
			Assert.Equal( "5.52", result.Value( 0, "Demo/C2/C2.D" ) );
			// The message is compared as a whole string, so any change to its wording, its line
			// number or the quoted rest breaks this assertion. The measurement values checked
			// above still come through.
			Assert.Contains( "Warning Line 9: There are too many attribute definitions in this line (max: 6); ignored everything after ' 5.52 '", result.Messages );
		}

		[Fact]
		public void FaroTxtGivesTableRowsAsSubCharacteristics()
		{
			var result = ImportIntoNewServer( Demo, "Txt/Faro.txt" );

			Assert.Equal( new[] { "FaroTxt" }, result.Formats );
			Assert.Equal( new[] { "Demo/C1", "Demo/C1/C1.X", "Demo/C1/C1.Y", "Demo/C2", "Demo/C2/C2.D" }, result.Characteristics.Select( c => Name( c.Path ) ).OrderBy( n => n ) );
			var x = result.Characteristic( "Demo/C1/C1.X" );
			Assert.Equal( "10", x.GetAttributeValue( 2100 ) );
			Assert.Equal( "-0.2", x.GetAttributeValue( 2110 ) );
			Assert.Equal( "0.2", x.GetAttributeValue( 2111 ) );
			var measurement = Assert.Single( result.Measurements );
			Assert.Equal( "Lang", measurement.GetAttributeValue( 8 ) );
			Assert.Equal( "P-300", measurement.GetAttributeValue( 17 ) );
			Assert.Equal( "10.1", result.Value( 0, "Demo/C1/C1.X" ) );
			Assert.Equal( "5.01", result.Value( 0, "Demo/C2/C2.D" ) );
			// The row with an empty name is logged as an Error, yet the other rows are still
			// imported, as the path and value checks above show.
			Assert.Contains( "Error Cannot import line 9 because characteristic name is empty.", result.Messages );
		}

		[Fact]
		public void MetrologGivesFeaturesWithDirectionsAndLimits()
		{
			var result = ImportIntoNewServer( Demo, "Txt/Metrolog.txt" );

			Assert.Equal( new[] { "Metrolog" }, result.Formats );
			Assert.Equal( new[] { "Demo/Bohrung1", "Demo/Bohrung1/X", "Demo/Bohrung1/Y", "Demo/Flaeche", "Demo/Flaeche/N" }, result.Characteristics.Select( c => Name( c.Path ) ).OrderBy( n => n ) );
			var y = result.Characteristic( "Demo/Bohrung1/Y" );
			Assert.Equal( "20", y.GetAttributeValue( 2100 ) );
			Assert.Equal( "-0.1", y.GetAttributeValue( 2110 ) );
			Assert.Equal( "0.1", y.GetAttributeValue( 2111 ) );
			Assert.Equal( "19.9", y.GetAttributeValue( 2112 ) );
			// The values 19.9 and 20.1 are the nominal 20 plus -0.1 and 0.1, so the same band is
			// checked both as offsets and as absolute values.
			Assert.Equal( "20.1", y.GetAttributeValue( 2113 ) );
			Assert.Single( result.Measurements );
			Assert.Equal( "19.97", result.Value( 0, "Demo/Bohrung1/Y" ) );
			Assert.Equal( "0.01", result.Value( 0, "Demo/Flaeche/N" ) );
			// A data line without a name is a Warning, not an Error. Only that line is skipped,
			// and the single measurement still has its values.
			Assert.Contains( "Warning Line 6 contains no characteristic name in column 2. Therefore this data line is ignored.", result.Messages );
		}

		[Fact]
		public void DatamyteGivesOneMeasurementPerLine()
		{
			var result = ImportIntoNewServer( Demo, "Txt/Sample.doa" );

			Assert.Equal( new[] { "Datamyte" }, result.Formats );
			Assert.Equal( new[] { "Demo/D1", "Demo/L2" }, result.Characteristics.Select( c => Name( c.Path ) ).OrderBy( n => n ) );
			// Attribute 4 is an ISO-style timestamp, so sorting the strings also sorts the
			// measurements by time.
			var measurements = result.Measurements.OrderBy( m => m.GetAttributeValue( 4 ) ).ToList();
			// Substring(0, 19) cuts each timestamp to yyyy-MM-ddTHH:mm:ss, which drops anything
			// that follows the seconds.
			Assert.Equal( new[] { "2026-12-14T10:15:00", "2026-12-14T10:20:00" }, measurements.Select( m => m.GetAttributeValue( 4 ).Substring( 0, 19 ) ) );
			Assert.All( measurements, m => Assert.Equal( "Meier", m.GetAttributeValue( 8 ) ) );
			// This is the position of the earlier measurement in the unsorted list. With two
			// measurements, 1 - first is the later one.
			var first = result.Measurements.IndexOf( measurements[ 0 ] );
			Assert.Equal( "10.02", result.Value( first, "Demo/D1" ) );
			Assert.Equal( "25.5", result.Value( first, "Demo/L2" ) );
			Assert.Equal( "10.04", result.Value( 1 - first, "Demo/D1" ) );
			// The later line has no L2 value, so only D1 is filled for it.
			Assert.Null( result.Value( 1 - first, "Demo/L2" ) );
			Assert.Contains( "Warning Line 3, column 51: Too many measurement value entries in this line", result.Messages );
		}
	}
}
