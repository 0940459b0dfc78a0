using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
	/// <summary>
	/// Where a mapped value was found: the tree item and the attribute template value (with its
	/// file positions).
	/// </summary>
	public class TemplateLocation
	{
		public TemplateLocation(ITreeItem treeItem, IPositionalString positionalString)
		{
			TreeItem = treeItem;
			PositionalString = positionalString;
		}

		public ITreeItem TreeItem { get; }

		public IPositionalString PositionalString { get; }
	}
}
