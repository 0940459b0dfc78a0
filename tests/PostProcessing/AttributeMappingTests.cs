/*
 * Exercises TemplateAttributeMapper on a one-measurement tree. Image hangs a single
 * MeasurementTreeItem with the given named templates under a root part, and Map runs one
 * Measurement mapping entry against DefaultConfiguration with no catalogs. The tests then read
 * what lands in measurement.Attributes and which entries the ImportLog holds. The catalog tests
 * use ToolCatalog's configuration and catalogs instead, and one of them calls
 * TreeDataImageConverter.ConvertAttribute directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DataService.Rest;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.PostProcessing
{
	public class AttributeMappingTests
	{
		/// <summary>
		/// Templates are added in the given order and a name may repeat, which the NOTE rows below
		/// depend on for indexed lookup.
		/// </summary>
		private static (TreeDataImage image, MeasurementTreeItem measurement) Image( params (string name, string value)[] templates )
		{
			var root = new InspectionPlanTreeItem( InspectionPlanItemType.Part, "Root" );
			var measurement = new MeasurementTreeItem();
			foreach( var (name, value) in templates )
				measurement.AttributeTemplates.Add( name, new BasicPositionalString( value, (FilePositionInfo)null ) );
			root.AddMeasurement( measurement );
			return (new TreeDataImage { InspectionPlanTreeRoot = root }, measurement);
		}

		private static ImportLog Map( TreeDataImage image, string expression, ushort key = 4 )
		{
			var log = new ImportLog();
			var entry = new MappingEntry( StandardEntityRoles.Measurement, key, new MappingValue( expression ) );
			// Catalogs are null here; the catalog theory builds its own mapper with ToolCatalog's
			// collection.
			new TemplateAttributeMapper( image, new[] { entry }, DefaultConfiguration.Create(), null, false, CultureInfo.InvariantCulture, log ).Run();
			return log;
		}

		[Fact]
		public void CombinedDateAndTimeTemplatesGiveOneDateAttribute()
		{
			var (image, measurement) = Image( ("DATE", "2024-03-05"), ("TIME", "13:45:10") );

			// DATE and TIME are converted separately, and Combine joins them into the single value
			// 2024-03-05 13:45:10.
			var log = Map( image, "${ Combine( DateTime(DATE), DateTime(TIME) ) }" );

			Assert.Equal( new DateTime( 2024, 3, 5, 13, 45, 10 ), measurement.Attributes[ 4 ] );
			Assert.True( log.IsEmpty(), log.LogMessage );
		}

		[Fact]
		public void WrongExpressionIsReportedInTheLogAndLeavesTheAttributeUnset()
		{
			var (image, measurement) = Image( ("DATE", "2024-03-05") );

			// The dangling comma makes the expression unparsable, so the entry writes nothing and
			// leaves a warning.
			var log = Map( image, "${ Combine( DateTime(DATE), }" );

			Assert.False( measurement.Attributes.ContainsKey( 4 ) );
			Assert.Contains( log.LogEntries, e => e.State == LogState.Warning && e.Message.StartsWith( "Cannot parse mapping entry" ) );
		}
	
		[Fact]
		public void EntryThatFailsOnFiveItemsIsSwitchedOff()
		{
			var root = new InspectionPlanTreeItem( InspectionPlanItemType.Part, "Root" );
			for( var i = 0; i < 6; i++ )
			{
				var measurement = new MeasurementTreeItem();
				measurement.AttributeTemplates.Add( "DATE", new BasicPositionalString( "no date", (FilePositionInfo)null ) );
				root.AddMeasurement( measurement );
			}

			// All six measurements fail on "no date", but only five warnings are logged: after the
			// fifth failure an info switches the entry off, and the sixth measurement is not
			// reported.
			var log = Map( new TreeDataImage { InspectionPlanTreeRoot = root }, "${ DateTime(DATE) }" );

			Assert.Equal( 5, log.LogEntries.Count( e => e.State == LogState.Warning && e.Message.StartsWith( "Cannot evaluate mapping entry '${ DateTime(DATE) }'" ) ) );
			Assert.Contains( log.LogEntries, e => e.State == LogState.Info && e.Message.EndsWith( "is causing to many failures and will be ignored from here" ) );
		}

		private static (Configuration configuration, CatalogCollection catalogs) ToolCatalog()
		{
			var catalog = Guid.NewGuid();
			var configuration = DefaultConfiguration.Create();
			// The default definition with key 10 is removed before the catalog definition is
			// added, so key 10 appears once and points at the new Tools catalog.
			configuration.MeasurementAttributes = configuration.MeasurementAttributes.Where( d => d.Key != 10 ).Concat( new[] { new CatalogAttributeDefinition( 10, "Tool", catalog ) } ).ToArray();
			configuration.CatalogAttributes = new AbstractAttributeDefinition[] { new AttributeDefinition( 4092, "Name", AttributeType.AlphaNumeric, 255 ) };
			// Tools has entry 1 "Drill" and entry 2 "Lathe" in its only valid column, 4092.
			return (configuration, new CatalogCollection( new[] { new Catalog { Uuid = catalog, Name = "Tools", ValidAttributes = new ushort[] { 4092 }, CatalogEntries = new[] {
				new CatalogEntry { Key = 1, Attributes = new[] { new Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute( 4092, "Drill" ) } },
				new CatalogEntry { Key = 2, Attributes = new[] { new Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute( 4092, "Lathe" ) } } } } } ));
		}

		[Fact]
		public void CatalogValueWithOnlyUnknownColumnsGivesNoEntry()
		{
			var (configuration, catalogs) = ToolCatalog();

			// The value is a column dictionary whose only column, 4093, is not among the catalog's
			// valid attributes, so no attribute results at all.
			var attribute = new TreeDataImageConverter( configuration, catalogs ).ConvertAttribute( Entity.Measurement, PathInformation.Root, 0,
				new KeyValuePair<ushort, object>( 10, new Dictionary<ushort, object> { { 4093, "Lathe" } } ) );

			Assert.Null( attribute );
		}

		/// <summary>
		/// Under Default and Index, "2" gives entry index 2. Simple keeps the text "Lathe", and
		/// Column 4092 builds a one-column dictionary. An unknown index, a non-number or an unknown
		/// column leaves the attribute unset and logs the warning shown.
		/// </summary>
		[Theory]
		[InlineData( "2", "Default", 0, 2, null )]
		[InlineData( "Lathe", "Simple", 0, "Lathe", null )]
		[InlineData( "2", "Index", 0, 2, null )]
		[InlineData( "7", "Index", 0, null, "because there is no catalog entry with this index in the catalog Tools." )]
		[InlineData( "x", "Index", 0, null, "because the entry value is no index number." )]
		[InlineData( "Lathe", "Column", 4092, "4092=Lathe", null )]
		[InlineData( "Lathe", "Column", 4093, null, "because catalog Tools for target Measurement attribute 10 has no column 4093" )]
		public void CatalogAttributeIsMappedAsTheMappingTypeSays( string tool, string mappingType, int column, object expected, string message )
		{
			var (configuration, catalogs) = ToolCatalog();
			var (image, measurement) = Image( ("TOOL", tool) );
			var log = new ImportLog();
			var entry = new MappingEntry( StandardEntityRoles.Measurement, 10, new MappingValue( "${TOOL}" ), mappingType: mappingType, columnKey: (ushort)column );

			new TemplateAttributeMapper( image, new[] { entry }, configuration, catalogs, false, CultureInfo.InvariantCulture, log ).Run();

			// TryGetValue leaves value null when nothing was mapped, which is what the null
			// expectations compare against.
			measurement.Attributes.TryGetValue( 10, out var value );
			// A column dictionary is flattened to "key=value" text so it can be compared with the
			// row's string.
			Assert.Equal( expected, value is IDictionary<ushort, object> columns ? string.Join( ",", columns.Select( c => c.Key + "=" + c.Value ) ) : value );
			// With no message the suffix is empty, and every warning ends with an empty string, so
			// those rows assert that there is no warning at all.
			Assert.Equal( message != null, log.LogEntries.Any( e => e.State == LogState.Warning && e.Message.EndsWith( message ?? "" ) ) );
		}
	
		/// <summary>
		/// Match takes a wildcard pattern over template names, with an optional match number.
		/// NOTE(2) and NOTE(-2) count repeated templates from the front and from the back, and
		/// $NOTE gives the first. An index or name that does not exist yields no attribute and no
		/// log entry.
		/// </summary>
		[Theory]
		[InlineData( "${ Match(\"TI*\") }", "13:45:10" )]
		[InlineData( "${ Match(\"no?e\", 2) }", "second" )]
		[InlineData( "${ NOTE(2) } / ${ NOTE(-2) }", "second / first" )]
		[InlineData( "${ $NOTE }", "first" )]
		[InlineData( "${ NOTE(3) }", null )]
		[InlineData( "${ MISSING }", null )]
		public void TemplateVariablesFindTheValuesByNameIndexAndPattern( string expression, string expected )
		{
			var (image, measurement) = Image( ("TIME", "13:45:10"), ("NOTE", "first"), ("NOTE", "second") );

			var log = Map( image, expression, 9 );

			measurement.Attributes.TryGetValue( 9, out var value );
			Assert.Equal( expected, value );
			Assert.True( log.IsEmpty(), log.LogMessage );
		}
	}
}
