/*
 * Internal hook whose Dispatch takes an IImportFormatDispatchTarget, the visitor over format
 * types.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats
{
   internal interface IImportFormatDispatcher
   {
      void Dispatch(IImportFormatDispatchTarget importFormatDispatchTarget);
   }
}
