using System;
using System.Globalization;
using System.Linq;
using DataService.Rest;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.PostProcessing
{
	public class AttributeMappingTests
	{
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
			new TemplateAttributeMapper( image, new[] { entry }, DefaultConfiguration.Create(), null, false, CultureInfo.InvariantCulture, log ).Run();
			return log;
		}

		[Fact]
		public void CombinedDateAndTimeTemplatesGiveOneDateAttribute()
		{
			var (image, measurement) = Image( ("DATE", "2024-03-05"), ("TIME", "13:45:10") );

			var log = Map( image, "${ Combine( DateTime(DATE), DateTime(TIME) ) }" );

			Assert.Equal( new DateTime( 2024, 3, 5, 13, 45, 10 ), measurement.Attributes[ 4 ] );
			Assert.True( log.IsEmpty(), log.LogMessage );
		}

		[Fact]
		public void WrongExpressionIsReportedInTheLogAndLeavesTheAttributeUnset()
		{
			var (image, measurement) = Image( ("DATE", "2024-03-05") );

			var log = Map( image, "${ Combine( DateTime(DATE), }" );

			Assert.False( measurement.Attributes.ContainsKey( 4 ) );
			Assert.Contains( log.LogEntries, e => e.State == LogState.Warning && e.Message.StartsWith( "Cannot parse mapping entry" ) );
		}
	}
}
