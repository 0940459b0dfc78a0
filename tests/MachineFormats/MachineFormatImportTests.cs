/*
 * Imports one sample for each measuring-machine format into a new server through
 * ImportIntoNewServer, using the default options. The tests check parts, characteristic paths,
 * chosen attribute values and measured values against the sample. Each sample also holds one bad
 * or unusual line, and the tests check its log entry's state and line number. The Holos ASCII test
 * passes a .nom and a .act file together so that both go into one import.
 */
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.MachineFormats
{
	/// <summary>
	/// Each measuring-machine format imports its sample (default options) into the stand-in server,
	/// as the host's "import" does.
	/// </summary>
	public class MachineFormatImportTests
	{
		/// <summary>
		/// Attr finds the characteristic whose path ends with the given suffix and reads one
		/// attribute key from it.
		/// </summary>
		private static string Attr( ServerContent result, string path, ushort key ) => AttributeValue( result.CharacteristicEndingWith( path ), key );

		[Fact]
		public void DmoSampleGivesFeatureWithToleranceAndMeasuredDeviation()
		{
			var result = ImportIntoNewServer( Demo, "MachineFormats/sample.dmo" );

			Assert.Equal( new[] { "Demo" }, result.Parts.Select( p => Name( p.Path ) ) );
			// No OrderBy is used here, so this assertion also fixes the order in which the
			// characteristics come back.
			Assert.Equal( new[] { "Demo/CIR1", "Demo/CIR1/CIR1.D" }, result.Characteristics.Select( c => Name( c.Path ) ) );
			Assert.Equal( "10", Attr( result, "/CIR1", 2543 ) );
			Assert.Equal( "20", Attr( result, "/CIR1", 2544 ) );
			Assert.Equal( "5", Attr( result, "/CIR1.D", 2100 ) );
			Assert.Equal( "-0.1", Attr( result, "/CIR1.D", 2112 ) );
			Assert.Equal( "0.1", Attr( result, "/CIR1.D", 2113 ) );
			// ValueEndingWith gives the measured value as a double, so it is compared with a
			// number and not with text.
			Assert.Equal( 0.05, result.ValueEndingWith( "/CIR1.D" ) );
			var entry = Assert.Single( result.Log, e => e.Message.Contains( "may not start with minor T" ) );
			Assert.Equal( LogState.Info, entry.State );
			Assert.Equal( 9, entry.Line );
		}

		[Fact]
		public void InsSampleGivesHeaderAttributesAndToleratedComponents()
		{
			var result = ImportIntoNewServer( Demo, "MachineFormats/sample.ins" );

			var part = Assert.Single( result.Parts );
			Assert.Equal( "4711-A", AttributeValue( part, 1001 ) );
			Assert.Equal( "Housing", AttributeValue( part, 1002 ) );
			Assert.Equal( "C", AttributeValue( part, 1932 ) );
			// The stored text uses the platform's line break. Replacing it with \r\n lets the same
			// expected string hold on Windows and on Unix.
			Assert.Equal( "first remark\r\nsecond remark", AttributeValue( part, 1900 ).Replace( System.Environment.NewLine, "\r\n" ) );
			Assert.Equal(
				new[] { "Demo/P1", "Demo/P1/P1.N", "Demo/P1/P1.X", "Demo/P1/P1.Y", "Demo/P2", "Demo/P2/P2.Z" },
				result.Characteristics.Select( c => Name( c.Path ) ).OrderBy( n => n ) );
			Assert.Equal( "Bore top", Attr( result, "/P1", 13001 ) );
			Assert.Equal( "1", Attr( result, "/P1", 2933 ) );
			Assert.Equal( "20", Attr( result, "/P1.Y", 2100 ) );
			Assert.Equal( "-0.1", Attr( result, "/P1.Y", 2112 ) );
			// Both keys 2112 and 2110 hold -0.1, so the tolerance is written to two keys.
			Assert.Equal( "-0.1", Attr( result, "/P1.Y", 2110 ) );
			Assert.Equal( "0.3", Attr( result, "/P2.Z", 2111 ) );
			Assert.Empty( result.Measurements );
			var entry = Assert.Single( result.Log, e => e.Message.Contains( "'UNKNOWN'" ) );
			Assert.Equal( 7, entry.Line );
		}

		[Fact]
		public void InlSampleGivesFeaturesHeaderAndTheValuesThatNeedNoVectorLength()
		{
			var result = ImportIntoNewServer( Demo, "MachineFormats/sample.inl" );

			Assert.Contains( "Demo/P1/P1.X", result.Characteristics.Select( c => Name( c.Path ) ) );
			Assert.Equal( "10", Attr( result, "/P1", 2543 ) );
			Assert.Equal( "Entry type: N", Attr( result, "/S1", 13001 ) );
			var measurement = Assert.Single( result.Measurements );
			Assert.Equal( "Rig-7", AttributeValue( measurement, 6 ) );
			Assert.Equal( "4711", AttributeValue( measurement, 16 ) );
			Assert.StartsWith( "2024-01-02T12:30:00", AttributeValue( measurement, 4 ) );
			// N: X, Y and Z deviations are actual minus nominal, taken before the vector length.
			Assert.Equal( 3, result.ValueEndingWith( "/S1.X" ) );
			Assert.Equal( 4, result.ValueEndingWith( "/S1.Y" ) );
			// The line named BAD 1 gives exactly one Warning whether or not the 3D library is
			// there.
			Assert.Single( result.Log, e => e.State == LogState.Warning && e.Message.Contains( "'NAME: BAD 1'" ) );
			// HasWpf3D decides which outcome is expected for the lines whose values need a vector
			// length.
			if( HasWpf3D ) {
				Assert.Equal( 0.01, result.ValueEndingWith( "/S1.N" ) );
				Assert.Equal( 0.02, result.ValueEndingWith( "/P1.X" ) );
			} else {
				// Without PresentationCore (Mono) the lines that need a vector length stop there.
				Assert.Equal( 2, result.Log.Count( e => e.State == LogState.Warning && e.Message.Contains( "Error parsing data line: 'NAME: " ) && !e.Message.Contains( "BAD" ) ) );
			}
		}

		[Fact]
		public void IpnSampleGivesMeasuredAndCalculatedValuesWithDerivedLimits()
		{
			var result = ImportIntoNewServer( Demo, "MachineFormats/sample.ipn" );

			Assert.Equal(
				new[] { "Demo/GAP.FLUSH", "Demo/GAP.SIDE", "Demo/P1", "Demo/P1/P1.X", "Demo/P1/P1.Y", "Demo/P2", "Demo/P2/P2.N" },
				result.Characteristics.Select( c => Name( c.Path ) ).OrderBy( n => n ) );
			Assert.Equal( "100", Attr( result, "/P1.X", 2101 ) );
			// Key 2101 holds 100 and key 2110 holds 99.5, so the file's limit is stored as an
			// absolute value.
			Assert.Equal( "99.5", Attr( result, "/P1.X", 2110 ) );
			// Limits given, allowances derived: lower allowance is negative.
			Assert.Equal( "-0.6", Attr( result, "/P1.Y", 2112 ) );
			Assert.Equal( "0.6", Attr( result, "/P1.Y", 2113 ) );
			Assert.Equal( "1.5", Attr( result, "/GAP.FLUSH", 2113 ) );
			var measurement = Assert.Single( result.Measurements );
			Assert.StartsWith( "2024-03-14T08:05:09", AttributeValue( measurement, 4 ) );
			Assert.Equal( 0.12, result.ValueEndingWith( "/P1.X" ) );
			Assert.Equal( 0.05, result.ValueEndingWith( "/P2.N" ) );
			// GAP.FLUSH gets its value from a calculated line and not from a point.
			Assert.Equal( 0.8, result.ValueEndingWith( "/GAP.FLUSH" ) );
			// The '#'-prefixed deviation of P1.Y is left out.
			Assert.DoesNotContain( measurement.Characteristics, c => Name( c.Path ).EndsWith( "/P1.Y" ) );
			var entry = Assert.Single( result.Log, e => e.Message.Contains( "'D GAP.SIDE extra'" ) );
			Assert.Equal( LogState.Warning, entry.State );
			Assert.Equal( 1, entry.Line );
		}

		[Fact]
		public void HolosAsciiPairGivesPartFromHeaderNominalsFromNomAndValuesFromAct()
		{
			var result = ImportIntoNewServer( Demo, "MachineFormats/sample.nom", "MachineFormats/sample.act" );

			Assert.Equal( new[] { "Demo", "Demo/HOUSING" }, result.Parts.Select( p => Name( p.Path ) ).OrderBy( n => n ) );
			Assert.Equal( "Process A", Attr( result, "/P1", 2342 ) );
			Assert.Equal( "-0.2", Attr( result, "/P1.Z", 2112 ) );
			Assert.Equal( "5.2", Attr( result, "/P1.Z", 2111 ) );
			Assert.Equal( "5", Attr( result, "/C1.R", 2100 ) );
			// C1 carries 10 under key 2549, while its R child has the nominal 5.
			Assert.Equal( "10", Attr( result, "/C1", 2549 ) );
			// Diameter sub-characteristics are ignored by default.
			Assert.DoesNotContain( result.Characteristics, c => Name( c.Path ).EndsWith( ".DIA" ) );
			Assert.Equal( 10.02, result.ValueEndingWith( "/P1.X" ) );
			Assert.Equal( 0.054, result.ValueEndingWith( "/P1.D" ) );
			Assert.Equal( 5.02, result.ValueEndingWith( "/C1.R" ) );
			Assert.StartsWith( "2024-03-14", AttributeValue( Assert.Single( result.Measurements ), 4 ) );
			var badLine = Assert.Single( result.Log, e => e.Message.Contains( "Expected digit but found 'X'" ) );
			Assert.Equal( LogState.Error, badLine.State );
			Assert.Equal( 6, badLine.Line );
			Assert.Equal( 3, Assert.Single( result.Log, e => e.Message.Contains( "'P9': expected 7 but found 1" ) ).Line );
		}

		[Fact]
		public void HolosEvlelixSampleGivesPointsCoordinatesAndDeviations()
		{
			var result = ImportIntoNewServer( Demo, "MachineFormats/sample.hol" );

			Assert.Equal(
				new[] { "Demo/Bore 1", "Demo/Bore 1/Bore 1.D", "Demo/Bore 1/Bore 1.X", "Demo/Bore 1/Bore 1.Y", "Demo/Plane 2", "Demo/Plane 2/Plane 2.Z", "Demo/Q" },
				result.Characteristics.Select( c => Name( c.Path ) ).OrderBy( n => n ) );
			Assert.Equal( "10", Attr( result, "/Bore 1", 2543 ) );
			Assert.Equal( "12", Attr( result, "/Bore 1.D", 2100 ) );
			Assert.Equal( "-0.04", Attr( result, "/Bore 1.D", 2110 ) );
			Assert.Equal( "0.04", Attr( result, "/Bore 1.D", 2111 ) );
			var measurement = Assert.Single( result.Measurements );
			Assert.StartsWith( "2024-03-14T08:05:09", AttributeValue( measurement, 4 ) );
			Assert.Equal( -0.03, result.ValueEndingWith( "/Bore 1.Y" ) );
			Assert.Equal( 0.01, result.ValueEndingWith( "/Plane 2.Z" ) );
			var entry = Assert.Single( result.Log, e => e.Message.Contains( "'Q' does not belong to any measurement point" ) );
			Assert.Equal( 8, entry.Line );
		}
	}
}
