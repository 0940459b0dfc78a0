/*
 * Message severity levels whose underlying values order them Info (0) < Warning (1) < Error (2).
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.OverallViews
{
   public enum ImportMessagesState
   {
      Info,
      Warning,
      Error
   }
}
