/*
 * Four outcomes of step validation, from Resume (zero) through Abort (three).
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies
{
   public enum ImportValidationResult
   {
      Resume,
      IgnoreDescription,
      PretendOnly,
      Abort
   }
}
