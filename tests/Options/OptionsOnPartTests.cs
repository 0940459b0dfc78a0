using Newtonsoft.Json.Linq;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.Options
{
	/// <summary>
	/// Options stored on a part as raw data, written and removed as UploadConfigurationDialog's commit and
	/// delete do, and read back through InspectionPlanModelImportOptionsSourceFactory as its load does.
	/// </summary>
	public class OptionsOnPartTests
	{
		/// <summary>
		/// Splits "Demo/Sub" into path names and reads the Txt options stored on that part. It
		/// returns null when the part holds no options entry.
		/// </summary>
		private static ImportConfiguration.Models.ImportOptions.ImportOptionsSource Load( OptionsRun run, string part )
		{
			return new InspectionPlanModelImportOptionsSourceFactory( Part( part.Split( '/' ) ), run.Model ).CreateImportOptionsSource( ImportFormatCollection.GetFormat( "Txt" ) );
		}

		[Fact]
		public void OptionsCommittedOnAPartAreReadBack()
		{
			var run = new OptionsRun( "Demo" );

			// The second value ends up as a part name below the import target, so the imported
			// paths show which options were used.
			run.Commit( Part( "Demo" ), "Txt", Tree( TxtOptions( "on the part", "Lot7" ) ) );
			var source = Load( run, "Demo" );

			Assert.True( source.IsValidConfiguration() );
			Assert.Equal( "on the part", source.GetComment() );
			// The settings location names the part on which the options were found.
			Assert.Equal( Part( "Demo" ), Assert.IsType<QdbImportSettingsLocation>( source.GetSettingsLocation() ).PartPath );
		}

		[Fact]
		public void EditsNotYetInTheSourceAreOverlaidBeforeTheCommit()
		{
			var run = new OptionsRun( "Demo" );
			run.Commit( Part( "Demo" ), "Txt", Tree( TxtOptions( "loaded" ) ) );

			// The dialog folds the control's pending edits into the loaded source, then commits the result.
			var edited = Load( run, "Demo" ).CopyAndOverlay( TxtOptions( "edited", "Lot7" ) );
			run.Commit( Part( "Demo" ), "Txt", edited.CopyTree() );
			var paths = run.Import( Part( "Demo" ), HostChain( run.Model, Part( "Demo" ) ), Data( "Options", "part.txt" ) );

			Assert.Equal( "edited", Load( run, "Demo" ).GetComment() );
			// Lot7 comes only from the overlaid edits, so this path proves that the overlay
			// reached the committed tree.
			Assert.Contains( "/Demo/Lot7/C1", paths );
		}

		[Theory]
		[InlineData( true, "/Demo/Sub/OnDemo/C1", null )]
		[InlineData( false, null, "Could not load import options for import of {0}: Unable to read parser options: " )]
		public void RawDataThatHoldsNoOptionsIsPassedOverOrReported( bool zipWithoutOptions, string expectedPath, string expectedError )
		{
			// Options are committed only on Demo. Sub then gets a Txt.ImportOptions entry that
			// holds no options.
			var run = new OptionsRun( "Demo", "Demo/Sub" );
			run.Commit( Part( "Demo" ), "Txt", Tree( TxtOptions( "parent", "OnDemo" ) ) );
			var bytes = new byte[] { 1, 2, 3 };
			if( zipWithoutOptions ) {
				// A readable zip whose single entry is not the Options.json that Commit writes.
				// The three raw bytes of the other case are not a zip at all.
				var location = new BufferConfigurationLocation( null, new ZipStreamConverter( "Other.json", new TextJsonStreamConverter() ), null );
				location.Save( new JObject() );
				bytes = location.Buffer;
			}
			var sub = run.Model[ Part( "Demo", "Sub" ) ];
			var information = new RawDataInformation( RawDataTargetEntity.CreateForPart( sub.Uuid ), -1 ) { FileName = "Txt.ImportOptions" };
			run.Model.RawDataModel.WriteRawDataAsync( new[] { RawDataHelper.CreateRawDataEntry( bytes, information ) } ).Wait();

			var paths = run.Import( Part( "Demo", "Sub" ), HostChain( run.Model, Part( "Demo", "Sub" ) ), Data( "Options", "part.txt" ) );

			// A zip without options is passed over and Demo's options apply. Unreadable bytes give
			// exactly one settings error instead.
			if( expectedPath != null )
				Assert.Contains( expectedPath, paths );
			else
				Assert.StartsWith( string.Format( expectedError, Data( "Options", "part.txt" ) ), Assert.Single( run.SettingsErrors ) );
		}

		[Fact]
		public void ACommitReplacesTheStoredOptionsAndADeleteRemovesThem()
		{
			var run = new OptionsRun( "Demo" );
			var part = run.Model[ Part( "Demo" ) ];
			var target = RawDataTargetEntity.CreateForPart( part.Uuid );

			run.Commit( Part( "Demo" ), "Txt", Tree( TxtOptions( "first" ) ) );
			// The second commit finds the existing entry and writes over it, so only one
			// Txt.ImportOptions entry remains.
			run.Commit( Part( "Demo" ), "Txt", Tree( TxtOptions( "second" ) ) );

			Assert.Equal( "second", Load( run, "Demo" ).GetComment() );
			using( var database = run.Model.QualityDatabaseFactory.CreateQualityDatabase( run.Connection, EmptyLoginRequestHandler.Instance ) )
				Assert.Single( database.RawDataServiceRest.ListRawData( target.Entity, new[] { target.Uuid } ).Result, info => info.FileName == "Txt.ImportOptions" );

			run.Model.RawDataModel.DeleteRawDataAsync( run.Model.RawDataModel.GetRawDataInfoAsync( target, "Txt.ImportOptions", false ).Result ).Wait();

			// Once the entry is deleted, the part has no options and the factory gives no source.
			Assert.Null( Load( run, "Demo" ) );
		}
	}
}
