/*
 * Entry state with a third value, Inconsistent, beyond plain active and inactive.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels
{
   public enum MeasurementKeyEntryState
   {
      Inactive,
      Active,
      Inconsistent
   }
}
