/*
 * Imports each format's sample files into the part /Demo of a freshly connected model through
 * TestImport.Import and reads back what was written. The theory gives one or two files per case,
 * one characteristic path and its expected values in measurement order; a null path marks a format
 * that writes nothing. Further tests check the upload log kept as raw data, a format that is
 * grouped but has no readable settings, a Prf file that waits for its image, and a Prf import that
 * aborts under Mono.
 */
using System.Linq;
using System.Text;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.RemainingFormats
{
	/// <summary>
	/// Each format's sample imported as the host imports it, into the part /Demo of a fresh stand-in server.
	/// </summary>
	public class RemainingFormatsImportTests
	{
		/// <summary>
		/// Splits on single spaces so one InlineData string can name several files imported
		/// together in one call.
		/// </summary>
		private static string[] Files( string files ) => files.Split( ' ' ).Select( file => Data( file ) ).ToArray();

		/// <summary>
		/// Values are space-separated in measurement order; the Mdm plan holds no measurements, so
		/// its empty string expects an empty list.
		/// </summary>
		[Theory]
		[InlineData( "WeldetroTransfer/shaft.dfq", "Demo/Shaft/Diameter", "10.02 10.05" )]
		[InlineData( "WeldetroTransfer/pair.dfd WeldetroTransfer/pair.dfx", "Demo/Shaft/Length", "50.1 49.9" )]
		[InlineData( "LegacyHgvXml/door.xml", "Demo/Hole1/Hole1.Y", "19.9 20.05" )]
		[InlineData( "ValviviaZwi/body.zwi", "Demo/P1/P1.X", "0.12 0.15" )]
		[InlineData( "Qdb/block.qdb", "Demo/Block/Bore", "12.03 11.98" )]
		[InlineData( "TestDummy/sample.dummy", "Demo/Root/MP1", "20" )]
		[InlineData( "Mdm/door-plan.xml", "Demo/Door/RPS/HoleL/HoleL.D", "" )]
		[InlineData( "Ptx/report.ptx", null, null )]
		public void SampleIsWrittenIntoTheServer( string files, string characteristic, string values )
		{
			var model = Connect();

			TestImport.Import( model, Demo, out var listener, Files( files ) );

			// The listener collects these during the import: no import may abort and every
			// format's settings must be readable.
			Assert.Empty( listener.AbortedImports );
			Assert.Empty( listener.UnreadableSettings );
			var written = Written( model, Demo );
			if( characteristic == null )
			{
				// The report engine's stand-in gives an empty plan: nothing to write.
				Assert.Empty( written );
				return;
			}
			// RemoveEmptyEntries turns the empty Mdm string into no values rather than one empty
			// value.
			Assert.Equal( values.Split( new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries ), written[ characteristic ] );
		}

		[Fact]
		public void AHarmlessMistakeIsInTheUploadLogWithFileAndLine()
		{
			var model = Connect();

			TestImport.Import( model, Demo, out var listener, Data( "WeldetroTransfer", "shaft.dfq" ) );

			// The import log goes into the raw data of the database root as the upload log.
			using( var database = model.QualityDatabaseFactory.CreateQualityDatabase( model.Connection, EmptyLoginRequestHandler.Instance ) )
			{
				// Single fails if the import leaves anything other than exactly one raw data entry
				// on parts, the upload log.
				var info = database.RawDataServiceRest.ListRawData( RawDataEntity.Part ).Result.Single();
				// The log bytes are read as UTF-8 text.
				var text = Encoding.UTF8.GetString( database.RawDataServiceRest.GetRawData( info.Target, info.Key ).Result );
				Assert.Contains( "File: " + Data( "WeldetroTransfer", "shaft.dfq" ), text );
				// Column 2 is where the unknown field number starts, right after the K.
				Assert.Contains( "Warning: Line 10, column 2: Unknown K field 7000; it is ignored.", text );
			}
		}

		[Fact]
		public void StatSvnIsGroupedButItsDisabledFormatGivesNoReadableSettings()
		{
			var model = Connect();

			TestImport.Import( model, Demo, out var listener, Files( "StatSvn/repo.statsvn" ) );

			// The StatSvn file is recognised and grouped, so no source is unknown; its disabled
			// format then gives exactly one unreadable-settings entry and writes nothing.
			Assert.Empty( listener.UnknownFormatSources );
			Assert.Single( listener.UnreadableSettings );
			Assert.Empty( Written( model, Demo ) );
		}

		[Fact]
		public void PrfWithoutItsImageIsIncomplete()
		{
			var model = Connect();

			TestImport.Import( model, Demo, out var listener, Files( "Prf/drawing.prf" ) );

			// Without drawing.png the .prf alone is held back as incomplete, and nothing reaches
			// the server.
			Assert.Equal( "drawing.prf", listener.IncompleteSources.Single().GetSourceName() );
			Assert.Empty( Written( model, Demo ) );
		}

		[Fact]
		public void PrfWithItsImageStopsAtTheWpfImageReadingUnderMono()
		{
			// The check only means something under Mono; elsewhere the test returns early and
			// passes.
			if( System.Type.GetType( "Mono.Runtime" ) == null ) return;
			var model = Connect();

			TestImport.Import( model, Demo, out var listener, Files( "Prf/drawing.prf Prf/drawing.png" ) );

			// The drawing is read with WPF's BitmapImage (PresentationCore), which Mono does not have.
			Assert.Contains( "PresentationCore", listener.AbortedImports.Single().Reason );
			Assert.Empty( Written( model, Demo ) );
		}
	}
}
