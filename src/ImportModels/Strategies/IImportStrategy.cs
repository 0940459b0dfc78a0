/*
 * Callbacks steering an import: validate each step, choose how to resume after an exception, and
 * receive the final result flags.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
   public interface IImportStrategy
   {
      void FinishedImportDescription(ImportState state, ImportResultFlags flags);
      ImportErrorResumeInstruction DecideImportErrorContinuation(ImportState state, System.Exception ex);
      ImportValidationResult ValidateImportStep(ImportState state);
   }
}
