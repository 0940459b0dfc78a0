using System.ComponentModel;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers
{
   /// <summary>
   /// This parser provides all necessary function to handle the parsing
   /// It can support different import flow
   /// </summary>
   public interface IImportParser
   {
      /// <summary>
      /// Delete all internal parser settings and allow parsing a new file
      /// </summary>
      void Restart();

      /// <summary>
      /// ImportData input and parse the next step if possible
      /// e.g. in Pages based import format file.PTX
      /// more than one page per ptx is common.
      /// After the function call is successful, systax/definition error hints or data
      /// can be collected 
      /// </summary>
      /// <returns>DataImage</returns>
      DataImage ImportStep(IImportContext context, ImportRequestHints requestHints, ImportLog importLog = null, CancelEventArgs e = null, INotifier notifier = null);
   }
}
