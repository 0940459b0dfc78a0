/*
 * Reads the command-line options into a settings folder, a format filter and a server address,
 * then either opens the upload configuration dialog or runs an import. An import connects an
 * inspection plan model and groups the input files. It builds import descriptions from the part's
 * options and the built-in defaults, then takes a preview and prints the planned additions and
 * updates of each merging layer. It writes the import, then reads back every part, characteristic,
 * measurement, value and raw data file under the part path. Last it prints the listener's errors
 * and the upload logs. The exit code is 0 on success, 1 on import problems and 2 on a usage error
 * or an unknown format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Environment;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportLogging.Models;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Forms;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv;

namespace Zenlelio.WELVIREL.Qdb.Import.Host {
	/// <summary>
	/// The host program's part, against the stand-in server: "configure" shows the settings dialog,
	/// "import" runs an import as the import view does and prints what the server then holds.
	/// </summary>
	public static class Program {
		/// <summary>
		/// Printed to standard error, with exit code 2, when the remaining words match neither
		/// command.
		/// </summary>
		private const string Usage = "usage: ImportHost [--settings <folder>] [--format <id>] [--server <address>] import <partPath> <file>...\n"
			+ "       ImportHost [--settings <folder>] [--server <address>] configure [partPath]";

		/// <summary>
		/// The configure command opens a Windows Forms dialog, which needs a single-threaded
		/// apartment thread.
		/// </summary>
		[STAThread]
		public static int Main( string[] args ) {
			// Run takes the writer as a parameter, so its output can go to any TextWriter; Main
			// passes the console.
			return Run( args, Console.Out );
		}

		/// <summary>Runs a command; what it prints goes to output.</summary>
		public static int Run( string[] args, TextWriter output ) {
			var rest = new List<string>();
			string format = null, server = "memory://stand-in";
			// Options are recognised at any position, and each one takes the next word as its
			// value; a repeated option keeps its last value. An option given as the last word has
			// no value, so it stays in rest as a plain word. For example, "import --format x /A f"
			// gives format x and rest [import, /A, f].
			for( int i = 0; i < args.Length; i++ ) {
				// The settings folder is set globally at once, before the connection and factory
				// below are created.
				if( args[ i ] == "--settings" && i + 1 < args.Length ) Directories.SettingsBaseDirectory = args[ ++i ];
				else if( args[ i ] == "--format" && i + 1 < args.Length ) format = args[ ++i ];
				else if( args[ i ] == "--server" && i + 1 < args.Length ) server = args[ ++i ];
				else rest.Add( args[ i ] );
			}

			var connection = new DatabaseConnection( server );
			var factory = new QualityDatabaseFactory();
			// The import command needs at least one file: rest [import, /A, f1, f2] imports f1 and
			// f2 into part /A.
			if( rest.Count >= 3 && rest[ 0 ] == "import" )
				return Import( connection, factory, ParsePartPath( rest[ 1 ] ), rest.Skip( 2 ).ToList(), format, output );
			// The part path of configure is optional; without it the dialog gets null.
			if( rest.Count >= 1 && rest[ 0 ] == "configure" )
				return Configure( connection, factory, rest.Count > 1 ? ParsePartPath( rest[ 1 ] ) : null );

			Console.Error.WriteLine( Usage );
			return 2;
		}

		private static PathInformation ParsePartPath( string path ) {
			// Empty segments are dropped, so "/A//B/" and "A/B" both give the parts A then B, and
			// "/" gives a path with no elements; every element is typed as a part.
			return new PathInformation( path.Split( new[] { '/' }, StringSplitOptions.RemoveEmptyEntries ).Select( name => new PathElement( InspectionPlanEntity.Part, name ) ) );
		}

		private static int Configure( DatabaseConnection connection, IQualityDatabaseFactory factory, PathInformation partPath ) {
			// The command returns 0 whatever the dialog's result is.
			Application.EnableVisualStyles();
			using( var dialog = new UploadConfigurationDialog() ) {
				dialog.Initialize( new NullDatabaseFileHandling(), factory, partPath, connection );
				dialog.ShowDialog();
			}
			return 0;
		}

		/// <summary>
		/// Does what the import view does: groups the files, resolves their options (part, settings folders,
		/// built-in defaults), previews and writes.
		/// </summary>
		private static int Import( DatabaseConnection connection, IQualityDatabaseFactory factory, PathInformation partPath, List<string> files, string format, TextWriter output ) {
			var model = new InspectionPlanModel( factory );
			model.Connect( connection, EmptyLoginRequestHandler.Instance );

			var context = new ImportContext( partPath );
			var listener = new ImportViewModelErrorListener( model );
			var groupBuilder = new InputGroupBuilder( listener );
			// Without --format every known format is allowed; with it, grouping is limited to that
			// one format.
			if( format != null ) {
				var allowed = ImportFormatCollection.GetFormat( format );
				if( allowed == null ) {
					Console.Error.WriteLine( $"unknown format {format}; known: {string.Join( ", ", ImportFormatCollection.KnownFormats.Select( f => f.FormatIdentifier ) )}" );
					// An unknown identifier is rejected, listing the known ones, before any file
					// is read.
					return 2;
				}
				groupBuilder.AllowedFormats = new List<AbstractImportFormat> { allowed };
			}
			var groups = groupBuilder.Build( files.Select( file => new FileInputSource( file, true ) ) );

			// Options factories are added in this order: first the inspection plan model at the
			// part path, then the built-in defaults.
			var optionsFactories = new HierarchicImportOptionsSourceFactory();
			optionsFactories.AddFactory( new InspectionPlanModelImportOptionsSourceFactory( partPath, model ) );
			optionsFactories.AddFactory( new HierarchicDefaultImportOptionsSourceFactory() );
			var descriptions = ImportDescriptionHelper.BuildDescriptions( groups, optionsFactories, listener );

			// The CSV settings the settings dialogs use when the host gives none.
			var csvSettings = new CsvSettings { SolnedorCsvImporterDialect = SolnedorCsvImporterDialect.RalvaLio, MirrorSolnedorCharacteristics = true, NotMirrorableSolnedorChars = new string[0] };
			var parserFactory = new ImportParserFactory( model.Configuration, model.Catalogs, model.Connection, csvSettings, new NullDatabaseFileHandling(), model.QualityDatabaseFactory );
			using( var importer = new SourceGroupImporter( model, context, parserFactory, descriptions, listener, listener ) ) {
				var preview = importer.GetPreview();
				// The logs are copied now because disposing the importer clears them. Without a
				// preview the list is empty and nothing is written, but the server contents and
				// the listener's errors are still printed.
				var logs = preview?.UploadLogs.ToList() ?? new List<UploadLogInformation>();
				if( preview != null ) {
					// One merging model per group, each on the one before: each link answers for its own group.
					var links = new List<MergingInspectionPlanModel>();
					// The walk starts at the newest layer and follows BaseModel until the base is
					// not a merging model. Inserting at the front reverses the order: C on B on A
					// gives [A, B, C], so the first group prints first.
					for( var link = preview.InspectionPlan; link != null; link = link.BaseModel as MergingInspectionPlanModel )
						links.Insert( 0, link );
					foreach( var link in links ) {
						foreach( var entity in link.GetItemsToAdd( EnumerationMode.Recursive ) )
							output.WriteLine( $"preview add {Format( entity.Path )}" );
						foreach( var entity in link.GetItemsToUpdate( EnumerationMode.Recursive ) )
							output.WriteLine( $"preview update {Format( entity.Path )}" );
					}
					output.WriteLine( $"preview {preview.Measurements.Count} measurements" );
					// The write happens only after the whole preview has been printed.
					importer.WriteImport();
				}

				// Printed before the importer is disposed: disposing clears the import logs.
				PrintServer( connection, factory, partPath, output );
				return PrintLog( logs, listener, output ) ? 0 : 1;
			}
		}

		private static void PrintServer( DatabaseConnection connection, IQualityDatabaseFactory factory, PathInformation partPath, TextWriter output ) {
			// A separate database is opened through the factory, so what is printed is read back
			// from the server, not taken from the model.
			using( var database = factory.CreateQualityDatabase( connection, EmptyLoginRequestHandler.Instance ) ) {
				var rest = database.DataServiceRest;
				// Parts at any depth below the part path, sorted by their printed path so the
				// output order is stable.
				var parts = rest.GetParts( partPath, null, ushort.MaxValue ).Result.OrderBy( p => Format( p.Path ) ).ToList();
				output.WriteLine( "part /" );
				// The root's raw data is listed under the empty GUID as the part target.
				PrintRawData( database, RawDataTargetEntity.CreateForPart( Guid.Empty ), "  ", output );
				// The root part is skipped here because it was already printed as "part /".
				foreach( var part in parts.Where( part => !part.Path.IsRoot ) ) {
					output.WriteLine( $"part {Format( part.Path )}{FormatAttributes( part.Attributes )}" );
					PrintRawData( database, RawDataTargetEntity.CreateForPart( part.Uuid ), "  ", output );
					foreach( var characteristic in rest.GetCharacteristics( part.Path, ushort.MaxValue ).Result.OrderBy( c => Format( c.Path ) ) ) {
						output.WriteLine( $"characteristic {Format( characteristic.Path )}{FormatAttributes( characteristic.Attributes )}" );
						PrintRawData( database, new RawDataTargetEntity( RawDataEntity.Characteristic, characteristic.Uuid.ToString() ), "  ", output );
					}
				}
				foreach( var measurement in rest.GetMeasurementValues( partPath, null, true ).Result ) {
					// The measurement's part is looked up among the parts fetched above; if none
					// matches, Format(null) prints an empty path.
					output.WriteLine( $"measurement {Format( parts.FirstOrDefault( p => p.Uuid == measurement.PartUuid )?.Path )}{FormatAttributes( measurement.Attributes )}" );
					PrintRawData( database, RawDataTargetEntity.CreateForMeasurement( measurement.Uuid ), "  ", output );
					foreach( var value in measurement.Characteristics ?? Enumerable.Empty<DataCharacteristic>() ) {
						output.WriteLine( $"  value {Format( value.Path )}{FormatAttributes( value.Value?.Attributes )}" );
						// Value raw data is addressed by the measurement and characteristic UUIDs
						// and indented one level deeper.
						PrintRawData( database, RawDataTargetEntity.CreateForValue( measurement.Uuid, value.Uuid ), "    ", output );
					}
				}
			}
		}

		private static void PrintRawData( IQualityDatabase database, RawDataTargetEntity target, string indent, TextWriter output ) {
			// Sorted by file name for stable output.
			foreach( var information in database.RawDataServiceRest.ListRawData( target.Entity, new[] { target.Uuid } ).Result.OrderBy( i => i.FileName ) )
				output.WriteLine( $"{indent}raw data {information.FileName} ({information.Size} bytes)" );
		}

		private static bool PrintLog( IEnumerable<UploadLogInformation> logs, ImportViewModelErrorListener listener, TextWriter output ) {
			bool success = true;
			// Each listener category becomes a (source, text) pair; detection errors are reported
			// as "unknown format", the same as unknown-format sources.
			var problems = listener.UnknownFormatSources.Concat( listener.DetectionErrorSources ).Select( source => (source.GetSourceFullName(), "unknown format") )
				.Concat( listener.IncompleteSources.Select( source => (source.GetSourceFullName(), "incomplete") ) )
				.Concat( listener.ReservationErrorSources.Select( source => (source.GetSourceFullName(), "unavailable") ) )
				.Concat( listener.ControleFileErrorImports.Select( group => (group.InputSources.ListInputFiles(), "invalid control file") ) )
				.Concat( listener.BadSettingsVersion.Select( group => (group.InputSources.ListInputFiles(), "import settings of a newer version") ) )
				.Concat( listener.UnavailableSettings.Select( group => (group.InputSources.ListInputFiles(), "import settings unavailable") ) )
				.Concat( listener.UnreadableSettings.Select( g => (g.Group.InputSources.ListInputFiles(), $"import settings unreadable: {g.SettingsLocation?.GetLocationDescription()}") ) )
				.Concat( listener.FailedLogWriteGroups.Select( group => (group.InputSources.ListInputFiles(), "upload log not written") ) );
			// Any reported problem or aborted import marks the run as failed.
			foreach( var (source, problem) in problems ) {
				output.WriteLine( $"log Error {source}: {problem}" );
				success = false;
			}
			foreach( var aborted in listener.AbortedImports ) {
				output.WriteLine( $"log Error {aborted.ImportDescription.InputGroup.InputSources.ListInputFiles()}: {aborted.Reason}" );
				success = false;
			}
			foreach( var log in logs ) {
				var files = string.Join( "; ", log.SourceFilenames ?? Enumerable.Empty<string>() );
				// The status is shown as Aborted when the listener holds an aborted import whose
				// description equals this log's description (compared with ==).
				var aborted = listener.AbortedImports.Any( a => a.ImportDescription == log.ImportDescription );
				output.WriteLine( $"log {( aborted ? "Aborted" : log.Status.ToString() )} {files}" );
				foreach( var importLog in log.ImportLogs.Values ) {
					foreach( var entry in importLog.LogEntries )
						output.WriteLine( $"log {importLog.ImportLogType} {entry.State} {files}{( entry.Line.HasValue ? $"({entry.Line})" : "" )}: {entry.Message.TrimEnd().Replace( Environment.NewLine, Environment.NewLine + "    " )}" );
					// A log at Error or above in the enum's order fails the run; lower states are
					// printed only.
					if( importLog.LogState >= LogState.Error ) success = false;
				}
			}
			// An internal error in the listener also fails the run, even when no log says so.
			return success && !listener.HasInternalError;
		}

		private static string Format( PathInformation path ) {
			// Null gives an empty string, and a path with no elements gives "/".
			return path == null ? "" : "/" + string.Join( "/", path.Select( e => e.Value ) );
		}

		private static string FormatAttributes( IEnumerable<Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute> attributes ) {
			// Each attribute prints as " [key]=value"; null attributes print nothing.
			return attributes == null ? "" : string.Concat( attributes.Select( a => $" [{a.Key}]={a.Value}" ) );
		}
	}
}
