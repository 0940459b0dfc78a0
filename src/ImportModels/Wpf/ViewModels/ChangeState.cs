/*
 * Change-tracking state; Unchanged is zero, so an unset field reads as Unchanged.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels
{
   public enum ChangeState
   {
      Unchanged,
      New,
      Modified
   }
}
