using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.Options
{
	/// <summary>
	/// Runs an import as the host does (groups, options from the given factory, preview, write) against a
	/// fresh stand-in server, and records the settings errors the options resolution reports.
	/// </summary>
	internal sealed class OptionsRun : IImportSettingsErrorHandler
	{
		public readonly List<string> SettingsErrors = new List<string>();
		public readonly List<string> Log = new List<string>();
		public readonly InspectionPlanModel Model;
		public readonly DatabaseConnection Connection = new DatabaseConnection( "memory://" + Guid.NewGuid() );

		/// <param name="parts">parts ("Demo/Sub") the server holds before the model connects</param>
		public OptionsRun( params string[] parts )
		{
			var factory = new QualityDatabaseFactory();
			using( var database = factory.CreateQualityDatabase( Connection, EmptyLoginRequestHandler.Instance ) )
				database.DataServiceRest.CreateParts( parts.Select( part => new InspectionPlanPart { Path = Part( part.Split( '/' ) ), Uuid = Guid.NewGuid() } ) ).Wait();
			Model = new InspectionPlanModel( factory );
			Model.Connect( Connection, EmptyLoginRequestHandler.Instance );
		}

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

		public static JToken Tree( ImportOptionsBase options )
		{
			return new ImportOptionsSource( new FormatDefaultImportSettingsLocation(), options ).CopyTree();
		}

		/// <summary>Writes the tree as an options file, as the settings dialog's save does: a zip holding Options.json.</summary>
		public static string SaveFile( string fileName, JToken tree )
		{
			Directory.CreateDirectory( Path.GetDirectoryName( fileName ) );
			var storage = new ConfigurationStorage( new ImportOptionsUpgradeHandler() );
			storage.AddLocation( new FileConfigurationLocation( fileName, new ZipStreamConverter( "Options.json", new TextJsonStreamConverter() ) ) );
			storage.SaveConfigurationTree( tree );
			return fileName;
		}

		/// <summary>Stores the tree on the part as <c>&lt;Format&gt;.ImportOptions</c> raw data, as the settings dialog's commit does.</summary>
		public void Commit( PathInformation partPath, string formatId, JToken tree )
		{
			var part = Model[ partPath ];
			var rawDataInformation = Model.RawDataModel.GetRawDataInfoAsync( RawDataTargetEntity.CreateForPart( part.Uuid ), formatId + ".ImportOptions", false ).Result;
			if( rawDataInformation == null ) {
				rawDataInformation = new RawDataInformation( RawDataTargetEntity.CreateForPart( part.Uuid ), -1 ) {
					FileName = formatId + ".ImportOptions",
					MimeType = "application/x-zenlelio-piweb-importoptions"
				};
			}
			var bufferLocation = new BufferConfigurationLocation( null, new ZipStreamConverter( "Options.json", new TextJsonStreamConverter() ), null );
			var storage = new ConfigurationStorage( new ImportOptionsUpgradeHandler() );
			storage.AddLocation( bufferLocation );
			storage.SaveConfigurationTree( tree );
			Model.RawDataModel.WriteRawDataAsync( new[] { RawDataHelper.CreateRawDataEntry( bufferLocation.Buffer, rawDataInformation ) } ).Wait();
		}

		public static string Data( string file )
		{
			return Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data", "Options", file );
		}

		public static PathInformation Part( params string[] names )
		{
			return new PathInformation( names.Select( name => new PathElement( InspectionPlanEntity.Part, name ) ) );
		}

		/// <summary>The chain the host and the import view use: options on the part and its parents, then the settings folders and built-in defaults.</summary>
		public IImportOptionsSourceFactory HostChain( PathInformation partPath )
		{
			var factory = new HierarchicImportOptionsSourceFactory();
			factory.AddFactory( new InspectionPlanModelImportOptionsSourceFactory( partPath, Model ) );
			factory.AddFactory( new HierarchicDefaultImportOptionsSourceFactory() );
			return factory;
		}

		public List<ImportDescription> Describe( IImportOptionsSourceFactory factory, params string[] files )
		{
			var listener = new ImportViewModelErrorListener( Model );
			var groups = new InputGroupBuilder( listener ).Build( files.Select( file => new FileInputSource( file, true ) ) );
			return ImportDescriptionHelper.BuildDescriptions( groups, factory, this );
		}

		/// <summary>Imports the files into the part and returns the paths of the parts and characteristics below it.</summary>
		public List<string> Import( PathInformation partPath, IImportOptionsSourceFactory factory, params string[] files )
		{
			var descriptions = Describe( factory, files );
			var listener = new ImportViewModelErrorListener( Model );
			var parserFactory = new ImportParserFactory( Model.Configuration, Model.Catalogs, Model.Connection, null, new NullDatabaseFileHandling(), Model.QualityDatabaseFactory );
			using( var importer = new SourceGroupImporter( Model, new ImportContext( partPath ), parserFactory, descriptions, listener, listener ) ) {
				var preview = importer.GetPreview();
				if( preview != null ) {
					Log.AddRange( preview.UploadLogs.SelectMany( log => log.ImportLogs.Values ).SelectMany( log => log.LogEntries ).Select( entry => entry.State + " " + entry.Message ) );
					importer.WriteImport();
				}
			}
			return ServerPaths( partPath );
		}

		public List<string> ServerPaths( PathInformation partPath )
		{
			using( var database = Model.QualityDatabaseFactory.CreateQualityDatabase( Connection, EmptyLoginRequestHandler.Instance ) ) {
				var rest = database.DataServiceRest;
				// The server gives the characteristics of one part per call.
				var parts = rest.GetParts( partPath, null, ushort.MaxValue ).Result.Select( p => p.Path ).ToList();
				return parts.Concat( parts.SelectMany( part => rest.GetCharacteristics( part ).Result.Select( c => c.Path ) ) )
					.Select( path => "/" + string.Join( "/", path.Select( e => e.Value ) ) ).OrderBy( p => p ).ToList();
			}
		}

		public void FlushImportSettingsVerifications() { }

		public void HandleImportSettingsUnreadableError( SealedInputGroup affectedInputGroup, string message, IImportSettingsLocation location, Exception ex = null )
		{
			SettingsErrors.Add( message + ( ex == null ? "" : ": " + ex.Message ) );
		}

		public void HandleImportSettingsUnavailable( SealedInputGroup affectedInputGroup, string message )
		{
			SettingsErrors.Add( message );
		}
	}
}
