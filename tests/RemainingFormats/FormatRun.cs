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
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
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

		/// <summary>Writes a variant of a sample into a fresh folder and returns its path.</summary>
		public static string Temp( string fileName, string content )
		{
			var folder = Path.Combine( Path.GetTempPath(), "qdb-import-tests", Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( folder );
			var path = Path.Combine( folder, fileName );
			File.WriteAllText( path, content, System.Text.Encoding.GetEncoding( 1252 ) );
			return path;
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

		/// <summary>
		/// Imports the files into the stand-in server as the host does: groups by format, options from the
		/// part and the built-in defaults, preview, write. Returns the import logs' entries; the listener
		/// holds what the import view would be told.
		/// </summary>
		public static List<string> Import( InspectionPlanModel model, PathInformation partPath, out ImportViewModelErrorListener listener, params string[] files )
		{
			listener = new ImportViewModelErrorListener( model );
			var groups = new InputGroupBuilder( listener ).Build( files.Select( file => new FileInputSource( file, true ) ) );
			var optionsFactories = new HierarchicImportOptionsSourceFactory();
			optionsFactories.AddFactory( new InspectionPlanModelImportOptionsSourceFactory( partPath, model ) );
			optionsFactories.AddFactory( new HierarchicDefaultImportOptionsSourceFactory() );
			var descriptions = ImportDescriptionHelper.BuildDescriptions( groups, optionsFactories, listener );
			var parserFactory = new ImportParserFactory( model.Configuration, model.Catalogs, model.Connection, null, new NullDatabaseFileHandling(), model.QualityDatabaseFactory );
			using( var importer = new SourceGroupImporter( model, new ImportContext( partPath ), parserFactory, descriptions, listener, listener ) )
			{
				var preview = importer.GetPreview();
				importer.WriteImport();
				return preview.UploadLogs.SelectMany( log => log.ImportLogs.Values ).SelectMany( log => log.LogEntries ).Select( entry => entry.State + " " + entry.Message ).ToList();
			}
		}

		/// <summary>The characteristics the server holds below the part, with the values of its measurements.</summary>
		public static Dictionary<string, List<string>> Written( InspectionPlanModel model, PathInformation partPath )
		{
			var server = Server( model );
			var characteristics = server.GetParts( partPath, null, ushort.MaxValue ).Result.Select( p => p.Path ).Concat( new[] { partPath } ).Distinct()
				.SelectMany( part => server.GetCharacteristics( part ).Result ).ToList();
			var values = server.GetMeasurementValues( partPath, null, true ).Result.SelectMany( m => m.Characteristics ).ToList();
			return characteristics.ToDictionary( Name, c => values.Where( v => v.Uuid == c.Uuid ).Select( v => v.Value.GetAttributeValue( 1 ) ).ToList() );
		}

		public static global::DataService.Rest.IInternalDataServiceRestClient Server( InspectionPlanModel model )
		{
			return model.QualityDatabaseFactory.CreateQualityDatabase( model.Connection, EmptyLoginRequestHandler.Instance ).DataServiceRest;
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
