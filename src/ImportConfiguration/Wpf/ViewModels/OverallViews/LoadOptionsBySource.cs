/*
 * Where options load from: defaults, the parent or a file; LoadDefault is zero.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.OverallViews
{
   public enum LoadOptionsBySource
   {
      LoadDefault,
      LoadFromParent,
      LoadFromFile
   }
}
