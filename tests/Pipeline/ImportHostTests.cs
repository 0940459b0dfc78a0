using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Models;
using Zenlelio.WELVIREL.Qdb.Import.Host;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.Pipeline
{
	/// <summary>
	/// The import from the start: ImportHost groups the files, builds their descriptions, previews and
	/// writes into a stand-in server, then prints what the server holds and the import log.
	/// </summary>
	public class ImportHostTests
	{
		/// <summary>
		/// Returns Program.Run's exit code. RemoveEmptyEntries drops blank lines, so indexes into
		/// the list count only printed text.
		/// </summary>
		private static int Run( out List<string> lines, params string[] args )
		{
			var output = new StringWriter();
			var result = Program.Run( args, output );
			lines = output.ToString().Split( new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries ).ToList();
			return result;
		}

		[Fact]
		public void ImportWritesPlanMeasurementsAndControlFileRawData()
		{
			// The server address comes first, then the import verb with the target part and the
			// files; plate.ctl is the control file grouped with plate.dummy.
			var result = Run( out var lines, "--server", NewServer(), "import", "/Demo", Data( "Pipeline", "plate.dummy" ), Data( "Pipeline", "plate.ctl" ) );

			// Zero means every file imported.
			Assert.Equal( 0, result );
			Assert.StartsWith( "  raw data UploadLog.txt", lines[ 8 ] );
			// Comparison stops at the first DataStreaming log line; those lines are checked one by
			// one with Contains.
			Assert.Equal( new[] {
				"preview add /Demo",
				"preview add /Demo/Root",
				"preview add /Demo/Root/MP1",
				"preview add /Demo/Root/MP1/X",
				"preview add /Demo/Root/MP1/Y",
				"preview add /Demo/Root/MP1/Z",
				"preview 2 measurements",
				"part /",
				"part /Demo",
				"part /Demo/Root",
				"characteristic /Demo/Root/MP1",
				"characteristic /Demo/Root/MP1/X",
				"characteristic /Demo/Root/MP1/Y [2022]=hkjsf [13020]=X123 - Foobar - Y",
				"characteristic /Demo/Root/MP1/Z [13020]=X123 - Foobar - Bah [2022]=Rah",
				"measurement /Demo/Root [8]=X123 - Foobar - Bah",
				"  value /Demo/Root/MP1 [1]=20",
				"measurement /Demo/Root",
				"  raw data plate-note.txt (8 bytes)",
				"log Uploaded " + Data( "Pipeline", "plate.dummy" ) }, lines.Where( ( line, index ) => index != 8 ).TakeWhile( line => !line.StartsWith( "log DataStreaming" ) ) );
			Assert.Contains( "log DataStreaming Info " + Data( "Pipeline", "plate.dummy" ) + ": New characteristic: /Demo/Root/MP1/Y", lines );
		}

		[Theory]
		[InlineData( null, "notes.xyz", "unknown format" )]
		[InlineData( null, "broken.qdb", null )]
		[InlineData( "TestDummy", "broken.qdb", "unknown format" )]
		public void AFileThatFailsIsReportedWhileTheOthersImport( string format, string failing, string message )
		{
			// --format goes before the import verb, so it forces the format of the files that
			// follow.
			var args = new List<string> { "--server", NewServer() };
			if( format != null ) args.AddRange( new[] { "--format", format } );
			args.AddRange( new[] { "import", "/Demo", Data( "Pipeline", failing ), Data( "Pipeline", "plate.dummy" ) } );

			var result = Run( out var lines, args.ToArray() );

			// One failing file makes the exit code 1, even though plate.dummy is still uploaded
			// and its value written.
			Assert.Equal( 1, result );
			Assert.Contains( "log Uploaded " + Data( "Pipeline", "plate.dummy" ), lines );
			Assert.Contains( "  value /Demo/Root/MP1 [1]=20", lines );
			// Exactly one error line. With a null message the prefix ends at ": ", so any message
			// text passes.
			var error = Assert.Single( lines, line => line.StartsWith( "log Error " ) );
			Assert.StartsWith( "log Error " + Data( "Pipeline", failing ) + ": " + message, error );
			// A file that was detected but failed while loading is aborted; the strategy goes on with the next.
			Assert.Equal( message == null, lines.Contains( "log Aborted " + Data( "Pipeline", failing ) ) );
		}

		/// <summary>
		/// Importing the same file again updates the plan; measurements are extended when the merge options
		/// (stored with the target part, as the settings dialog stores them) name the keys that identify them.
		/// </summary>
		[Theory]
		[InlineData( new ushort[ 0 ], 4 )]
		[InlineData( new ushort[] { 8 }, 2 )]
		public void ImportingAgainUpdatesAsTheMergeOptionsSay( ushort[] measurementKeys, int measurements )
		{
			// Sets up a fresh server with part Demo under a known Uuid, so merge options can be
			// stored on it before the first import.
			var server = NewServer();
			var connection = new DatabaseConnection( server );
			var factory = new QualityDatabaseFactory();
			var demo = new PathInformation( new PathElement( InspectionPlanEntity.Part, "Demo" ) );
			var demoUuid = Guid.NewGuid();
			using( var database = factory.CreateQualityDatabase( connection, EmptyLoginRequestHandler.Instance ) )
			{
				database.DataServiceRest.CreateParts( new[] { new InspectionPlanPart { Path = demo, Uuid = demoUuid } } ).Wait();
				// Default TestDummy options whose only change is the set of keys that identify a
				// measurement for extension.
				var options = DefaultImportOptionsBuilder.Build( ImportFormatCollection.GetFormat( "TestDummy" ) );
				// Key 8 is the measurement attribute the import writes ("[8]=X123 - Foobar -
				// Bah"). With {8}, the second run matches its measurements and extends them, so
				// the count stays 2; with no keys, both measurements are added again, giving 4.
				options.MergeOptions.ExtendExistingMeasurementsKeys = new HashSet<ushort>( measurementKeys );
				// Same zip-with-Options.json layout as a committed options file, stored on Demo as
				// TestDummy.ImportOptions raw data.
				var buffer = new BufferConfigurationLocation( null, new ZipStreamConverter( "Options.json", new TextJsonStreamConverter() ) );
				var storage = new ConfigurationStorage( new ImportOptionsUpgradeHandler() );
				storage.AddLocation( buffer );
				storage.SaveConfigurationTree( storage.CreateObjectTree( options ) );
				database.RawDataServiceRest.CreateRawData( RawDataHelper.CreateRawDataEntry( buffer.Buffer,
					new RawDataInformation( RawDataTargetEntity.CreateForPart( demoUuid ), -1 ) { FileName = "TestDummy.ImportOptions" } ) ).Wait();
			}

			// The first run creates the plan and measurements; its characteristic count is the
			// reference for the second run.
			Run( out var first, "--server", server, "import", "/Demo", Data( "Pipeline", "plate.dummy" ) );
			using( var database = factory.CreateQualityDatabase( connection, EmptyLoginRequestHandler.Instance ) )
			{
				// Reads the characteristics below /Demo/Root with the largest depth and picks Y,
				// whose attribute 2022 the import sets to hkjsf.
				var y = database.DataServiceRest.GetCharacteristics( PathInformation.Combine( demo, new PathElement( InspectionPlanEntity.Part, "Root" ) ), ushort.MaxValue ).Result.Single( c => c.Path.Name == "Y" );
				// Replaces Y's attributes with a different 2022 value, so the second import has a
				// change to find.
				y.Attributes = new[] { new PiWeb.Api.DataService.Rest.Attribute( 2022, "changed" ) };
				database.DataServiceRest.UpdateCharacteristics( new[] { y } ).Wait();
			}
			var result = Run( out var second, "--server", server, "import", "/Demo", Data( "Pipeline", "plate.dummy" ) );

			Assert.Equal( 0, result );
			// The preview lists nothing to add and the changed characteristic to update; the write restores it.
			Assert.Equal( new[] { "preview update /Demo/Root/MP1/Y", "preview 2 measurements" }, second.TakeWhile( line => line.StartsWith( "preview" ) ) );
			Assert.Contains( "characteristic /Demo/Root/MP1/Y [2022]=hkjsf [13020]=X123 - Foobar - Y", second );
			// An equal count of characteristic lines shows the second run created no duplicates.
			Assert.Equal( first.Count( line => line.StartsWith( "characteristic " ) ), second.Count( line => line.StartsWith( "characteristic " ) ) );
			Assert.Equal( measurements, second.Count( line => line.StartsWith( "measurement " ) ) );
			// The upload log kept on the server lists each import with its file.
			using( var database = factory.CreateQualityDatabase( connection, EmptyLoginRequestHandler.Instance ) )
			{
				// The upload log is kept on the root part, the target made from Guid.Empty.
				var target = RawDataTargetEntity.CreateForPart( Guid.Empty );
				var log = database.RawDataServiceRest.ListRawData( target.Entity, new[] { target.Uuid } ).Result.Single( info => info.FileName == UploadLogfileHelper.UploadLogFileName );
				var text = Encoding.UTF8.GetString( database.RawDataServiceRest.GetRawData( target, log.Key ).Result );
				// One "File:" line per run, so two imports give exactly two lines naming
				// plate.dummy.
				Assert.Equal( 2, text.Split( '\n' ).Count( line => line.Trim() == "File: " + Data( "Pipeline", "plate.dummy" ) ) );
			}
		}
	}
}
