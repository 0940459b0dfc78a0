/*
 * Imports bracket.txt through ImportWithChangedDefaults into a fresh or prepared server, changing
 * only MergeOptions. Results are checked through the server read helpers and the returned log
 * lines. ServerWithP1 provides an existing characteristic to update, and ServerWithToolCatalog
 * turns measurement attribute 10 into a catalog that the import may or may not extend.
 */
using System;
using System.Linq;
using DataService.Rest;
using Xunit;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.PostProcessing
{
	/// <summary>
	/// The merge options of the import options (fallback values, adding and updating items), as the import writes
	/// tests/Data/PostProcessing/bracket.txt into a stand-in server.
	/// </summary>
	public class MergePostProcessingTests
	{
		/// <summary>A stand-in server that holds the part /Demo/Bracket/Left with the feature P1 (its K2342 "Old") and P1.X below it.</summary>
		private static string ServerWithP1()
		{
			var server = NewServer();
			var left = new PathInformation( new[] { "Demo", "Bracket", "Left" }.Select( n => new PathElement( InspectionPlanEntity.Part, n ) ) );
			// P1 is a feature element directly below Left, and P1.X is a feature below P1.
			var p1 = left + new PathInformation( new PathElement( InspectionPlanEntity.Feature, "P1" ) );
			// Take( n ) creates /Demo, /Demo/Bracket and /Demo/Bracket/Left in parent order.
			StandInServer.Get( server ).CreateParts( Enumerable.Range( 1, 3 ).Select( n => new InspectionPlanPart { Path = new PathInformation( left.Take( n ) ) } ) ).Wait();
			// P1 starts with 2342 set to "Old", so the update test can see whether the import
			// overwrote it.
			StandInServer.Get( server ).CreateCharacteristics( new[] {
				new InspectionPlanCharacteristic { Path = p1, Attributes = new[] { new Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute( 2342, "Old" ) } },
				new InspectionPlanCharacteristic { Path = p1 + new PathInformation( new PathElement( InspectionPlanEntity.Feature, "P1.X" ) ) }
			} ).Wait();
			return server;
		}

		/// <summary>A stand-in server whose measurement attribute K10 (the tool) is a catalog "Tools" holding "Drill".</summary>
		private static string ServerWithToolCatalog( Guid catalog )
		{
			var server = StandInServer.Get( NewServer() );
			server.CreateAttributeDefinitions( Entity.Catalog, new[] { new AttributeDefinition( 4092, "Name", AttributeType.AlphaNumeric, 255 ) } ).Wait();
			server.CreateCatalogs( new[] { new Catalog { Uuid = catalog, Name = "Tools", ValidAttributes = new ushort[] { 4092 }, CatalogEntries = new[] {
				new CatalogEntry { Key = 1, Attributes = new[] { new Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute( 4092, "Drill" ) } } } } } ).Wait();
			// The existing definition of key 10 is deleted first, so the catalog definition can
			// take the same key.
			server.DeleteAttributeDefinitions( Entity.Measurement, new ushort[] { 10 } ).Wait();
			server.CreateAttributeDefinitions( Entity.Measurement, new[] { new CatalogAttributeDefinition( 10, "Tool", catalog ) } ).Wait();
			return server.ServiceAddress;
		}

		[Fact]
		public void ImportWritesTheMappedTreeAndFillsMissingAttributesWithFallbackValues()
		{
			var server = NewServer();

			var logs = ImportWithChangedDefaults( server, o => o.MergeOptions.AttributeFallbackValues.AddRange( new[] {
				new AttributeFallbackValue( 1001, "Fallback" ), new AttributeFallbackValue( 3, "Shift A" ), new AttributeFallbackValue( 8, "Nobody" )
			} ), "PostProcessing/bracket.txt" );

			Assert.Equal( new[] { "/Demo/Bracket/Left/P1", "/Demo/Bracket/Left/P1/P1.X", "/Demo/Bracket/Left/P1/P1.Y", "/Demo/Bracket/Left/P2", "/Demo/Bracket/Left/P2/P2.X", "/Demo/Bracket/Left/P2/P2.Y" }, ServerCharacteristics( server ) );
			Assert.Equal( "Fallback", ServerPart( server, "/Demo/Bracket/Left" ).GetAttributeValue( 1001 ) );
			var measurement = ServerMeasurements( server ).Single();
			Assert.Equal( "Shift A", measurement.GetAttributeValue( 3 ) );
			// The file supplies attribute 8 itself, so its "Miller" wins over the fallback
			// "Nobody"; only missing values are filled.
			Assert.Equal( "Miller", measurement.GetAttributeValue( 8 ) );
			// The returned log lines start with their level word, so this check rules out any
			// error.
			Assert.DoesNotContain( logs, m => m.StartsWith( "Error" ) );
		}

		[Fact]
		public void InactiveFallbackValueIsNotApplied()
		{
			var server = NewServer();

			// IsActive false leaves attribute 3 without a value, while the first test shows the
			// same fallback filling it when active.
			ImportWithChangedDefaults( server, o => o.MergeOptions.AttributeFallbackValues.Add( new AttributeFallbackValue( 3, "Shift A" ) { IsActive = false } ), "PostProcessing/bracket.txt" );

			Assert.Null( ServerMeasurements( server ).Single().GetAttributeValue( 3 ) );
		}

		/// <summary>
		/// With update off, P1 keeps "Old". With creation off, P2 is never written, while P1 is
		/// still updated.
		/// </summary>
		[Theory]
		[InlineData( true, true, "Bracket", true )]
		[InlineData( false, true, "Old", true )]
		[InlineData( true, false, "Bracket", false )]
		public void MergeOptionsDecideWhetherItemsAreUpdatedAndAdded( bool updateExisting, bool createNew, string p1Type, bool p2Exists )
		{
			var server = ServerWithP1();

			ImportWithChangedDefaults( server, o => { o.MergeOptions.UpdateExistingItems = updateExisting; o.MergeOptions.CreateNewCharacteristics = createNew; }, "PostProcessing/bracket.txt" );

			Assert.Equal( p1Type, ServerCharacteristic( server, "/Demo/Bracket/Left/P1" ).GetAttributeValue( 2342 ) );
			Assert.Equal( p2Exists, ServerCharacteristic( server, "/Demo/Bracket/Left/P2" ) != null );
		}
	
		/// <summary>
		/// Only the extendable MergeNew row adds "Lathe" as entry 2 and sets the tool to 2. The
		/// other two rows leave the catalog at "Drill", set no tool, and log the refusal as a
		/// warning or an error.
		/// </summary>
		[Theory]
		[InlineData( true, ItemsAction.MergeNew, "Drill,Lathe", "2", null )]
		[InlineData( false, ItemsAction.Ignore, "Drill", null, "Warning Catalog Tools does not allow the entries: 'Lathe'" )]
		[InlineData( false, ItemsAction.Reject, "Drill", null, "Error Catalog Tools does not allow the entries: 'Lathe'" )]
		public void NewCatalogEntryIsAddedOnlyToAnExtendableCatalog( bool extendable, ItemsAction action, string entries, string tool, string message )
		{
			var catalog = Guid.NewGuid();
			var server = ServerWithToolCatalog( catalog );

			var logs = ImportWithChangedDefaults( server, o => o.MergeOptions.CatalogsOptions.Add( new CatalogOptions( catalog, extendable, action ) ), "PostProcessing/bracket.txt" );

			// The catalog is read straight from the server, so the check sees what the import
			// actually wrote.
			var catalogEntries = DataService.Rest.StandInServer.Get( server ).GetAllCatalogs().Result[ catalog ].CatalogEntries;
			Assert.Equal( entries, string.Join( ",", catalogEntries.Select( e => e.Attributes.Single().Value ) ) );
			Assert.Equal( tool, ServerMeasurements( server ).Single().GetAttributeValue( 10 ) );
			// Log lines are compared whole, level word included.
			Assert.Equal( message != null, logs.Contains( message ) );
		}
	}
}
