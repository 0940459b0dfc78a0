using System;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.PostProcessing
{
	/// <summary>
	/// The merge options of the import options (fallback values, adding and updating items), as the import writes
	/// tests/Data/PostProcessing/bracket.txt into a stand-in server.
	/// </summary>
	public class MergePostProcessingTests
	{
		[Fact]
		public void ImportWritesTheMappedTreeAndFillsMissingAttributesWithFallbackValues()
		{
			var server = PipelineRun.NewServer();

			var logs = PipelineRun.Import( server, o => o.MergeOptions.AttributeFallbackValues.AddRange( new[] {
				new AttributeFallbackValue( 1001, "Fallback" ), new AttributeFallbackValue( 3, "Shift A" ), new AttributeFallbackValue( 8, "Nobody" )
			} ), "bracket.txt" );

			Assert.Equal( new[] { "/Demo/Bracket/Left/P1", "/Demo/Bracket/Left/P1/P1.X", "/Demo/Bracket/Left/P1/P1.Y", "/Demo/Bracket/Left/P2", "/Demo/Bracket/Left/P2/P2.X", "/Demo/Bracket/Left/P2/P2.Y" }, PipelineRun.Characteristics( server ) );
			Assert.Equal( "Fallback", PipelineRun.Part( server, "/Demo/Bracket/Left" ).GetAttributeValue( 1001 ) );
			var measurement = PipelineRun.Measurements( server ).Single();
			Assert.Equal( "Shift A", measurement.GetAttributeValue( 3 ) );
			Assert.Equal( "Miller", measurement.GetAttributeValue( 8 ) );
			Assert.DoesNotContain( logs, m => m.StartsWith( "Error" ) );
		}

		[Fact]
		public void InactiveFallbackValueIsNotApplied()
		{
			var server = PipelineRun.NewServer();

			PipelineRun.Import( server, o => o.MergeOptions.AttributeFallbackValues.Add( new AttributeFallbackValue( 3, "Shift A" ) { IsActive = false } ), "bracket.txt" );

			Assert.Null( PipelineRun.Measurements( server ).Single().GetAttributeValue( 3 ) );
		}

		[Theory]
		[InlineData( true, true, "Bracket", true )]
		[InlineData( false, true, "Old", true )]
		[InlineData( true, false, "Bracket", false )]
		public void MergeOptionsDecideWhetherItemsAreUpdatedAndAdded( bool updateExisting, bool createNew, string p1Type, bool p2Exists )
		{
			var server = PipelineRun.ServerWithP1();

			PipelineRun.Import( server, o => { o.MergeOptions.UpdateExistingItems = updateExisting; o.MergeOptions.CreateNewCharacteristics = createNew; }, "bracket.txt" );

			Assert.Equal( p1Type, PipelineRun.Characteristic( server, "/Demo/Bracket/Left/P1" ).GetAttributeValue( 2342 ) );
			Assert.Equal( p2Exists, PipelineRun.Characteristic( server, "/Demo/Bracket/Left/P2" ) != null );
		}
	
		[Theory]
		[InlineData( true, ItemsAction.MergeNew, "Drill,Lathe", "2", null )]
		[InlineData( false, ItemsAction.Ignore, "Drill", null, "Warning Catalog Tools does not allow the entries: 'Lathe'" )]
		[InlineData( false, ItemsAction.Reject, "Drill", null, "Error Catalog Tools does not allow the entries: 'Lathe'" )]
		public void NewCatalogEntryIsAddedOnlyToAnExtendableCatalog( bool extendable, ItemsAction action, string entries, string tool, string message )
		{
			var catalog = Guid.NewGuid();
			var server = PipelineRun.ServerWithToolCatalog( catalog );

			var logs = PipelineRun.Import( server, o => o.MergeOptions.CatalogsOptions.Add( new CatalogOptions( catalog, extendable, action ) ), "bracket.txt" );

			var catalogEntries = DataService.Rest.StandInServer.Get( server ).GetAllCatalogs().Result[ catalog ].CatalogEntries;
			Assert.Equal( entries, string.Join( ",", catalogEntries.Select( e => e.Attributes.Single().Value ) ) );
			Assert.Equal( tool, PipelineRun.Measurements( server ).Single().GetAttributeValue( 10 ) );
			Assert.Equal( message != null, logs.Contains( message ) );
		}
	}
}
