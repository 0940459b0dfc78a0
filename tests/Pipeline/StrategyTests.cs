/*
 * Drives SourceGroupImporter end to end over sample files. Descriptions come from
 * InputGroupBuilder and a factory chain holding only the default factory, and the importer runs
 * GetPreview before WriteImport. A CallbackImportStrategy records each finished description's
 * flags. The first test answers every load error with the row's instruction and counts the
 * characteristics left in the model; the second changes the strategy's answer only once writing
 * has begun.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zenlelio.WELVIREL.NGPS;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Connection.Models;
using Zenlelio.WELVIREL.PiWeb.Connection.Models.Login.RequestHandlers;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;
using static Zenlelio.WELVIREL.Qdb.Import.Tests.TestImport;

namespace Zenlelio.WELVIREL.Qdb.Import.Tests.Pipeline
{
	/// <summary>
	/// When one description fails to load, the import strategy decides: ignore it and import the others,
	/// or abort, so that nothing more is written.
	/// </summary>
	public class StrategyTests
	{
		/// <summary>
		/// With IgnoreDescription the good file still imports its four characteristics; with Abort
		/// it ends with no flags set and nothing is written.
		/// </summary>
		[Theory]
		[InlineData( ImportErrorResumeInstruction.IgnoreDescription, "broken.qdb: CausedFailure, plate.dummy: Success", 4 )]
		[InlineData( ImportErrorResumeInstruction.Abort, "broken.qdb: CausedFailure, plate.dummy: AllUnset", 0 )]
		public void TheStrategyDecidesWhetherTheOtherFilesImport( ImportErrorResumeInstruction instruction, string results, int characteristics )
		{
			var model = Connect();
			var finished = new List<string>();
			// Each finish is recorded as "source name: flags", which needs every description to
			// hold exactly one input source, since Single() throws otherwise.
			var strategy = new CallbackImportStrategy
			{
				DecideImportErrorContinuationEvent = ( state, ex ) => instruction,
				FinishedImportDescriptionEvent = ( state, flags ) => finished.Add( state.ImportDescription.InputGroup.InputSources.Single().GetSourceName() + ": " + flags )
			};
			var files = new[] { "broken.qdb", "plate.dummy" }.Select( file => new FileInputSource( Data( "Pipeline", file ), true ) );
			var factories = new HierarchicImportOptionsSourceFactory();
			factories.AddFactory( new HierarchicDefaultImportOptionsSourceFactory() );
			var descriptions = ImportDescriptionHelper.BuildDescriptions( new InputGroupBuilder().Build( files ), factories, null );
			var parserFactory = ParserFactory( model );

			using( var importer = new SourceGroupImporter( model, new ImportContext( PathInformation.Root ), parserFactory, descriptions, strategy ) )
			{
				if( importer.GetPreview() != null )
					importer.WriteImport();
			}

			// Finish lines are sorted before joining, so the check does not depend on which
			// description finishes first; "broken.qdb" sorts ahead of "plate.dummy".
			Assert.Equal( results, string.Join( ", ", finished.OrderBy( line => line ) ) );
			Assert.Equal( characteristics, model.EnumerateDescendants( PathInformation.Root ).Count( entity => entity.Type == InspectionPlanEntity.Characteristic ) );
		}

		[Theory]
		[InlineData( 1 )]	// the write loop's first check
		[InlineData( 2 )]	// the check after loading the control file's raw data
		public void ADescriptionTheStrategyIgnoresWhileWritingIsFinishedOnce( int ignoreFromCheck )
		{
			var model = Connect();
			var finished = new List<string>();
			// Until writing is set, the event answers Resume, so the preview loads untouched and
			// only the checks made during WriteImport are counted.
			var writing = false;
			var checks = 0;
			var strategy = new CallbackImportStrategy
			{
				UnknownFormatSourceEvent = state =>
				{
					if( !writing )
						return ImportValidationResult.Resume;
					// The cap turns an endless write loop into a failed test instead of a hang.
					if( ++checks > 20 )
						throw new InvalidOperationException( "the write loop does not end" );
					// Row 1 ignores from the very first check; row 2 resumes once and ignores from
					// the second check on.
					return checks >= ignoreFromCheck ? ImportValidationResult.IgnoreDescription : ImportValidationResult.Resume;
				},
				FinishedImportDescriptionEvent = ( state, flags ) => finished.Add( flags.ToString() )
			};
			var files = new[] { "plate.dummy", "plate.ctl" }.Select( file => new FileInputSource( Data( "Pipeline", file ), true ) );
			var factories = new HierarchicImportOptionsSourceFactory();
			factories.AddFactory( new HierarchicDefaultImportOptionsSourceFactory() );
			var descriptions = ImportDescriptionHelper.BuildDescriptions( new InputGroupBuilder().Build( files ), factories, null );

			using( var importer = new SourceGroupImporter( model, new ImportContext( PathInformation.Root ), ParserFactory( model ), descriptions, strategy ) )
			{
				Assert.NotNull( importer.GetPreview() );
				writing = true;
				importer.WriteImport();
			}

			// In both rows exactly one finish arrives, carrying both failure flags, so the ignored
			// description is neither finished twice nor left unfinished.
			Assert.Equal( new[] { "CausedFailure, FailedValidation" }, finished );
		}
	}
}
