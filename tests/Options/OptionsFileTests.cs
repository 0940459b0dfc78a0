/*
 * Checks that options written to a temporary .ImportOptions file are read back by
 * FileImportOptionsSourceFactory, both directly and as the option source of an OptionsRun import.
 * A valid file keeps its version, comment and path rule and builds the expected parts. One
 * property overwritten to a value the program rejects, or a file that is missing or unreadable,
 * must leave exactly one settings error. The error's beginning is compared, with {0} filled by the
 * path of the imported data file.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.Options
{
	/// <summary>
	/// Options saved as a file (a zip holding Options.json) load back through ImportOptionsSource with their
	/// version and format checks; a file the program can't use is refused with the code's message.
	/// </summary>
	public class OptionsFileTests
	{
		/// <summary>
		/// Only builds a unique path; the file is not created here.
		/// </summary>
		private static string TempFile()
		{
			return Path.Combine( Path.GetTempPath(), Guid.NewGuid() + ".ImportOptions" );
		}

		[Fact]
		public void SavedOptionsLoadBackAndImport()
		{
			var file = SaveFile( TempFile(), Tree( TxtOptions( "lot rule", "Lot7" ) ) );

			var source = FileImportOptionsSourceFactory.Create( file );
			var run = new OptionsRun();
			var paths = run.Import( Part( "Demo" ), new FileImportOptionsSourceFactory( file ), Data( "Options", "part.txt" ) );

			Assert.True( source.IsValidConfiguration() );
			// A freshly saved tree reports the current version 7.0.6.0.
			Assert.Equal( "7.0.6.0", source.GetConfigurationVersion().ToString() );
			Assert.Equal( "lot rule", source.GetComment() );
			// CopyImportOptions returns the options typed only by their base, so the cast reaches
			// the Txt parser options. The last path rule carries the value given to TxtOptions.
			Assert.Equal( "Lot7", ( (ImportOptions<TxtParserOptions>)source.CopyImportOptions() ).ParserOptions.PathRuleFragment.Rules.Last().Value );
			Assert.Equal( new[] { "/Demo", "/Demo/Lot7", "/Demo/Lot7/C1", "/Demo/Lot7/C1/C1.X", "/Demo/Lot7/C1/C1.Y" }, paths );
			File.Delete( file );
		}

		/// <summary>
		/// The expected text is a prefix, because OptionsRun appends the exception message after a
		/// colon; {0} becomes the path of the data file being imported.
		/// </summary>
		[Theory]
		[InlineData( "ImportFormat", "'Dmo'", "Unexpected format " )]
		[InlineData( "Version", "'8.0.0.0'", "Invalid version of import settings for import of {0}: Expected version 7.0.x.x or lower but found version 8.0.0.0" )]
		[InlineData( "ImportFormat", "'LegacyServiceImport'", "Cannot read import options for import of {0}: Import format 'LegacyServiceImport' is no longer supported." )]
		[InlineData( "ImportFormat", "'Nope'", "Cannot read import options for import of {0}: Unknown format identifier: Nope" )]
		[InlineData( "ImportFormat", "{ }", "Cannot read import options for import of {0}: Cannot read format identifier (entry structure is corrupted)." )]
		[InlineData( "Version", "'4.0'", "Could not load import options for import of {0}: Unable to read parser options: " )]
		public void AFileTheImportCannotUseIsRefusedWithItsReason( string property, string value, string message )
		{
			var tree = Tree( TxtOptions( "refused", "Lot7" ) );
			// JToken.Parse lets the replacement be a string or an object, such as the "{ }" that
			// makes the format entry unreadable.
			tree[ property ] = JToken.Parse( value );
			var file = SaveFile( TempFile(), tree );
			var run = new OptionsRun();

			var paths = run.Import( Part( "Demo" ), new FileImportOptionsSourceFactory( file ), Data( "Options", "part.txt" ) );

			// Once the options are refused, the import builds no path at all, not even /Demo.
			Assert.Empty( paths );
			Assert.StartsWith( string.Format( message, Data( "Options", "part.txt" ) ), Assert.Single( run.SettingsErrors ) );
			File.Delete( file );
		}

		/// <summary>
		/// A null content writes no file at all; "not a zip" writes text that is not a zip archive.
		/// </summary>
		[Theory]
		[InlineData( null, "Could not load import options for import of {0}: The configuration file does not exist: " )]
		[InlineData( "not a zip", "Could not load import options for import of {0}: Unable to read parser options: " )]
		public void AFileThatCannotBeReadIsReported( string content, string message )
		{
			var file = TempFile();
			if( content != null )
				File.WriteAllText( file, content );
			var run = new OptionsRun();

			run.Import( Part( "Demo" ), new FileImportOptionsSourceFactory( file ), Data( "Options", "part.txt" ) );

			Assert.StartsWith( string.Format( message, Data( "Options", "part.txt" ) ), Assert.Single( run.SettingsErrors ) );
			File.Delete( file );
		}
	}
}
