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

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.PostProcessing
{
	/// <summary>
	/// Parses the post-processing sample with the Txt format as the import does (built-in options changed by the test,
	/// the parser from ImportParserFactory, a fresh stand-in server), to /Demo.
	/// </summary>
	internal static class TxtRun
	{
		public static string Data( string file ) => Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data", "PostProcessing", file );

		public static DataImage Parse( Action<TxtParserOptions> change, ImportLog log, string file = "bracket.txt" ) => Parse( "Txt", change, log, file );

		/// <summary>Parses the file with the format's built-in options changed by <paramref name="change"/>; <paramref name="server"/>
		/// (the stand-in server's address) lets a test put parts there first.</summary>
		public static DataImage Parse<TOptions>( string format, Action<TOptions> change, ImportLog log, string file, string server = null ) where TOptions : ParserOptionsBase
		{
			var model = new InspectionPlanModel( new QualityDatabaseFactory() );
			model.Connect( new DatabaseConnection( server ?? "memory://" + Guid.NewGuid() ), EmptyLoginRequestHandler.Instance );
			var options = (TOptions)DefaultImportOptionsBuilder.Build( ImportFormatCollection.GetFormat( format ) ).GetParserOptions();
			change( options );
			var factory = new ImportParserFactory( model.Configuration, model.Catalogs, model.Connection, null, new NullDatabaseFileHandling(), model.QualityDatabaseFactory );
			var parser = factory.CreateImportParser( file.Split( ',' ).Select( f => (IInputSource)new FileInputSource( Data( f ), true ) ).ToList(), options );
			return parser.ImportStep( new ImportContext( new PathInformation( new[] { new PathElement( InspectionPlanEntity.Part, "Demo" ) } ) ), ImportRequestHints.Measurements | ImportRequestHints.RawData, log );
		}

		public static string Name( InspectionPlanBase entity ) => "/" + string.Join( "/", entity.Path.Select( e => e.Value ) );

		public static List<string> Paths( DataImage image ) => image.InspectionPlan.Parts.Cast<InspectionPlanBase>().Concat( image.InspectionPlan.Characteristics ).Select( Name ).OrderBy( p => p ).ToList();

		public static List<string> Messages( ImportLog log ) => log.LogEntries.Select( entry => entry.State + " " + entry.Message ).ToList();
	}
}
