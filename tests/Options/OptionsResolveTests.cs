using System;
using System.IO;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Common.Environment;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.Options
{
	/// <summary>
	/// The options of an import come from the first of: the target part and its parents on the server, the
	/// user, all-users and global settings folders, the built-in defaults.
	/// </summary>
	public class OptionsResolveTests
	{
		private static readonly object _DirectoriesLock = new object();

		/// <summary>
		/// The chain the host builds (part factory, then the factories HierarchicDefaultImportOptionsSourceFactory lists),
		/// with the settings folders under a folder of this test.
		/// </summary>
		private static IImportOptionsSourceFactory Chain( OptionsRun run, string partPath, string settingsBase )
		{
			// HierarchicDefaultImportOptionsSourceFactory fixes its folders once; it is initialized before the
			// base folder is pointed elsewhere for the scoped factories made here.
			HierarchicDefaultImportOptionsSourceFactory.Build( ImportFormatCollection.GetFormat( "Txt" ) );
			var chain = new HierarchicImportOptionsSourceFactory();
			chain.AddFactory( new InspectionPlanModelImportOptionsSourceFactory( Part( partPath.Split( '/' ) ), run.Model ) );
			lock( _DirectoriesLock ) {
				var previous = Directories.SettingsBaseDirectory;
				Directories.SettingsBaseDirectory = settingsBase;
				chain.AddFactory( new FolderImportOptionsSourceFactory( EnumSettingDirs.UserDefault ) );
				chain.AddFactory( new FolderImportOptionsSourceFactory( EnumSettingDirs.SystemDefault ) );
				chain.AddFactory( new FolderImportOptionsSourceFactory( EnumSettingDirs.DistributedDefault ) );
				Directories.SettingsBaseDirectory = previous;
			}
			chain.AddFactory( new CompiledInImportOptionsSourceFactory() );
			return chain;
		}

		private static void Store( string settingsBase, string scope, string rule )
		{
			SaveFile( Path.Combine( settingsBase, scope, "ImportOptions", "Txt.ImportOptions" ), Tree( TxtOptions( scope, rule ) ) );
		}

		[IomapFact]
		public void AnOptionsFileInTheUserFolderChangesTheImport()
		{
			// The README's example: Data/Options/settings/User/ImportOptions/Txt.ImportOptions holds txt-1.0.json,
			// a path rule stored at version 1.0.
			var run = new OptionsRun( "Demo" );

			var paths = run.Import( Part( "Demo" ), Chain( run, "Demo", Path.GetDirectoryName( Data( "Options", "settings/User" ) ) ), Data( "Options", "part.txt" ) );

			Assert.Equal( new[] { "/Demo", "/Demo/Lot-A", "/Demo/Lot-A/C1", "/Demo/Lot-A/C1/C1.X", "/Demo/Lot-A/C1/C1.Y" }, paths );
		}

		[IomapTheory]
		[InlineData( "User,AllUsers,Global", "", "/Demo/User/C1" )]
		[InlineData( "AllUsers,Global", "", "/Demo/AllUsers/C1" )]
		[InlineData( "Global", "", "/Demo/Global/C1" )]
		[InlineData( "", "", "/Demo/C1" )]
		[InlineData( "User", "Demo", "/Demo/Sub/OnDemo/C1" )]
		[InlineData( "User", "Demo,Demo/Sub", "/Demo/Sub/OnSub/C1" )]
		public void TheFirstSourceInTheChainWins( string folders, string parts, string expected )
		{
			var settingsBase = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );
			foreach( var scope in folders.Split( new[] { ',' }, StringSplitOptions.RemoveEmptyEntries ) )
				Store( settingsBase, scope, scope );
			var run = new OptionsRun( "Demo", "Demo/Sub" );
			foreach( var part in parts.Split( new[] { ',' }, StringSplitOptions.RemoveEmptyEntries ) )
				run.Commit( Part( part.Split( '/' ) ), "Txt", Tree( TxtOptions( part, part == "Demo" ? "OnDemo" : "OnSub" ) ) );
			var target = parts == "" ? "Demo" : "Demo/Sub";

			var paths = run.Import( Part( target.Split( '/' ) ), Chain( run, target, settingsBase ), Data( "Options", "part.txt" ) );

			Assert.Contains( expected, paths );
			if( Directory.Exists( settingsBase ) )
				Directory.Delete( settingsBase, true );
		}
	}
}
