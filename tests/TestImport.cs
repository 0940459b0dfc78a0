using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DataService.Rest;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests
{
	/// <summary>
	/// Runs the import as it runs in the product, for the tests: samples under the test output's Data folder, a model
	/// on a fresh stand-in server, a format's parser from ImportParserFactory with its built-in (optionally changed)
	/// options, or the whole pipeline the host drives (InputGroupBuilder, ImportDescriptionHelper, SourceGroupImporter
	/// preview and write), and what the stand-in server holds afterwards.
	/// </summary>
	internal static class TestImport
	{
		public static readonly PathInformation Demo = Part( "Demo" );

		/// <summary>True where WPF's 3D types load (not under Mono).</summary>
		public static bool HasWpf3D => Type.GetType( "System.Windows.Media.Media3D.Vector3D, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" ) != null;

		/// <summary>The path of a sample below the test output's Data folder ("Csv/Lorenz.csv" or "Csv", "Lorenz.csv").</summary>
		public static string Data( params string[] path ) => Path.Combine( new[] { AppDomain.CurrentDomain.BaseDirectory, "Data" }.Concat( path ).ToArray() );

		public static IInputSource Sample( params string[] path ) => new FileInputSource( Data( path ), true );

		/// <summary>Writes a variant of a sample into a fresh folder and returns its path.</summary>
		public static string Temp( string fileName, string content )
		{
			var folder = Path.Combine( Path.GetTempPath(), "qdb-import-tests", Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( folder );
			var path = Path.Combine( folder, fileName );
			File.WriteAllText( path, content, Encoding.GetEncoding( 1252 ) );
			return path;
		}

		/// <summary>An input held in memory, its lines ended by CR LF.</summary>
		public static IInputSource Text( string name, params string[] lines ) =>
			new MemoryInputSource( name, Encoding.UTF8.GetBytes( string.Join( "\r\n", lines ) + "\r\n" ) );

		public static PathInformation Part( params string[] names ) => new PathInformation( names.Select( name => new PathElement( InspectionPlanEntity.Part, name ) ) );

		public static string NewServer() => "memory://" + Guid.NewGuid();

		/// <summary>A model connected to the stand-in server at the address, a fresh one when none is given.</summary>
		public static InspectionPlanModel Connect( string server = null )
		{
			var model = new InspectionPlanModel( new QualityDatabaseFactory() );
			model.Connect( new DatabaseConnection( server ?? NewServer() ), EmptyLoginRequestHandler.Instance );
			return model;
		}

		public static CsvSettings Settings( SolnedorCsvImporterDialect dialect = SolnedorCsvImporterDialect.RalvaLio ) =>
			new CsvSettings { SolnedorCsvImporterDialect = dialect, MirrorSolnedorCharacteristics = false, NotMirrorableSolnedorChars = new string[ 0 ] };

		/// <summary>The parser factory the import uses, on the model's server.</summary>
		public static ImportParserFactory ParserFactory( InspectionPlanModel model, CsvSettings settings = null ) =>
			new ImportParserFactory( model.Configuration, model.Catalogs, model.Connection, settings ?? Settings(), new NullDatabaseFileHandling(), model.QualityDatabaseFactory );

		public static ParserOptionsBase DefaultOptions( string formatId ) => DefaultImportOptionsBuilder.Build( ImportFormatCollection.GetFormat( formatId ) ).GetParserOptions();

		/// <summary>The built-in Txt options with a comment and, when given, one path rule that builds a part below the import root.</summary>
		public static ImportOptionsBase TxtOptions( string comment, string rule = null )
		{
			var options = (ImportOptions<TxtParserOptions>)DefaultImportOptionsBuilder.Build( ImportFormatCollection.GetFormat( "Txt" ) );
			options.CommentFragment.Comment = comment;
			if( rule != null ) {
				options.ParserOptions.PathRuleFragment.Policy = CreateParentPartPolicy.BuildHierarchyOnImportRoot.ToString();
				options.ParserOptions.PathRuleFragment.Rules.Add( new PathRule( rule ) );
			}
			return options;
		}

		public static JToken Tree( ImportOptionsBase options ) => new ImportOptionsSource( new FormatDefaultImportSettingsLocation(), options ).CopyTree();

		/// <summary>Writes the tree as an options file, as the settings dialog's save does: a zip holding Options.json.</summary>
		public static string SaveFile( string fileName, JToken tree )
		{
			Directory.CreateDirectory( Path.GetDirectoryName( fileName ) );
			var storage = new ConfigurationStorage( new ImportOptionsUpgradeHandler() );
			storage.AddLocation( new FileConfigurationLocation( fileName, new ZipStreamConverter( "Options.json", new TextJsonStreamConverter() ) ) );
			storage.SaveConfigurationTree( tree );
			return fileName;
		}

		/// <summary>Parses the inputs with the format's built-in options, changed by <paramref name="change"/> when given, taking
		/// steps as the import state takes them until a step brings nothing.</summary>
		public static DataImage Parse<TOptions>( InspectionPlanModel model, string formatId, Action<TOptions> change, ImportLog log, IEnumerable<IInputSource> sources, PathInformation target = null, CsvSettings settings = null ) where TOptions : ParserOptionsBase
		{
			var options = (TOptions)DefaultOptions( formatId );
			change?.Invoke( options );
			return Parse( model, options, log, sources, target, settings );
		}

		public static DataImage Parse( InspectionPlanModel model, ParserOptionsBase options, ImportLog log, IEnumerable<IInputSource> sources, PathInformation target = null, CsvSettings settings = null )
		{
			var parser = ParserFactory( model, settings ).CreateImportParser( sources.ToList(), options );
			var context = new ImportContext( target ?? PathInformation.Root );
			var hints = ImportRequestHints.Measurements | ImportRequestHints.RawData;
			var image = parser.ImportStep( context, hints, log );
			for( var step = parser.ImportStep( context, hints, log ); !step.IsEmpty(); step = parser.ImportStep( context, hints, log ) )
				image.AddDataFromImage( step );
			return image;
		}

		public static DataImage Parse( InspectionPlanModel model, string formatId, ImportLog log, Action<ParserOptionsBase> change, params IInputSource[] sources ) =>
			Parse( model, formatId, change, log, sources );

		public static DataImage Parse( string formatId, ImportLog log, Action<ParserOptionsBase> change, params IInputSource[] sources ) =>
			Parse( Connect(), formatId, change, log, sources );

		public static DataImage Parse( InspectionPlanModel model, ParserOptionsBase options, ImportLog log, params string[] files ) =>
			Parse( model, options, log, FileSources( files ) );

		public static DataImage Parse( string formatId, ImportLog log, params string[] files ) =>
			Parse( Connect(), DefaultOptions( formatId ), log, FileSources( files ) );

		private static IEnumerable<IInputSource> FileSources( IEnumerable<string> files ) => files.Select( file => (IInputSource)new FileInputSource( file, true ) );

		/// <summary>The chain the host and the import view use: options on the part and its parents, then the settings folders and built-in defaults.</summary>
		public static IImportOptionsSourceFactory HostChain( InspectionPlanModel model, PathInformation partPath )
		{
			var factory = new HierarchicImportOptionsSourceFactory();
			factory.AddFactory( new InspectionPlanModelImportOptionsSourceFactory( partPath, model ) );
			factory.AddFactory( new HierarchicDefaultImportOptionsSourceFactory() );
			return factory;
		}

		/// <summary>The format's built-in options, changed by the test.</summary>
		private sealed class ChangedDefaultsFactory : IImportOptionsSourceFactory
		{
			public Action<ImportOptionsBase> Change;

			public ImportOptionsSource CreateImportOptionsSource( AbstractImportFormat importFormat )
			{
				var options = DefaultImportOptionsBuilder.Build( importFormat );
				Change( options );
				return new ImportOptionsSource( new FileSystemImportSettingsLocation( importFormat.FormatIdentifier + ".ImportOptions" ), options );
			}
		}

		/// <summary>Imports the files into the part with the host's options chain. Returns the import logs' entries (taken
		/// before the importer is disposed, which clears them); the listener holds what the import view would be told.</summary>
		public static List<LogEntry> Import( InspectionPlanModel model, PathInformation partPath, out ImportViewModelErrorListener listener, params string[] files ) =>
			Import( model, partPath, HostChain( model, partPath ), out listener, files );

		/// <summary>Imports the files as the host does: groups by format, options from the factory, preview, write.</summary>
		public static List<LogEntry> Import( InspectionPlanModel model, PathInformation partPath, IImportOptionsSourceFactory optionsFactory, out ImportViewModelErrorListener listener, IEnumerable<string> files,
			IImportSettingsErrorHandler settingsErrors = null, Dictionary<ushort, object> defaultAttributes = null, List<string> formats = null )
		{
			listener = new ImportViewModelErrorListener( model );
			var groups = new InputGroupBuilder( listener ).Build( files.Select( file => new FileInputSource( file, true ) ) ).ToList();
			formats?.AddRange( groups.Select( group => group.ImportFormat.FormatIdentifier ) );
			var descriptions = ImportDescriptionHelper.BuildDescriptions( groups, optionsFactory, settingsErrors ?? listener );
			var parserFactory = ParserFactory( model );
			var context = defaultAttributes == null ? new ImportContext( partPath ) : new ImportContext( partPath, defaultAttributes );
			var log = new List<LogEntry>();
			using( var importer = new SourceGroupImporter( model, context, parserFactory, descriptions, listener, listener ) ) {
				var preview = importer.GetPreview();
				if( preview != null ) {
					log.AddRange( preview.UploadLogs.SelectMany( upload => upload.ImportLogs.Values ).SelectMany( importLog => importLog.LogEntries ) );
					importer.WriteImport();
				}
			}
			return log;
		}

		/// <summary>Imports the files (below the Data folder) into /Demo of the stand-in server with the format's built-in options
		/// changed by <paramref name="change"/>; gives the import logs' entries as "state message".</summary>
		public static List<string> ImportWithChangedDefaults( string server, Action<ImportOptionsBase> change, params string[] files ) =>
			ImportWithChangedDefaults( server, change, null, files );

		/// <summary>As above, with the default attributes the host hands the import context.</summary>
		public static List<string> ImportWithChangedDefaults( string server, Action<ImportOptionsBase> change, Dictionary<ushort, object> defaultAttributes, params string[] files ) =>
			Messages( Import( Connect( server ), Demo, new ChangedDefaultsFactory { Change = change }, out _, files.Select( file => Data( file ) ), defaultAttributes: defaultAttributes ) );

		/// <summary>Imports the files (below the Data folder) into the part of a fresh stand-in server with the host's options chain,
		/// and reads back what the server holds below the part.</summary>
		public static ServerContent ImportIntoNewServer( PathInformation partPath, params string[] files )
		{
			var model = Connect();
			var formats = new List<string>();
			var log = Import( model, partPath, HostChain( model, partPath ), out var listener, files.Select( file => Data( file ) ), formats: formats );
			var content = Read( model, partPath );
			content.Formats = formats;
			content.Log = log;
			content.Aborted = listener.AbortedImports.Select( aborted => "Aborted " + aborted.Reason ).ToList();
			return content;
		}

		/// <summary>What the stand-in server holds below the part (the part included).</summary>
		public static ServerContent Read( InspectionPlanModel model, PathInformation partPath )
		{
			using( var database = model.QualityDatabaseFactory.CreateQualityDatabase( model.Connection, EmptyLoginRequestHandler.Instance ) ) {
				var rest = database.DataServiceRest;
				// The server gives the characteristics of one part per call.
				var parts = rest.GetParts( partPath, null, ushort.MaxValue ).Result.ToList();
				return new ServerContent {
					Parts = parts,
					Characteristics = parts.SelectMany( part => rest.GetCharacteristics( part.Path, ushort.MaxValue ).Result ).ToList(),
					Measurements = rest.GetMeasurementValues( partPath, null, true ).Result.ToList()
				};
			}
		}

		/// <summary>The characteristics the server holds below the part, with the values (K1) of its measurements.</summary>
		public static Dictionary<string, List<string>> Written( InspectionPlanModel model, PathInformation partPath )
		{
			var content = Read( model, partPath );
			var values = content.Measurements.SelectMany( m => m.Characteristics ).ToList();
			return content.Characteristics.ToDictionary( c => Name( c.Path ), c => values.Where( v => v.Uuid == c.Uuid ).Select( v => v.Value.GetAttributeValue( 1 ) ).ToList() );
		}

		/// <summary>The paths ("/Demo/Sub") of the parts and characteristics the server holds below the part.</summary>
		public static List<string> ServerPaths( InspectionPlanModel model, PathInformation partPath )
		{
			var content = Read( model, partPath );
			return content.Parts.Select( p => p.Path ).Concat( content.Characteristics.Select( c => c.Path ) ).Select( AbsoluteName ).OrderBy( p => p ).ToList();
		}

		/// <summary>What a stand-in server holds: over all its parts, paths as "/Demo/Sub".</summary>
		public static InspectionPlanBase ServerCharacteristic( string server, string path ) => AllCharacteristics( server ).SingleOrDefault( c => AbsoluteName( c ) == path );

		public static List<string> ServerCharacteristics( string server ) => AllCharacteristics( server ).Select( AbsoluteName ).OrderBy( p => p ).ToList();

		private static IEnumerable<InspectionPlanCharacteristic> AllCharacteristics( string server ) =>
			StandInServer.Get( server ).GetParts( null, null, ushort.MaxValue ).Result.SelectMany( p => StandInServer.Get( server ).GetCharacteristics( p.Path, ushort.MaxValue ).Result );

		public static InspectionPlanBase ServerPart( string server, string path ) => StandInServer.Get( server ).GetParts( null, null, ushort.MaxValue ).Result.Single( p => AbsoluteName( p ) == path );

		public static List<DataMeasurement> ServerMeasurements( string server ) => StandInServer.Get( server ).GetMeasurementValues( null, null, true ).Result.ToList();

		/// <summary>"Demo/Sub"</summary>
		public static string Name( PathInformation path ) => string.Join( "/", path.Select( e => e.Value ) );

		public static string Name( InspectionPlanBase entity ) => Name( entity.Path );

		/// <summary>"/Demo/Sub"</summary>
		public static string AbsoluteName( PathInformation path ) => "/" + Name( path );

		public static string AbsoluteName( InspectionPlanBase entity ) => AbsoluteName( entity.Path );

		/// <summary>The paths ("/Demo/Sub") of the parts and characteristics of the image.</summary>
		public static List<string> Paths( DataImage image ) => image.InspectionPlan.Parts.Cast<InspectionPlanBase>().Concat( image.InspectionPlan.Characteristics ).Select( AbsoluteName ).OrderBy( p => p ).ToList();

		public static InspectionPlanBase EntityAt( DataImage image, string path ) => image.InspectionPlan.SingleOrDefault( e => Name( e.Path ) == path );

		/// <summary>The measured value (K1) of the characteristic at the path, over all measurements of the image, or null.</summary>
		public static string Value( DataImage image, string path ) =>
			image.Measurements.SelectMany( m => m.Characteristics ).SingleOrDefault( c => Name( c.Path ) == path )?.Value?.GetAttributeValue( 1 );

		/// <summary>The value (K1) the measurement holds for the characteristic at the path, or null.</summary>
		public static string Value( DataImage image, int measurement, string path ) => Value( image, image.Measurements[ measurement ], path );

		public static string Value( DataImage image, DataMeasurement measurement, string path )
		{
			var characteristic = image.InspectionPlan.Characteristics.Single( c => Name( c.Path ) == path );
			return measurement.Characteristics.SingleOrDefault( c => c.Uuid == characteristic.Uuid )?.Value?.GetAttributeValue( 1 );
		}

		public static string AttributeValue( AttributeItem item, ushort key ) => item.GetAttributeValue( key );

		/// <summary>The log entries as "state message".</summary>
		public static List<string> Messages( IEnumerable<LogEntry> entries ) => entries.Select( entry => entry.State + " " + entry.Message ).ToList();

		public static List<string> Messages( ImportLog log ) => Messages( log.LogEntries );

		/// <summary>What the stand-in server holds below the part after an import, and the import's log.</summary>
		public sealed class ServerContent
		{
			public List<string> Formats;
			public List<InspectionPlanPart> Parts;
			public List<InspectionPlanCharacteristic> Characteristics;
			public List<DataMeasurement> Measurements;
			public List<LogEntry> Log = new List<LogEntry>();
			public List<string> Aborted = new List<string>();

			/// <summary>The log as "state message", then the aborted imports.</summary>
			public List<string> Messages => TestImport.Messages( Log ).Concat( Aborted ).ToList();

			public InspectionPlanCharacteristic Characteristic( string path ) => Characteristics.Single( c => Name( c.Path ) == path );

			public InspectionPlanCharacteristic CharacteristicEndingWith( string relativePath ) => Characteristics.Single( c => Name( c.Path ).EndsWith( relativePath ) );

			/// <summary>The value (K1) the measurement holds for the characteristic at the path, or null.</summary>
			public string Value( int measurement, string path ) =>
				Measurements[ measurement ].Characteristics.SingleOrDefault( c => c.Uuid == Characteristic( path ).Uuid )?.Value?.GetAttributeValue( 1 );

			/// <summary>The measured value (K1) of the characteristic whose path ends with the name, over all measurements.</summary>
			public double ValueEndingWith( string relativePath ) =>
				double.Parse( Measurements.SelectMany( m => m.Characteristics ).Single( c => Name( c.Path ).EndsWith( relativePath ) ).Value.GetAttributeValue( 1 ), System.Globalization.CultureInfo.InvariantCulture );

			public override string ToString()
			{
				var text = new StringBuilder();
				foreach( var p in Parts ) text.AppendLine( "part " + Name( p.Path ) + Attributes( p.Attributes ) );
				foreach( var c in Characteristics ) text.AppendLine( "char " + Name( c.Path ) + Attributes( c.Attributes ) );
				foreach( var m in Measurements ) {
					text.AppendLine( "meas " + Parts.FirstOrDefault( p => p.Uuid == m.PartUuid )?.Path?.ToString() + Attributes( m.Attributes ) );
					foreach( var v in m.Characteristics ) text.AppendLine( "  value " + Name( v.Path ) + Attributes( v.Value?.Attributes ) );
				}
				foreach( var l in Log ) text.AppendLine( "log " + l.State + " " + l.Message );
				return text.ToString();
			}

			private static string Attributes( Attribute[] attributes ) => attributes == null ? "" : string.Concat( attributes.Select( a => $" [{a.Key}]={a.Value}" ) );
		}
	}
}
