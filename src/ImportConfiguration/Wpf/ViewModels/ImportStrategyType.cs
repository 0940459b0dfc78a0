/*
 * Three strategy kinds; ByUser is value zero and thus the unset value.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
   public enum ImportStrategyType
   {
      ByUser,
      ImportPart,
      ImportPartFile
   }
}
