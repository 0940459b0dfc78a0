/*
 * Cell categories for the view layer; the member list matches the parser's Data.CellType, and an
 * unset field reads as Default.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser
{
   public enum CellType
   {
      Default,
      Keyword,
      Measurement,
      Selection
   }
}
