using System;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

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

			var image = MachineParse.Run( "Dmo", log, null, MachineParse.Text( "rule.dmo", DmoDefinitions.Concat( new[] { statement } ).ToArray() ) );

			var entry = Assert.Single( log.LogEntries, e => e.Message.Contains( message ) );
			Assert.Equal( state, entry.State );
			Assert.Equal( DmoDefinitions.Length + 1, entry.Line );
			Assert.Empty( image.Measurements.SelectMany( m => m.Characteristics ) );
		}

		[Fact]
		public void DmoActualOutputWithoutNominalOutputStillGivesItsValue()
		{
			var image = MachineParse.Run( "Dmo", new ImportLog(), null, MachineParse.Text( "actual.dmo", DmoDefinitions.Concat( new[] { "OUTPUT/FA(CIR1),TA(DIAM1)" } ).ToArray() ) );

			Assert.Equal( "0.05", MachineParse.Value( image, "CIR1/CIR1.D" ) );
		}

		[Theory]
		[InlineData( true, "Line/CIR1/CIR1.D" )]
		[InlineData( false, "CIR1/CIR1.D" )]
		public void DmoPartIdSearchPlacesThePlanBelowThePartFoundOnTheServer( bool serverHasPid, string expectedPath )
		{
			var connection = new DatabaseConnection( "memory://" + Guid.NewGuid() );
			if( serverHasPid ) {
				using( var database = new QualityDatabaseFactory().CreateQualityDatabase( connection, EmptyLoginRequestHandler.Instance ) ) {
					database.DataServiceRest.CreateParts( new[] { "Line", "Line/ProgrammID", "Line/ProgrammID/HOUSING" }.Select( Part ).ToArray() ).Wait();
				}
			}
			var log = new ImportLog();

			var image = MachineParse.RunOn( connection, "Dmo", log, options => {
				var dmo = (DmoParserOptions)options;
				dmo.PidFragment.EnablePidSearch = true;
				dmo.PidFragment.PidExpression = ImportParserHelper.SysExp( "PartName" );
			}, MachineParse.Text( "pid.dmo", DmoDefinitions.Concat( new[] { "OUTPUT/F(CIR1),T(DIAM1)", "OUTPUT/FA(CIR1),TA(DIAM1)" } ).ToArray() ) );

			Assert.Equal( "0.05", MachineParse.Value( image, expectedPath ) );
			Assert.Equal( serverHasPid, !log.LogEntries.Any( e => e.State >= LogState.Warning ) );
		}

		private static InspectionPlanPart Part( string path ) => new InspectionPlanPart {
			Uuid = Guid.NewGuid(),
			Path = new PathInformation( path.Split( '/' ).Select( name => new PathElement( InspectionPlanEntity.Part, name ) ) )
		};
	}
}
