/*
 * Calls tree post-processing handlers directly on hand-built InspectionPlanTreeItem trees:
 * TreeCleaner, TreeMerger, and FitImportStructureHandler against a StandInServer. It also tests
 * AttributeFallbackValuesParser, both alone and feeding its values into a full import of
 * bracket.txt. Each test afterwards reads back the tree, the server or the parser's log entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataService.Rest;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TreeMerging;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.PostProcessing
{
	/// <summary>
	/// The rules the parsers call on the parsed tree (tree cleaning, structure fitting) and the fallback values a host
	/// reads from a part (AttributeFallbackValuesParser), joined as the import joins them.
	/// </summary>
	public class HandlerTests
	{
		/// <summary>
		/// Zero is kept unless removeZeroValues is set; Y, which has no attribute at all, is
		/// dropped in both rows.
		/// </summary>
		[Theory]
		[InlineData( false, "X,Z" )]
		[InlineData( true, "Z" )]
		public void TreeCleanerDropsEmptyValuesAndMeasurements( bool removeZeroValues, string kept )
		{
			var root = new InspectionPlanTreeItem( InspectionPlanItemType.Part, "Root" );
			var part = new InspectionPlanTreeItem( InspectionPlanItemType.Part, "Sub" );
			root.AddChild( part );
			var measurement = new MeasurementTreeItem();
			var empty = new MeasurementTreeItem();
			part.AddMeasurement( measurement );
			part.AddMeasurement( empty );
			// The (object) cast makes the tuple array's value element an object, so 0d, null and
			// 1.5 fit in one array.
			foreach( var (name, value) in new[] { ("X", (object)0d), ("Y", null), ("Z", 1.5) } )
			{
				var characteristic = new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, name );
				part.AddChild( characteristic );
				var measured = new MeasurementValueTreeItem();
				if( value != null )
					measured.Attributes[ 1 ] = value;
				measurement.MeasurementValues.Add( characteristic, measured );
			}
			// The second measurement's only value has no attributes, so cleaning empties it and
			// the measurement itself must disappear from the part.
			empty.MeasurementValues.Add( part.GetChildren().First(), new MeasurementValueTreeItem() );

			TreeCleaner.RemoveEmptyMeasurementValues( root, removeZeroValues );

			Assert.Equal( new[] { measurement }, part.GetMeasurements() );
			Assert.Equal( kept, string.Join( ",", measurement.MeasurementValues.Keys.Select( c => c.Name ).OrderBy( n => n ) ) );
		}

		/// <summary>A tree Root/Part with the characteristic C (child X) and one measurement of X with the value.</summary>
		private static TreeDataImage MeasuredTree( double value, string extra )
		{
			var root = new InspectionPlanTreeItem( InspectionPlanItemType.Part, "Root" );
			var part = new InspectionPlanTreeItem( InspectionPlanItemType.Part, "Part" );
			var c = new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, "C" );
			var x = new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, "X" );
			root.AddChild( part );
			part.AddChild( c );
			c.AddChild( x );
			// The sibling's name differs per call, so a merge shows both the shared X and the
			// children that only one side has.
			c.AddChild( new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, extra ) );
			var measurement = new MeasurementTreeItem();
			var measured = new MeasurementValueTreeItem();
			measured.Attributes[ 1 ] = value;
			measurement.MeasurementValues.Add( x, measured );
			part.AddMeasurement( measurement );
			return new TreeDataImage { InspectionPlanTreeRoot = root };
		}

		[Fact]
		public void MergedFilesShareTheirCharacteristicsAndKeepEachMeasurement()
		{
			var merged = MeasuredTree( 1.5, "Y" );

			// The second image is merged into the first. X is matched by name, so both
			// measurements refer to the same X and keep their values 1.5 and 2.5 in that order.
			TreeMerger.MergeImages( merged, MeasuredTree( 2.5, "Z" ) );

			var part = merged.InspectionPlanTreeRoot.GetChildren().Single();
			var c = part.GetChildren().Single();
			Assert.Equal( new[] { "X", "Y", "Z" }, c.GetChildren().Select( i => i.Name ).OrderBy( n => n ) );
			var x = c.GetChildren().Single( i => i.Name == "X" );
			Assert.Equal( new object[] { 1.5, 2.5 }, part.GetMeasurements().Select( m => m.MeasurementValues[ x ].Attributes[ 1 ] ) );
		}

		[Fact]
		public void StructureFittingMovesCharacteristicsToTheirServerPlaceAndReportsAmbiguousNames()
		{
			// A new Guid gives each run its own server address.
			var address = "memory://" + Guid.NewGuid();
			var shaft = new PathInformation( new PathElement( InspectionPlanEntity.Part, "Shaft" ) );
			Func<string, PathInformation> path = p => new PathInformation( shaft.Concat( p.Split( '/' ).Select( PathElement.Char ) ) );
			StandInServer.Get( address ).CreateParts( new[] { new InspectionPlanPart { Path = shaft } } ).Wait();
			// Dia exists under both G1 and G2; Length exists only under Geometry.
			StandInServer.Get( address ).CreateCharacteristics( new[] { "G1", "G1/Dia", "G2", "G2/Dia", "Geometry", "Geometry/Length" }
				.Select( p => new InspectionPlanCharacteristic { Path = path( p ) } ) ).Wait();
			var root = new InspectionPlanTreeItem( InspectionPlanItemType.Part, "Root" );
			var part = new InspectionPlanTreeItem( InspectionPlanItemType.Part, "Shaft" );
			root.AddChild( part );
			part.AddChild( new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, "Dia" ) );
			part.AddChild( new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, "Length" ) );
			var log = new ImportLog();

			// Length has one place on the server and moves under Geometry. Dia has two places, so
			// it stays directly under Shaft and a warning names it.
			FitImportStructureHandler.ApplyStructure( root, StandInServer.Get( address ), log );

			Assert.Equal( new[] { "Dia", "Geometry" }, part.GetChildren().Select( c => c.Name ).OrderBy( n => n ) );
			Assert.Equal( "Length", part.GetChildren().Single( c => c.Name == "Geometry" ).GetChildren().Single().Name );
			Assert.Contains( log.LogEntries, e => e.State == LogState.Warning && e.Message.Contains( "/Shaft/Dia' to existing database characteristic because the name is not unique." ) );
		}

		[Fact]
		public void FallbackValuesOfThePartFillTheImport()
		{
			var parser = new AttributeFallbackValuesParser();
			// Semicolons separate entries, spaces around the equal sign are dropped, and quotes
			// keep the inner semicolon, giving 1001 = "Lot 7" and 3 = "a;b".
			var values = parser.ParseFallbackValues( "K1001=Lot 7; K3 = \"a;b\"", "/Demo" );
			var server = NewServer();

			ImportWithChangedDefaults( server, o => { }, values, "PostProcessing/bracket.txt" );

			Assert.Empty( parser.LogEntries );
			// Key 1001 ends up on the part and key 3 on the measurement.
			Assert.Equal( "Lot 7", ServerPart( server, "/Demo/Bracket/Left" ).GetAttributeValue( 1001 ) );
			Assert.Equal( "a;b", ServerMeasurements( server ).Single().GetAttributeValue( 3 ) );
		}

		[Theory]
		[InlineData( "1001=x", "The character 'K' was not found at the beginning" )]
		[InlineData( "Kx=1", "The attribute key for a fallback value could not be parsed" )]
		[InlineData( "K1001 x", "The equal sign '=' is missing" )]
		[InlineData( "K1001=\"x", "The closing quote for a fallback value is missing" )]
		[InlineData( "K12.C=x", "The character 'K' was not found for the catalog column key" )]
		public void WrongFallbackValueIsReportedAndSkipped( string text, string message )
		{
			var parser = new AttributeFallbackValuesParser();

			// A valid K3 entry follows each broken one, so the test also shows that parsing
			// resumes after a single logged error.
			var values = parser.ParseFallbackValues( text + "; K3=ok", "/Demo" );

			Assert.Equal( new Dictionary<ushort, object> { { 3, "ok" } }, values );
			Assert.StartsWith( message, Assert.Single( parser.LogEntries ).Message );
		}

		[Fact]
		public void CatalogColumnFallbackValuesGoIntoOneEntry()
		{
			// The dotted form K10.K4092 addresses a catalog column, and both columns of key 10 are
			// gathered into one dictionary.
			var values = new AttributeFallbackValuesParser().ParseFallbackValues( "K10.K4092=Lathe; K10.K4093=Big", null );

			Assert.Equal( new Dictionary<ushort, object> { { 4092, "Lathe" }, { 4093, "Big" } }, values[ 10 ] );
		}
	}
}
