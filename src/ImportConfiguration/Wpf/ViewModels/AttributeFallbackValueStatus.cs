/*
 * Two-state marker telling a new fallback value apart from an existing one.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
   public enum AttributeFallbackValueStatus
   {
      NewFallbackValue,
      ExistingFallbackValue
   }
}
