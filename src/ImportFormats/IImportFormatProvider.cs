/*
 * Supplies an import format, typed as its AbstractImportFormat base, through GetFormat.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats
{
   public interface IImportFormatProvider
   {
      AbstractImportFormat GetFormat();
   }
}
