/*
 * Import strategy that keeps going after errors. A failed description is ignored rather than
 * aborting the import, each step validates as Resume, and completion notices are dropped.
 */
using System;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
    public class ImportStrategyBase : IImportStrategy
    {
        #region Methods
        public void FinishedImportDescription(ImportState state, ImportResultFlags flags)
        {
            //no op
        }

        public ImportErrorResumeInstruction DecideImportErrorContinuation(ImportState state, Exception ex)
        {
            return ImportErrorResumeInstruction.IgnoreDescription;
        }

        public ImportValidationResult ValidateImportStep(ImportState state)
        {
            return ImportValidationResult.Resume;
        }

        /// <summary>
        /// aborted defaults to false and is not used.
        /// </summary>
        public void FinishedImport(bool aborted = false)
        {
            //no op
        }
        #endregion
    }
}
