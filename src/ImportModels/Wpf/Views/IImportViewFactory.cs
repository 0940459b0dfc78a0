/*
 * Builds a WPF Window for an import from a sequence of upload log entries, keeping view creation
 * behind an interface.
 */
using System.Collections.Generic;
using System.Windows;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.Views
{
   public interface IImportViewFactory
   {
      Window CreateImportView(IEnumerable<UploadLogEntry> uploadLogEntries);
   }
}
