using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.RemainingFormats
{
	/// <summary>
	/// Runs a format's parser as the import does: the format's built-in default options, the parser from
	/// ImportParserFactory, against the configuration of a fresh stand-in server.
	/// </summary>
	internal static class FormatRun
	{
		public static string Data( string format, string file )
		{
			return Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data", format, file );
		}

		public static InspectionPlanModel Connect()
		{
			var model = new InspectionPlanModel( new QualityDatabaseFactory() );
			model.Connect( new DatabaseConnection( "memory://" + Guid.NewGuid() ), EmptyLoginRequestHandler.Instance );
			return model;
		}

		public static ParserOptionsBase DefaultOptions( string formatId )
		{
			return DefaultImportOptionsBuilder.Build( ImportFormatCollection.GetFormat( formatId ) ).GetParserOptions();
		}

		public static DataImage Parse( string formatId, ImportLog log, params string[] files )
		{
			return Parse( Connect(), DefaultOptions( formatId ), log, files );
		}

		public static DataImage Parse( InspectionPlanModel model, ParserOptionsBase options, ImportLog log, params string[] files )
		{
			var factory = new ImportParserFactory( model.Configuration, model.Catalogs, model.Connection, null, new NullDatabaseFileHandling(), model.QualityDatabaseFactory );
			var parser = factory.CreateImportParser( files.Select( file => (IInputSource)new FileInputSource( file, true ) ).ToList(), options );
			// Steps are taken as the import state takes them, until a step brings nothing.
			var context = new ImportContext( PathInformation.Root );
			var image = parser.ImportStep( context, ImportRequestHints.Measurements | ImportRequestHints.RawData, log );
			for( var step = parser.ImportStep( context, ImportRequestHints.Measurements | ImportRequestHints.RawData, log ); !step.IsEmpty(); step = parser.ImportStep( context, ImportRequestHints.Measurements | ImportRequestHints.RawData, log ) )
				image.AddDataFromImage( step );
			return image;
		}

		public static string Name( InspectionPlanBase entity )
		{
			return string.Join( "/", entity.Path.Select( e => e.Value ) );
		}

		/// <summary>The value (K1) the measurement holds for the characteristic at the path, or null.</summary>
		public static string Value( DataImage image, int measurement, string characteristicPath )
		{
			var characteristic = image.InspectionPlan.Characteristics.Single( c => Name( c ) == characteristicPath );
			var value = image.Measurements[ measurement ].Characteristics.SingleOrDefault( c => c.Uuid == characteristic.Uuid );
			return value?.Value?.GetAttributeValue( 1 );
		}

		public static List<string> Messages( ImportLog log )
		{
			return log.LogEntries.Select( entry => entry.State + " " + entry.Message ).ToList();
		}
	}
}
