/*
 * Parses each format's sample with that format's default options through the shared TestImport
 * helpers and checks the plan, measured values, attributes and log messages that come out. Most
 * tests need only a format id, an ImportLog and files from Data. The structure adaptation test
 * first creates parts and characteristics on the connected server, so the parser has a structure
 * to follow. The culture test swaps the thread culture and restores it in finally. Messages
 * compare as text that starts with the message type, and values are looked up by measurement index
 * and characteristic path.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.RemainingFormats
{
	/// <summary>
	/// Each format's sample through ImportParserFactory with the format's built-in default options.
	/// </summary>
	public class RemainingFormatsTests
	{
		[Fact]
		public void WeldetroTransferDfqGivesPartCharacteristicsAndMeasuredValues()
		{
			var log = new ImportLog();
			var image = Parse( "WeldetroTransfer", log, Data( "WeldetroTransfer", "shaft.dfq" ) );

			// The part name Shaft and P-100 both come from the file's header.
			Assert.Equal( "P-100", image.InspectionPlan.Parts.Single( p => Name( p ) == "Shaft" ).GetAttributeValue( 1001 ) );
			Assert.Equal( new[] { "Shaft/Diameter", "Shaft/Length" }, image.InspectionPlan.Characteristics.Select( Name ) );
			// The sample holds two measurements; index 0 is the first in the file.
			Assert.Equal( 2, image.Measurements.Count );
			Assert.Equal( "10.02", Value( image, 0, "Shaft/Diameter" ) );
			// The second measurement's Length is 49.9, the first's is 50.1.
			Assert.Equal( "49.9", Value( image, 1, "Shaft/Length" ) );
			// The unknown key is reported with its line and the column where its number starts.
			Assert.Equal( "Warning Line 10, column 2: Unknown K field 7000; it is ignored.", Assert.Single( Messages( log ) ) );
		}

		[Fact]
		public void WeldetroTransferDfdWithItsDfxIsOneGroupAndOneImport()
		{
			// The .dfx is listed first on purpose of the filter check: the order in which sources
			// arrive must not matter.
			var sources = new[] { "pair.dfx", "pair.dfd" }.Select( file => (Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources.IInputSource)new Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources.FileInputSource( Data( "WeldetroTransfer", file ), true ) ).ToList();
			// Nothing is held back (wait returns false); the filter must return both files as one
			// group.
			var group = ImportFormatCollection.GetFormat( "WeldetroTransfer" ).FormatInformation.InputFilter.FilterSources( sources, s => false, s => { }, s => { }, ( s, m, x ) => { } );
			Assert.Equal( 2, group.Count );

			// Both full paths go into a single Parse, so the pair is one import.
			var image = Parse( "WeldetroTransfer", new ImportLog(), group.Select( s => s.GetSourceFullName() ).ToArray() );

			Assert.Equal( new[] { "Shaft/Diameter", "Shaft/Length" }, image.InspectionPlan.Characteristics.Select( Name ) );
			// 50.1 is the first measurement's Length in the pair sample.
			Assert.Equal( "50.1", Value( image, 0, "Shaft/Length" ) );
		}

		[Fact]
		public void WeldetroTransferStructureAdaptationFollowsTheServersCharacteristicGroups()
		{
			var model = Connect();
			// Creates part Shaft with a Geometry characteristic and Diameter under it; Wait blocks
			// until each REST call has finished, so the server structure exists before parsing.
			using( var database = model.QualityDatabaseFactory.CreateQualityDatabase( model.Connection, EmptyLoginRequestHandler.Instance ) )
			{
				var shaft = new PathInformation( new PathElement( InspectionPlanEntity.Part, "Shaft" ) );
				database.DataServiceRest.CreateParts( new[] { new InspectionPlanPart { Path = shaft, Uuid = Guid.NewGuid() } } ).Wait();
				database.DataServiceRest.CreateCharacteristics( new[] {
					new InspectionPlanCharacteristic { Path = new PathInformation( shaft.Concat( new[] { PathElement.Char( "Geometry" ) } ) ), Uuid = Guid.NewGuid() },
					new InspectionPlanCharacteristic { Path = new PathInformation( shaft.Concat( new[] { PathElement.Char( "Geometry" ), PathElement.Char( "Diameter" ) } ) ), Uuid = Guid.NewGuid() } } ).Wait();
			}
			var options = (WeldetroTransferParserOptions)DefaultOptions( "WeldetroTransfer" );
			// Adaptation follows the characteristic groups already on the server.
			options.WeldetroFragment.AdaptCharacteristicStructure = true;

			var image = Parse( model, options, new ImportLog(), Data( "WeldetroTransfer", "shaft.dfq" ) );

			// Diameter moves under Geometry as on the server, while Length, which the server
			// lacks, stays directly under Shaft.
			Assert.Contains( "Shaft/Geometry/Diameter", image.InspectionPlan.Characteristics.Select( Name ) );
			Assert.Contains( "Shaft/Length", image.InspectionPlan.Characteristics.Select( Name ) );
			// 10.05 is the second measurement's Diameter, now found under its adapted path.
			Assert.Equal( "10.05", Value( image, 1, "Shaft/Geometry/Diameter" ) );
		}

		[Fact]
		public void MdmPlanGivesAlignedLeftAndRightCharacteristicsWithTransformedNominals()
		{
			var log = new ImportLog();
			var image = Parse( "MDM", log, Data( "Mdm", "door-plan.xml" ) );

			// The unused alignment is dropped; a name without side becomes a left and a right one.
			Assert.Equal( new[] { "", "Door", "Door/RPS" }, image.InspectionPlan.Parts.Select( Name ) );
			// Pt1L is the left one of the pair made from a name without a side.
			var pt1l = image.InspectionPlan.Characteristics.Single( c => Name( c ) == "Door/RPS/Pt1L/Pt1L.X" );
			Assert.Equal( "11", pt1l.GetAttributeValue( 2100 ) );
			Assert.Equal( "-0.5", pt1l.GetAttributeValue( 2110 ) );
			// Pt1R is the right counterpart of the same point.
			Assert.Equal( "-2", image.InspectionPlan.Characteristics.Single( c => Name( c ) == "Door/RPS/Pt1R/Pt1R.Y" ).GetAttributeValue( 2100 ) );
			Assert.Equal( "8", image.InspectionPlan.Characteristics.Single( c => Name( c ) == "Door/RPS/HoleL/HoleL.D" ).GetAttributeValue( 2100 ) );
			// The plan file carries no measurements.
			Assert.Empty( image.Measurements );
			// A reference to an alignment the file never defines only warns.
			Assert.Equal( "Warning A Zbelement definition for the alignment Missing was missed in the XML file.", Assert.Single( Messages( log ) ) );
		}

		[Fact]
		public void LegacyHgvXmlGivesFeatureCharacteristicsAndMeasurementHeaders()
		{
			var log = new ImportLog();
			var image = Parse( "LegacyHgvXml", log, Data( "LegacyHgvXml", "door.xml" ) );

			var x = image.InspectionPlan.Characteristics.Single( c => Name( c ) == "Hole1/Hole1.X" );
			Assert.Equal( "10", x.GetAttributeValue( 2100 ) );
			Assert.Equal( "-0.3", x.GetAttributeValue( 2110 ) );
			// Read from the two measurement headers in file order.
			Assert.Equal( new[] { "SN-1", "SN-2" }, image.Measurements.Select( m => m.GetAttributeValue( 6 ) ) );
			// The date is stored as a round-trip ISO text with seven fraction digits.
			Assert.Equal( "2020-03-12T08:15:30.0000000", image.Measurements[ 0 ].GetAttributeValue( 4 ) );
			// Each measurement has the actual value it holds in the file.
			Assert.Equal( new[] { "10.25", "10.1" }, new[] { 0, 1 }.Select( i => Value( image, i, "Hole1/Hole1.X" ) ) );
			// DEV that is not ACT - NOM is reported for the sub characteristic.
			Assert.Contains( "Warning Constistency error on sub characteristic 'Hole1.X': actual (10.1) - nomial (10) != deviation (0.25)!", Messages( log ) );
		}

		[Fact]
		public void ValviviaZwiGivesPointsWithDeviationsAndDecodedHeader()
		{
			var log = new ImportLog();
			var image = Parse( "ValviviaZwi", log, Data( "ValviviaZwi", "body.zwi" ) );

			// P2 has no Y in the sample, so only X and Z appear under it.
			Assert.Equal( new[] { "P1", "P1/P1.X", "P1/P1.Y", "P1/P1.Z", "P2", "P2/P2.X", "P2/P2.Z" }, image.InspectionPlan.Characteristics.Select( Name ) );
			Assert.Equal( 2, image.Measurements.Count );
			var first = image.Measurements[ 0 ];
			// Attributes of the first measurement's header line.
			Assert.Equal( "4711", first.GetAttributeValue( 6 ) );
			Assert.Equal( "2020-03-12T08:15:30.0000000", first.GetAttributeValue( 4 ) );
			// Four attributes decoded from the same header.
			Assert.Equal( new[] { "Avant", "4-Zyl.", "quattro", "Normaldach" }, new ushort[] { 860, 861, 863, 866 }.Select( first.GetAttributeValue ) );
			// "0.30:0" keeps its deviation; "0.01:1" is not on target and gives no value.
			Assert.Equal( "0.3", Value( image, 0, "P1/P1.Z" ) );
			Assert.Equal( "0.25", Value( image, 1, "P1/P1.Z" ) );
			// Null means the measurement has no value for that characteristic.
			Assert.Null( Value( image, 1, "P2/P2.X" ) );
			Assert.Equal( "Warning Line 4: This line is no header line (starts with 't') or data line (starts with 'd') and is ignored!", Assert.Single( Messages( log ) ) );
		}

		[Fact]
		public void PrfWithoutImageGivesCharacteristicsWithLimitsAndLaterDuplicatesReplace()
		{
			var log = new ImportLog();
			var image = Parse( "Prf", log, Data( "Prf", "drawing.prf" ) );

			// With the default options the feature id is put before the name, as in F1_Dia.
			Assert.Equal( new[] { "F1_Dia", "F2_Len" }, image.InspectionPlan.Characteristics.Select( Name ) );
			var len = image.InspectionPlan.Characteristics.Single( c => Name( c ) == "F2_Len" );
			// Three attributes read from the F2_Len line.
			Assert.Equal( new[] { "25.5", "25.3", "25.8" }, new ushort[] { 2101, 2110, 2111 }.Select( len.GetAttributeValue ) );
			// 12 comes from the later F1_Dia line, which replaced the first.
			Assert.Equal( "12", image.InspectionPlan.Characteristics.Single( c => Name( c ) == "F1_Dia" ).GetAttributeValue( 2101 ) );
			Assert.Contains( "Warning Line 3: The characteristic F1_Dia is defined again and replaces the earlier one.", Messages( log ) );
		}

		[Fact]
		public void PrfImageNeedsWpfToBeRead()
		{
			// The drawing is read with WPF's BitmapImage, which Mono does not have.
			if( Type.GetType( "Mono.Runtime" ) == null ) return;
			// ThrowsAny accepts any exception type, since the failure comes from the missing WPF
			// assembly.
			Assert.ThrowsAny<Exception>( () => Parse( "Prf", new ImportLog(), Data( "Prf", "drawing.prf" ), Data( "Prf", "drawing.png" ) ) );
		}

		[Fact]
		public void LegacyPtxRunsThroughTheReportEngineStandInToAnEmptyPlan()
		{
			var image = Parse( "LegacyPtx", new ImportLog(), Data( "Ptx", "report.ptx" ) );

			// The report file yields no plan, no measurements and no raw data.
			Assert.True( image.IsEmpty() );
		}

		[Fact]
		public void LegacyQdbGivesPlanMeasurementBatchesAndRawData()
		{
			var image = Parse( "LegacyQdb", new ImportLog(), Data( "Qdb", "block.qdb" ) );

			Assert.Equal( "B-7", image.InspectionPlan.Parts.Single( p => Name( p ) == "Block" ).GetAttributeValue( 1001 ) );
			Assert.Equal( new[] { "12.03", "11.98" }, new[] { 0, 1 }.Select( i => Value( image, i, "Block/Bore" ) ) );
			// The block sample carries exactly one raw data entry.
			var raw = Assert.Single( image.RawDataList );
			Assert.Equal( "checked\n", System.Text.Encoding.UTF8.GetString( raw.Data ) );
		}

		[Fact]
		public void StatSvnIsDisabledButStaysInTheRegisterAndImports()
		{
			// With true, GetFormat gives null for the disabled format.
			Assert.Null( ImportFormatCollection.GetFormat( "StatSvn", true ) );
			// Nor is it offered by any extension filter; ?. guards entries whose value is null.
			Assert.DoesNotContain( ImportFormatCollection.AllFormatExtensionFilters.Values, format => format?.FormatIdentifier == "StatSvn" );

			// Parsing by format id still works for the disabled format.
			var image = Parse( "StatSvn", new ImportLog(), Data( "StatSvn", "repo.statsvn" ) );

			Assert.Equal( "2", Value( image, 0, "Alpha/NumberOfDevelopers" ) );
			// Integer averages per author: "start" and "fix it all" give (5 + 10) / 2.
			Assert.Equal( "7", Value( image, 0, "Alpha/Commits/ann/AverageCommentLength" ) );
			// Files over directories keep their fraction: (1 + 2) / 2.
			Assert.Equal( "1.5", Value( image, 0, "Alpha/Directories/AvgFilesInDirectory" ) );
			// The measurement date is the start of the analysed period in round-trip form.
			Assert.Equal( "2020-02-01T00:00:00.0000000", image.Measurements[ 0 ].GetAttributeValue( 4 ) );
		}

		[Fact]
		public void StatSvnPercentagesAndAveragesReadTheSameUnderACommaCulture()
		{
			// The thread culture is saved so that finally can put it back for later tests on the
			// same thread.
			var culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// de-DE uses a comma as decimal separator, so any culture-dependent reading or
				// writing of numbers would change the results.
				Thread.CurrentThread.CurrentCulture = new CultureInfo( "de-DE" );
				var image = Parse( "StatSvn", new ImportLog(), Data( "StatSvn", "repo.statsvn" ) );
				Assert.Equal( "60", Value( image, 0, "Alpha/Developers/ann/ChangesPercent" ) );
				Assert.Equal( "40", Value( image, 0, "Alpha/Files/AvgFileSize" ) );
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void TestDummyGivesItsFixedTree()
		{
			// The dummy parser gives the same tree for any input.
			var image = Parse( "TestDummy", new ImportLog(), Data( "TestDummy", "sample.dummy" ) );

			// MP1 and its X, Y and Z children, with the parent listed first.
			Assert.Equal( new[] { "Root/MP1", "Root/MP1/X", "Root/MP1/Y", "Root/MP1/Z" }, image.InspectionPlan.Characteristics.Select( Name ) );
			Assert.Equal( "20", Value( image, 0, "Root/MP1" ) );
		}
	}
}
