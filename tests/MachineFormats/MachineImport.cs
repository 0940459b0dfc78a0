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
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.MachineFormats
{
	/// <summary>
	/// Imports sample files into a fresh stand-in server the way the host's "import" does (groups,
	/// default options, preview, write) and reads back what the server holds.
	/// </summary>
	public class MachineImport
	{
		public List<InspectionPlanPart> Parts;
		public List<InspectionPlanCharacteristic> Characteristics;
		public List<DataMeasurement> Measurements;
		public List<LogEntry> Log = new List<LogEntry>();

		/// <summary>True where WPF's 3D types load (not under Mono).</summary>
		public static bool HasWpf3D => Type.GetType( "System.Windows.Media.Media3D.Vector3D, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" ) != null;

		public static string Sample( string name ) => Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data", "MachineFormats", name );

		public static MachineImport Run( string partPath, params string[] sampleNames )
		{
			var connection = new DatabaseConnection( "memory://" + Guid.NewGuid() );
			var factory = new QualityDatabaseFactory();
			var path = new PathInformation( partPath.Split( new[] { '/' }, StringSplitOptions.RemoveEmptyEntries ).Select( name => new PathElement( InspectionPlanEntity.Part, name ) ) );

			var model = new InspectionPlanModel( factory );
			model.Connect( connection, EmptyLoginRequestHandler.Instance );
			var groups = new InputGroupBuilder().Build( sampleNames.Select( name => new FileInputSource( Sample( name ), true ) ) );
			var descriptions = ImportDescriptionHelper.BuildDescriptions( groups, new HierarchicDefaultImportOptionsSourceFactory() );
			var parserFactory = new ImportParserFactory( model.Configuration, model.Catalogs, model.Connection, null, new NullDatabaseFileHandling(), model.QualityDatabaseFactory );

			var result = new MachineImport();
			using( var importer = new SourceGroupImporter( model, new ImportContext( path ), parserFactory, descriptions ) ) {
				var preview = importer.GetPreview();
				importer.WriteImport();
				foreach( var log in preview.UploadLogs )
					result.Log.AddRange( log.ImportLogs.Values.SelectMany( l => l.LogEntries ) );
			}

			using( var database = factory.CreateQualityDatabase( connection, EmptyLoginRequestHandler.Instance ) ) {
				var rest = database.DataServiceRest;
				result.Parts = rest.GetParts( path, null, ushort.MaxValue ).Result.ToList();
				result.Characteristics = result.Parts.SelectMany( part => rest.GetCharacteristics( part.Path, ushort.MaxValue ).Result ).ToList();
				result.Measurements = rest.GetMeasurementValues( path, null, true ).Result.ToList();
			}
			return result;
		}

		public static string Name( PathInformation path ) => string.Join( "/", path.Select( e => e.Value ) );

		public InspectionPlanCharacteristic Characteristic( string relativePath ) =>
			Characteristics.Single( c => Name( c.Path ).EndsWith( relativePath ) );

		public static string Attr( AttributeItem item, ushort key ) => item.GetAttributeValue( key );

		/// <summary>The measured value (K1) of the characteristic whose path ends with the name, over all measurements.</summary>
		public double Value( string relativePath ) =>
			double.Parse( Measurements.SelectMany( m => m.Characteristics ).Single( c => Name( c.Path ).EndsWith( relativePath ) ).Value.GetAttributeValue( 1 ), System.Globalization.CultureInfo.InvariantCulture );

		public override string ToString()
		{
			var text = new System.Text.StringBuilder();
			foreach( var p in Parts ) text.AppendLine( "part " + Name( p.Path ) + Attrs( p.Attributes ) );
			foreach( var c in Characteristics ) text.AppendLine( "char " + Name( c.Path ) + Attrs( c.Attributes ) );
			foreach( var m in Measurements ) {
				text.AppendLine( "meas " + Parts.FirstOrDefault( p => p.Uuid == m.PartUuid )?.Path?.ToString() + Attrs( m.Attributes ) );
				foreach( var v in m.Characteristics ) text.AppendLine( "  value " + Name( v.Path ) + Attrs( v.Value?.Attributes ) );
			}
			foreach( var l in Log ) text.AppendLine( "log " + l.State + " " + l.Message );
			return text.ToString();
		}

		private static string Attrs( Attribute[] attributes ) => attributes == null ? "" : string.Concat( attributes.Select( a => $" [{a.Key}]={a.Value}" ) );
	}
}
namespace Zenlelio.WELVIREL.Qdb.Import.Tests.MachineFormats
{
	using System.Text;
	using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
	using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
	using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
	using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

	/// <summary>Parses inputs with a format's built-in default options (optionally changed), as the import's parse step does.</summary>
	public static class MachineParse
	{
		public static DataImage Run( string formatId, ImportLog log, Action<ParserOptionsBase> configure, params IInputSource[] sources ) =>
			RunOn( new DatabaseConnection( "memory://" + Guid.NewGuid() ), formatId, log, configure, sources );

		public static DataImage RunOn( DatabaseConnection connection, string formatId, ImportLog log, Action<ParserOptionsBase> configure, params IInputSource[] sources )
		{
			var server = new QualityDatabaseFactory();
			var model = new InspectionPlanModel( server );
			model.Connect( connection, EmptyLoginRequestHandler.Instance );
			var options = DefaultImportOptionsBuilder.Build( ImportFormatCollection.GetFormat( formatId ) ).GetParserOptions();
			configure?.Invoke( options );
			var parserFactory = new ImportParserFactory( model.Configuration, model.Catalogs, connection, null, new NullDatabaseFileHandling(), server );
			var parser = parserFactory.CreateImportParser( sources.ToList(), options );
			return parser.ImportStep( new ImportContext( PathInformation.Root ), ImportRequestHints.Measurements, log );
		}

		public static IInputSource Text( string name, params string[] lines ) =>
			new MemoryInputSource( name, Encoding.UTF8.GetBytes( string.Join( "\r\n", lines ) + "\r\n" ) );

		public static IInputSource File( string sampleName ) => new FileInputSource( MachineImport.Sample( sampleName ), true );

		public static InspectionPlanBase Entity( DataImage image, string path ) =>
			image.InspectionPlan.SingleOrDefault( e => MachineImport.Name( e.Path ) == path );

		/// <summary>The measured value (K1) of the characteristic, or null when there is none.</summary>
		public static string Value( DataImage image, string path ) =>
			image.Measurements.SelectMany( m => m.Characteristics ).SingleOrDefault( c => MachineImport.Name( c.Path ) == path )?.Value?.GetAttributeValue( 1 );
	}
}
