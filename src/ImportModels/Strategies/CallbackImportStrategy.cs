/*
 * Implements the import strategy with optional delegates, each invoked only when set. With no
 * delegates at all, an import error gets Abort, each step validates as Resume, and
 * finished-description notices are dropped.
 */
using System;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
    public class CallbackImportStrategy : IImportStrategy
    {
        #region Properties
        public Func<ImportState, Exception, ImportErrorResumeInstruction> DecideImportErrorContinuationEvent { get; set; }

        public Action<ImportState, ImportResultFlags> FinishedImportDescriptionEvent { get; set; }
        /// <summary>
        /// Despite its name, this delegate answers ValidateImportStep.
        /// </summary>
        public Func<ImportState, ImportValidationResult> UnknownFormatSourceEvent { get; set; }
        #endregion

        #region Methods

        public void FinishedImportDescription(ImportState state, ImportResultFlags flags)
        {
            if (FinishedImportDescriptionEvent != null)
                FinishedImportDescriptionEvent(state, flags);
        }

        public ImportErrorResumeInstruction DecideImportErrorContinuation(ImportState state, Exception ex)
        {
            // With no delegate an error stops the import. ImportStrategyBase answers
            // IgnoreDescription instead.
            return DecideImportErrorContinuationEvent == null
                ? ImportErrorResumeInstruction.Abort
                : DecideImportErrorContinuationEvent(state, ex);
        }

        public ImportValidationResult ValidateImportStep(ImportState state)
        {
            return UnknownFormatSourceEvent == null
                ? ImportValidationResult.Resume
                : UnknownFormatSourceEvent(state);
        }
        #endregion
    }
}
