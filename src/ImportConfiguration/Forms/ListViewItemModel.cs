/*
 * Plain mutable data holder for one list item: the import source as loaded and as edited, its
 * settings location, a message and two flags, with no behavior.
 */
using ImportOptions = Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Forms
{
	public class ListViewItemModel
	{
		public ImportOptions.ImportOptionsSource LoadedSource;
		public ImportOptions.ImportOptionsSource EditedSource;
		public bool HasUnsourcedChanges;
		public ImportOptions.ImportSettingsLocation.IImportSettingsLocation Location;
		public string Message;
		public bool IsLocalNewItem;
	}
}
