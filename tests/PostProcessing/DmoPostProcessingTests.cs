/*
 * Runs the Dmo parser through TestImport.Parse on sample files against a server that already holds
 * the part /Line/Plan/P17. Each test changes one options fragment, then checks the parsed image's
 * paths and the log's errors.
 */
using System;
using System.Linq;
using DataService.Rest;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.PostProcessing
{
	/// <summary>
	/// The post-processing rules of the Dmo format's options (part lookup by PID, characteristic rename, merging of
	/// several files), as its parser runs them on tests/Data/PostProcessing/p17.dmo and p18.dmo.
	/// </summary>
	public class DmoPostProcessingTests
	{
		/// <summary>A stand-in server that holds the part /Line/Plan/P17.</summary>
		private static string ServerWithPid()
		{
			var address = NewServer();
			var path = new PathInformation( new[] { "Line", "Plan", "P17" }.Select( n => new PathElement( InspectionPlanEntity.Part, n ) ) );
			// Take( n ) for n = 1 to 3 creates /Line, /Line/Plan and /Line/Plan/P17, parents
			// before the child.
			StandInServer.Get( address ).CreateParts( Enumerable.Range( 1, 3 ).Select( n => new InspectionPlanPart { Path = new PathInformation( path.Take( n ) ) } ) ).Wait();
			return address;
		}

		/// <summary>
		/// A comma-separated file argument names several samples, which are parsed together.
		/// </summary>
		private static DataImage Parse( Action<DmoParserOptions> change, ImportLog log, string file = "p17.dmo" ) =>
			TestImport.Parse( Connect( ServerWithPid() ), "Dmo", change, log, file.Split( ',' ).Select( f => Sample( "PostProcessing", f ) ), Demo );

		/// <summary>
		/// Without PidPartName the characteristic lands at /Line/Plan/PT1, and with Plan at
		/// /Line/PT1. With Cell, a name not on the server path, it stays under /Demo and the
		/// not-found error is logged.
		/// </summary>
		[Theory]
		[InlineData( null, "/Line/Plan/PT1" )]
		[InlineData( "Plan", "/Line/PT1" )]
		[InlineData( "Cell", "/Demo/PT1" )]
		public void PidFoundOnTheServerSetsTheTargetPath( string pidPartName, string characteristic )
		{
			var log = new ImportLog();

			// For the file p17.dmo the regex captures 17, and Pid turns it into P17, the part
			// created above.
			var image = Parse( o => o.PidFragment = new PidFragment {
				EnablePidSearch = true, PidExpression = "${FilePath}", PidPartName = pidPartName,
				PidMappings = new PidMappingsGroup { RegExMapping = { new PidRegExMappingEntry { FilterRegEx = "(?i)p(\\d+)\\.dmo$", Pid = "P${Capture}" } } }
			}, log );

			Assert.Contains( characteristic, Paths( image ) );
			Assert.Equal( pidPartName == "Cell", log.LogEntries.Any( e => e.State == LogState.Error && e.Message == "Could not find pid P17 in database" ) );
		}

		[Theory]
		[InlineData( "P99", "Could not find pid P99 in database" )]
		[InlineData( "${MISSING}", "Pid name is empty" )]
		[InlineData( "${ Substring( }", "Error resolving pid expression" )]
		public void PidThatCantBeFoundIsLoggedAndTheImportKeepsItsTarget( string expression, string message )
		{
			var log = new ImportLog();

			// A pid missing from the server, an empty pid and an unparsable expression each log
			// their error, while the characteristic keeps /Demo/PT1.
			var image = Parse( o => o.PidFragment = new PidFragment { EnablePidSearch = true, PidExpression = expression }, log );

			Assert.Contains( "/Demo/PT1", Paths( image ) );
			Assert.Contains( log.LogEntries, e => e.State == LogState.Error && e.Message.StartsWith( message ) );
		}

		[Theory]
		[InlineData( true, "${ String.Left( Value, 2 ) }", "/Demo/PT" )]
		[InlineData( false, "${ String.Left( Value, 2 ) }", "/Demo/PT1" )]
		[InlineData( true, "${ String.Left( Value, }", "/Demo/PT1" )]
		public void MeasuringPointRenameRuleShortensTheName( bool apply, string rule, string characteristic )
		{
			// Left( Value, 2 ) cuts PT1 to PT only when the rule is applied; a broken rule leaves
			// the name as it was.
			var image = Parse( o => o.TruncationFragment = new TruncationFragment { ApplyMpNameRule = apply, MpNameRule = rule }, new ImportLog() );

			Assert.Contains( characteristic, Paths( image ) );
		}

		[Fact]
		public void SeveralFilesAreMergedIntoOneImage()
		{
			var image = Parse( o => { }, new ImportLog(), "p17.dmo,p18.dmo" );

			// The two files end up in one tree that holds both PT1 and PT2 under a single /Demo.
			Assert.Equal( new[] { "/", "/Demo", "/Demo/PT1", "/Demo/PT2" }, Paths( image ) );
		}
	}
}
