/*
 * Whether the import mode is preselected or left to the user's choice.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels
{
   public enum ImportMode
   {
      Preselected,
      UserChoice
   }
}
