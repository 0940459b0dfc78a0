using System;
using System.IO;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.Pipeline
{
	/// <summary>
	/// Grouping and detection as the start does it: InputGroupBuilder over all known formats, with the
	/// import view's error listener collecting what can't be imported.
	/// </summary>
	public class GroupingTests
	{
		[Theory]
		// Several formats in one call, multi-file formats grouped, the control file bound to its group by name.
		[InlineData( new[] { "Pipeline/gauge.act", "Prf/drawing.png", "Pipeline/plate.dummy", "WeldetroTransfer/pair.dfx", "Pipeline/notes.xyz",
				"Pipeline/gauge.nom", "Prf/drawing.prf", "Pipeline/plate.ctl", "WeldetroTransfer/pair.dfd" },
			new[] { "HolosAscii: gauge.act, gauge.nom", "Prf: drawing.prf, drawing.png", "TestDummy: plate.dummy + plate.ctl",
				"WeldetroTransfer: pair.dfd, pair.dfx", "unknown: notes.xyz" } )]
		// A half pair is imported alone (the view's listener doesn't wait for the other half).
		[InlineData( new[] { "Pipeline/gauge.nom" }, new[] { "HolosAscii: gauge.nom" } )]
		// A control file with an invalid entry drops its group; one without a group is reported as incomplete.
		[InlineData( new[] { "Pipeline/rim.dummy", "Pipeline/rim.ctl", "Pipeline/lone.ctl" },
			new[] { "control file error: rim.dummy", "incomplete: lone.ctl", "incomplete: plate-note.txt" } )]
		// A second control file of the same name, from another folder, is not bound.
		[InlineData( new[] { "Pipeline/plate.dummy", "Pipeline/plate.ctl", "Pipeline/Second/plate.ctl" },
			new[] { "TestDummy: plate.dummy + plate.ctl", "unknown: plate.ctl" } )]
		public void FilesFormTheirGroupsAndTheRestIsReported( string[] files, string[] expected )
		{
			var listener = new ImportViewModelErrorListener( new OfflineInspectionPlanModel( new NullQualityDatabaseFactory() ) );

			var groups = new InputGroupBuilder( listener ).Build( files.Select( file => new FileInputSource( Data( file ), true ) ) ).ToList();

			var found = groups.Select( group => group.ImportFormat.FormatIdentifier + ": " + string.Join( ", ", group.InputSources.Select( source => source.GetSourceName() ) )
					+ string.Concat( group.ControlFileDescriptors.Select( descriptor => " + " + descriptor.ControlFile.GetSourceName() ) ) )
				.Concat( listener.UnknownFormatSources.Select( source => "unknown: " + source.GetSourceName() ) )
				.Concat( listener.ControleFileErrorImports.Select( group => "control file error: " + string.Join( ", ", group.InputSources.Select( source => source.GetSourceName() ) ) ) )
				.Concat( listener.IncompleteSources.Select( source => "incomplete: " + source.GetSourceName() ) );
			Assert.Equal( expected.OrderBy( line => line ), found.OrderBy( line => line ) );
		}
	}
}
