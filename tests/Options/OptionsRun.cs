/*
 * Test double that sets up a new test server with the given parts, connects an InspectionPlanModel
 * to it, and serves as the settings error handler of its imports. Commit stores an options tree as
 * <Format>.ImportOptions raw data on a part. Import runs TestImport.Import with this object as
 * handler and returns the server paths below the target part. Every unreadable or unavailable
 * settings report is appended to SettingsErrors, which the tests then inspect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan.RawData;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.Options
{
	/// <summary>
	/// A model on a fresh stand-in server that imports through <see cref="TestImport"/> with options from the given
	/// factory, and records the settings errors the options resolution reports.
	/// </summary>
	internal sealed class OptionsRun : IImportSettingsErrorHandler
	{
		/// <summary>
		/// Messages in the order the handler received them; an unreadable report also carries its
		/// exception's message.
		/// </summary>
		public readonly List<string> SettingsErrors = new List<string>();
		public readonly InspectionPlanModel Model;
		/// <summary>
		/// Field initializers run before the constructor body, so the connection exists when the
		/// constructor creates the parts.
		/// </summary>
		public readonly DatabaseConnection Connection = new DatabaseConnection( TestImport.NewServer() );

		/// <param name="parts">parts ("Demo/Sub") the server holds before the model connects</param>
		public OptionsRun( params string[] parts )
		{
			// The parts are created over the REST service first, so the model already finds them
			// when it connects.
			var factory = new QualityDatabaseFactory();
			using( var database = factory.CreateQualityDatabase( Connection, EmptyLoginRequestHandler.Instance ) )
				database.DataServiceRest.CreateParts( parts.Select( part => new InspectionPlanPart { Path = TestImport.Part( part.Split( '/' ) ), Uuid = Guid.NewGuid() } ) ).Wait();
			Model = new InspectionPlanModel( factory );
			Model.Connect( Connection, EmptyLoginRequestHandler.Instance );
		}

		/// <summary>Stores the tree on the part as <c>&lt;Format&gt;.ImportOptions</c> raw data, as the settings dialog's commit does.</summary>
		public void Commit( PathInformation partPath, string formatId, JToken tree )
		{
			// The indexer looks the part up in the model; it must be one of the parts passed to
			// the constructor.
			var part = Model[ partPath ];
			// Looks for a raw data entry of the same file name on the part, so a second commit
			// writes through the existing entry.
			var rawDataInformation = Model.RawDataModel.GetRawDataInfoAsync( RawDataTargetEntity.CreateForPart( part.Uuid ), formatId + ".ImportOptions", false ).Result;
			// With no entry yet, a new one is described for the part, carrying the file name and
			// the options MIME type.
			if( rawDataInformation == null ) {
				rawDataInformation = new RawDataInformation( RawDataTargetEntity.CreateForPart( part.Uuid ), -1 ) {
					FileName = formatId + ".ImportOptions",
					MimeType = "application/x-zenlelio-piweb-importoptions"
				};
			}
			// The buffer location writes the tree as Options.json inside a zip, the file layout
			// the options loader reads.
			var bufferLocation = new BufferConfigurationLocation( null, new ZipStreamConverter( "Options.json", new TextJsonStreamConverter() ), null );
			// Storage with the upgrade handler writes the tree into the buffer; only after
			// SaveConfigurationTree does the buffer hold the bytes uploaded below.
			var storage = new ConfigurationStorage( new ImportOptionsUpgradeHandler() );
			storage.AddLocation( bufferLocation );
			storage.SaveConfigurationTree( tree );
			Model.RawDataModel.WriteRawDataAsync( new[] { RawDataHelper.CreateRawDataEntry( bufferLocation.Buffer, rawDataInformation ) } ).Wait();
		}

		/// <summary>Imports the files into the part and returns the paths of the parts and characteristics below it.</summary>
		public List<string> Import( PathInformation partPath, IImportOptionsSourceFactory factory, params string[] files )
		{
			// The discarded out value is not needed. Passing this routes every settings error of
			// the import into SettingsErrors.
			TestImport.Import( Model, partPath, factory, out _, files, this );
			return TestImport.ServerPaths( Model, partPath );
		}

		public void FlushImportSettingsVerifications() { }

		public void HandleImportSettingsUnreadableError( SealedInputGroup affectedInputGroup, string message, IImportSettingsLocation location, Exception ex = null )
		{
			// The exception's message follows a colon, which is why expected texts such as "...:
			// Unable to read parser options: " are matched as prefixes.
			SettingsErrors.Add( message + ( ex == null ? "" : ": " + ex.Message ) );
		}

		public void HandleImportSettingsUnavailable( SealedInputGroup affectedInputGroup, string message )
		{
			SettingsErrors.Add( message );
		}
	}
}
