/*
 * Checks how ImportState ports a parsed DataImage onto a target: each test builds attribute
 * definitions, target catalogs, entities holding raw string values, catalog options and an
 * ImportLog. It runs CleanUpDataImage and then reads back the entities' RawValue objects, the
 * image's own catalogs and the log states. The second test calls ApplyFallbackValues after the
 * clean-up, in that order, so a ported value and a fallback value meet in one image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.Pipeline
{
	/// <summary>
	/// The import state's clean-up of a parsed image against the target database: what the target lacks
	/// is dropped, values are typed and cut to length, catalog values become entries, and each change is logged.
	/// </summary>
	public class PortingTests
	{
		/// <summary>
		/// Created once for the class and shared by both tests; every catalog attribute definition,
		/// catalog and options entry refers to its catalog through one of these keys.
		/// </summary>
		private static readonly Guid Colors = Guid.NewGuid();
		private static readonly Guid Grades = Guid.NewGuid();

		[Fact]
		public void CleanUpPortsTheImageOntoTheTargetAndLogsEachChange()
		{
			// Name allows five characters, so "Bracket" comes back as "Brack"; Count is an
			// integer, so "12" comes back as 12. No part definition has key 1999, and the part
			// keeps only two values after clean-up.
			var configuration = new Configuration
			{
				PartAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition( 1001, "Name", AttributeType.AlphaNumeric, 5 ), new AttributeDefinition( 1003, "Count", AttributeType.Integer, 0 ) },
				CharacteristicAttributes = new AbstractAttributeDefinition[] { new CatalogAttributeDefinition( 2000, "Color", Colors ), new CatalogAttributeDefinition( 2001, "Grade", Grades ) },
				CatalogAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition( 4000, "Text", AttributeType.AlphaNumeric, 0 ) }
			};
			// Each catalog has a single entry with key 1, whose text column 4000 holds "green" or
			// "A"; the characteristics' texts are matched against these.
			var catalogs = new CatalogCollection( new[] {
				new Catalog { Uuid = Colors, Name = "Colors", ValidAttributes = new ushort[] { 4000 }, CatalogEntries = new[] { new CatalogEntry { Key = 1, Attributes = new[] { new Attribute( 4000, "green" ) } } } },
				new Catalog { Uuid = Grades, Name = "Grades", ValidAttributes = new ushort[] { 4000 }, CatalogEntries = new[] { new CatalogEntry { Key = 1, Attributes = new[] { new Attribute( 4000, "A" ) } } } } } );
			var image = new DataImage();
			var part = new InspectionPlanPart { Path = Path( "P" ), Uuid = Guid.NewGuid(), Attributes = new[] { new Attribute( 1001, "Bracket" ), new Attribute( 1003, "12" ), new Attribute( 1999, "x" ) } };
			var green = new InspectionPlanCharacteristic { Path = Path( "P", "C1" ), Uuid = Guid.NewGuid(), Attributes = new[] { new Attribute( 2000, "green" ), new Attribute( 2001, "A" ) } };
			var red = new InspectionPlanCharacteristic { Path = Path( "P", "C2" ), Uuid = Guid.NewGuid(), Attributes = new[] { new Attribute( 2000, "red" ), new Attribute( 2001, "B" ) } };
			image.InspectionPlan.AddRange( new InspectionPlanBase[] { part, green, red } );
			// Colors may grow (Add). Grades is listed as non-extendable with Reject, so an unknown
			// grade is refused rather than added.
			var options = new CatalogOptionsInformation { NonExtendableCatalogsGuids = { Grades }, CatalogsImportMessageType = { { Colors, ItemsAction.Add }, { Grades, ItemsAction.Reject } } };
			var log = new ImportLog();

			ImportState.CleanUpDataImage( image, configuration, catalogs, options, log );

			// Ordering by key gives 1001 then 1003, so the array reads as the cut name followed by
			// the parsed count.
			Assert.Equal( new object[] { "Brack", 12 }, part.Attributes.OrderBy( a => a.Key ).Select( a => a.RawValue ) );
			Assert.Equal( new object[] { (short)1, (short)1 }, green.Attributes.OrderBy( a => a.Key ).Select( a => a.RawValue ) );
			// "red" becomes a new entry of the extendable catalog; "B" may not be added to the other one.
			Assert.Equal( new object[] { (short)2 }, red.Attributes.Select( a => a.RawValue ) );
			// The new entry gets key 2, the next after the existing 1, and it lives in the image's
			// catalog; the next line shows that the CatalogCollection passed in still has one
			// entry.
			Assert.Equal( "red", image.Catalogs[ Colors ][ 2 ].Attributes.Single().Value );
			Assert.Single( catalogs[ Colors ].CatalogEntries );
			Assert.Single( image.Catalogs[ Grades ].CatalogEntries );
			// The test expects exactly four entries in exactly this order, so a change in how many
			// steps log, or in their order, breaks this array.
			Assert.Equal( new[] { LogState.Info, LogState.Warning, LogState.Info, LogState.Error }, log.LogEntries.Select( entry => entry.State ).ToArray() );
		}

		[Fact]
		public void FallbackValuesArePortedLikeParsedValues()
		{
			var configuration = new Configuration
			{
				CharacteristicAttributes = new AbstractAttributeDefinition[] { new CatalogAttributeDefinition( 2000, "Color", Colors ) },
				CatalogAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition( 4000, "Text", AttributeType.AlphaNumeric, 0 ) }
			};
			var catalogs = new CatalogCollection( new[] { new Catalog { Uuid = Colors, Name = "Colors", ValidAttributes = new ushort[] { 4000 }, CatalogEntries = new[] { new CatalogEntry { Key = 1, Attributes = new[] { new Attribute( 4000, "green" ) } } } } } );
			var image = new DataImage();
			var painted = new InspectionPlanCharacteristic { Path = Path( "P", "C1" ), Uuid = Guid.NewGuid(), Attributes = new[] { new Attribute( 2000, "green" ) } };
			var bare = new InspectionPlanCharacteristic { Path = Path( "P", "C2" ), Uuid = Guid.NewGuid() };
			image.InspectionPlan.AddRange( new InspectionPlanBase[] { painted, bare } );
			var options = new CatalogOptionsInformation { CatalogsImportMessageType = { { Colors, ItemsAction.Add } } };
			var log = new ImportLog();
			// Clean-up runs first, so painted already holds key 1 and no entry is added before the
			// fallback is applied.
			ImportState.CleanUpDataImage( image, configuration, catalogs, options, log );

			ImportState.ApplyFallbackValues( image, new ReadOnlyList<AttributeFallbackValue>( new List<AttributeFallbackValue> { new AttributeFallbackValue( 2000, "blue" ) } ),
				new ImportContext( PathInformation.Root ), options, log );

			// Only the characteristic without a color gets the fallback, which becomes a new catalog entry.
			Assert.Equal( (short)1, painted.Attributes.Single().RawValue );
			// "blue" matches no entry and Colors allows Add, so it becomes entry 2, just as "red"
			// did in the first test.
			Assert.Equal( (short)2, bare.Attributes.Single().RawValue );
			Assert.Equal( "blue", image.Catalogs[ Colors ][ 2 ].Attributes.Single().Value );
		}

		/// <summary>
		/// The first name becomes a part element and every later name a characteristic, so Path(
		/// "P", "C1" ) is characteristic C1 under part P.
		/// </summary>
		private static PathInformation Path( params string[] names )
		{
			return new PathInformation( names.Select( ( name, index ) => new PathElement( index == 0 ? InspectionPlanEntity.Part : InspectionPlanEntity.Characteristic, name ) ) );
		}
	}
}
