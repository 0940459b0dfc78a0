using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataService.Rest;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Models;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.PostProcessing
{
	/// <summary>
	/// Runs an import as the host does (InputGroupBuilder, ImportDescriptionHelper, SourceGroupImporter preview and write)
	/// into a stand-in server, with the format's built-in options changed by the test.
	/// </summary>
	internal static class PipelineRun
	{
		private sealed class ChangedDefaults : IImportOptionsSourceFactory
		{
			public Action<ImportOptionsBase> Change;

			public ImportOptionsSource CreateImportOptionsSource( AbstractImportFormat importFormat )
			{
				var options = DefaultImportOptionsBuilder.Build( importFormat );
				Change( options );
				return new ImportOptionsSource( new FileSystemImportSettingsLocation( importFormat.FormatIdentifier + ".ImportOptions" ), options );
			}
		}

		/// <summary>Imports the files to /Demo and gives the entries of the import logs ("state message"), taken before the
		/// importer is disposed (which clears them).</summary>
		public static List<string> Import( string server, Action<ImportOptionsBase> change, params string[] files ) => Import( server, change, null, files );

		/// <summary>As <see cref="Import(string, Action{ImportOptionsBase}, string[])"/>, with the default attributes the host hands
		/// the import context.</summary>
		public static List<string> Import( string server, Action<ImportOptionsBase> change, Dictionary<ushort, object> defaultAttributes, params string[] files )
		{
			var model = new InspectionPlanModel( new QualityDatabaseFactory() );
			model.Connect( new DatabaseConnection( server ), EmptyLoginRequestHandler.Instance );
			var partPath = new PathInformation( new[] { new PathElement( InspectionPlanEntity.Part, "Demo" ) } );
			var listener = new ImportViewModelErrorListener( model );
			var groups = new InputGroupBuilder( listener ).Build( files.Select( file => new FileInputSource( TxtRun.Data( file ), true ) ) );
			var descriptions = ImportDescriptionHelper.BuildDescriptions( groups, new ChangedDefaults { Change = change }, listener );
			var parserFactory = new ImportParserFactory( model.Configuration, model.Catalogs, model.Connection, null, new NullDatabaseFileHandling(), model.QualityDatabaseFactory );
			using( var importer = new SourceGroupImporter( model, defaultAttributes == null ? new ImportContext( partPath ) : new ImportContext( partPath, defaultAttributes ), parserFactory, descriptions, listener, listener ) )
			{
				var preview = importer.GetPreview();
				importer.WriteImport();
				return preview.UploadLogs.SelectMany( l => l.ImportLogs.Values ).SelectMany( l => l.LogEntries ).Select( e => e.State + " " + e.Message ).ToList();
			}
		}

		public static string NewServer() => "memory://" + Guid.NewGuid();

		/// <summary>A stand-in server that holds the part /Demo/Bracket/Left with the feature P1 (its K2342 "Old") and P1.X below it.</summary>
		public static string ServerWithP1()
		{
			var server = NewServer();
			var left = new PathInformation( new[] { "Demo", "Bracket", "Left" }.Select( n => new PathElement( InspectionPlanEntity.Part, n ) ) );
			var p1 = left + new PathInformation( new PathElement( InspectionPlanEntity.Feature, "P1" ) );
			StandInServer.Get( server ).CreateParts( Enumerable.Range( 1, 3 ).Select( n => new InspectionPlanPart { Path = new PathInformation( left.Take( n ) ) } ) ).Wait();
			StandInServer.Get( server ).CreateCharacteristics( new[] {
				new InspectionPlanCharacteristic { Path = p1, Attributes = new[] { new Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute( 2342, "Old" ) } },
				new InspectionPlanCharacteristic { Path = p1 + new PathInformation( new PathElement( InspectionPlanEntity.Feature, "P1.X" ) ) }
			} ).Wait();
			return server;
		}

		/// <summary>A stand-in server whose measurement attribute K10 (the tool) is a catalog "Tools" holding "Drill".</summary>
		public static string ServerWithToolCatalog( Guid catalog )
		{
			var server = StandInServer.Get( NewServer() );
			server.CreateAttributeDefinitions( Entity.Catalog, new[] { new AttributeDefinition( 4092, "Name", AttributeType.AlphaNumeric, 255 ) } ).Wait();
			server.CreateCatalogs( new[] { new Catalog { Uuid = catalog, Name = "Tools", ValidAttributes = new ushort[] { 4092 }, CatalogEntries = new[] {
				new CatalogEntry { Key = 1, Attributes = new[] { new Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute( 4092, "Drill" ) } } } } } ).Wait();
			server.DeleteAttributeDefinitions( Entity.Measurement, new ushort[] { 10 } ).Wait();
			server.CreateAttributeDefinitions( Entity.Measurement, new[] { new CatalogAttributeDefinition( 10, "Tool", catalog ) } ).Wait();
			return server.ServiceAddress;
		}

		public static InspectionPlanBase Characteristic( string server, string path ) =>
			StandInServer.Get( server ).GetParts( null, null, ushort.MaxValue ).Result
				.SelectMany( p => StandInServer.Get( server ).GetCharacteristics( p.Path, ushort.MaxValue ).Result ).SingleOrDefault( c => TxtRun.Name( c ) == path );

		public static List<string> Characteristics( string server ) =>
			StandInServer.Get( server ).GetParts( null, null, ushort.MaxValue ).Result
				.SelectMany( p => StandInServer.Get( server ).GetCharacteristics( p.Path, ushort.MaxValue ).Result ).Select( c => TxtRun.Name( c ) ).OrderBy( p => p ).ToList();

		public static InspectionPlanBase Part( string server, string path ) =>
			StandInServer.Get( server ).GetParts( null, null, ushort.MaxValue ).Result.Single( p => TxtRun.Name( p ) == path );

		public static List<DataMeasurement> Measurements( string server ) =>
			StandInServer.Get( server ).GetMeasurementValues( null, null, true ).Result.ToList();
	}
}
