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
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.CsvText
{
	/// <summary>
	/// Runs the CSV and text formats as the import does: through the pipeline the host drives (format detection, the
	/// options chain down to the built-in defaults, preview and write into a fresh stand-in server), or through
	/// ImportParserFactory with the format's built-in default options.
	/// </summary>
	internal static class CsvTextRun
	{
		public static readonly PathInformation Target = new PathInformation( new PathElement( InspectionPlanEntity.Part, "Demo" ) );

		public static string Data( string file ) => Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data", file );

		public static CsvSettings Settings( SolnedorCsvImporterDialect dialect = SolnedorCsvImporterDialect.RalvaLio ) =>
			new CsvSettings { SolnedorCsvImporterDialect = dialect, MirrorSolnedorCharacteristics = false, NotMirrorableSolnedorChars = new string[ 0 ] };

		/// <summary>What the stand-in server holds below the target part after importing the files.</summary>
		public sealed class ServerResult
		{
			public List<string> Formats;
			public List<InspectionPlanPart> Parts;
			public List<InspectionPlanCharacteristic> Characteristics;
			public List<DataMeasurement> Measurements;
			public List<string> Log;

			public InspectionPlanCharacteristic Characteristic( string path ) => Characteristics.Single( c => Name( c.Path ) == path );

			public string Value( int measurement, string path )
			{
				var characteristic = Characteristic( path );
				return Measurements[ measurement ].Characteristics.SingleOrDefault( c => c.Uuid == characteristic.Uuid )?.Value?.GetAttributeValue( 1 );
			}
		}

		public static ServerResult Import( params string[] files )
		{
			var connection = new DatabaseConnection( "memory://" + Guid.NewGuid() );
			var factory = new QualityDatabaseFactory();
			var model = new InspectionPlanModel( factory );
			model.Connect( connection, EmptyLoginRequestHandler.Instance );

			var listener = new ImportViewModelErrorListener( model );
			var groups = new InputGroupBuilder( listener ).Build( files.Select( file => new FileInputSource( Data( file ), true ) ) ).ToList();
			var optionsFactories = new HierarchicImportOptionsSourceFactory();
			optionsFactories.AddFactory( new InspectionPlanModelImportOptionsSourceFactory( Target, model ) );
			optionsFactories.AddFactory( new HierarchicDefaultImportOptionsSourceFactory() );
			var descriptions = ImportDescriptionHelper.BuildDescriptions( groups, optionsFactories, listener );

			var parserFactory = new ImportParserFactory( model.Configuration, model.Catalogs, model.Connection, Settings(), new NullDatabaseFileHandling(), model.QualityDatabaseFactory );
			var log = new List<string>();
			using( var importer = new SourceGroupImporter( model, new ImportContext( Target ), parserFactory, descriptions, listener, listener ) )
			{
				var preview = importer.GetPreview();

				foreach( var upload in preview.UploadLogs )
					foreach( var importLog in upload.ImportLogs.Values )
						log.AddRange( importLog.LogEntries.Select( entry => entry.State + " " + entry.Message ) );
				importer.WriteImport();
			}
			log.AddRange( listener.AbortedImports.Select( aborted => "Aborted " + aborted.Reason ) );

			using( var database = factory.CreateQualityDatabase( connection, EmptyLoginRequestHandler.Instance ) )
			{
				var rest = database.DataServiceRest;
				return new ServerResult {
					Formats = groups.Select( g => g.ImportFormat.FormatIdentifier ).ToList(),
					Parts = rest.GetParts( Target, null, ushort.MaxValue ).Result.ToList(),
					Characteristics = rest.GetCharacteristics( Target, ushort.MaxValue ).Result.ToList(),
					Measurements = rest.GetMeasurementValues( Target, null, true ).Result.ToList(),
					Log = log
				};
			}
		}

		/// <summary>Parses one file with the format's built-in default options (adjusted where a test says so).</summary>
		public static DataImage Parse( string formatId, string file, ImportLog log, CsvSettings settings = null, Action<ParserOptionsBase> adjust = null )
		{
			return Parse( formatId, new FileInputSource( Data( file ), true ), log, settings, adjust );
		}

		public static DataImage Parse( string formatId, IInputSource source, ImportLog log, CsvSettings settings = null, Action<ParserOptionsBase> adjust = null )
		{
			var configuration = global::DataService.Rest.DefaultConfiguration.Create();
			var options = DefaultImportOptionsBuilder.Build( ImportFormatCollection.GetFormat( formatId ) ).GetParserOptions();
			adjust?.Invoke( options );
			var factory = new ImportParserFactory( configuration, new CatalogCollection(), null, settings ?? Settings(), new NullDatabaseFileHandling(), null );
			var parser = factory.CreateImportParser( source, options );
			return parser.ImportStep( new ImportContext( Target ), ImportRequestHints.Measurements, log );
		}

		public static string Name( PathInformation path ) => string.Join( "/", path.Select( e => e.Value ) );

		public static List<string> Messages( ImportLog log ) => log.LogEntries.Select( entry => entry.State + " " + entry.Message ).ToList();
	}
}
