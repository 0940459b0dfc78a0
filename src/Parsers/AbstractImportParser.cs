using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;

using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers {
	/// <summary>
	/// An abstract implementation of <see cref="IImportParser"/> managing the import process and called by external services.
	/// </summary>
	public abstract class AbstractImportParser : IImportParser {
		#region Members

		/// <summary>
		/// Defaults to the enum's zero value until Restart or a failed step sets it.
		/// </summary>
		private ImportPhase _ImportPhase;
		protected readonly IReadOnlyList<IInputSource> _InputSources;

		#endregion

		protected AbstractImportParser( IReadOnlyList<IInputSource> inputSources ) {
			_InputSources = inputSources ?? new ReadOnlyList<IInputSource>();
		}

		/// <summary>
		/// The method wraps the original call DoImport and sets the ImportPhase of the base class.
		/// </summary>
		/// <param name="context">The import context.</param>
		/// <param name="requestHints">Attributes that are used to map import lines to database elements.</param>
		/// <param name="importLog">Writes errors of that import step into the logger file.</param>
		/// <param name="e" >Contains a value indicating if the user canceled the import.</param>
		/// <param name="notifier">Notifies the client of progress.</param>
		/// <returns>Returns a list of results.</returns>
		public DataImage ImportStep( IImportContext context, ImportRequestHints requestHints, ImportLog importLog = null, CancelEventArgs e = null, INotifier notifier = null ) {
			if( context == null ) {
				throw new ArgumentNullException( "context" );
			}

			// A throwaway log lets DoImport write entries without checking for null.
			importLog = importLog ?? new ImportLog( ImportLogType.Import, string.Empty );

			// Once an import has failed, every later step returns an empty image without calling
			// DoImport, until Restart.
			if( _ImportPhase == ImportPhase.Finished ) {
				return DataImage.Empty;
			}

			try {
				return DoImport( context, requestHints, importLog , e, notifier );
			}
			catch( Exception ) {
				// Any exception from DoImport ends the import, so the parser is not left half-run;
				// the exception is rethrown with its original stack.
				_ImportPhase = ImportPhase.Finished;
				throw;
			}
		}

		/// <summary>
		/// Restarts an import parser with the same import definition.
		/// </summary>
		public virtual void Restart() {
			_ImportPhase = ImportPhase.Running;
		}

		protected abstract DataImage DoImport( IImportContext context, ImportRequestHints requestHints, ImportLog importLog, CancelEventArgs e = null, INotifier notifier = null );
	}
}
