using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	/// <summary>
	/// The user data handed to the expression engine while mapping: the tree item being evaluated
	/// and, if set, the dictionary in which the Match variables record where they found values.
	/// </summary>
	public class MappingUserDataContainer
	{
		public ITreeItem TargetTreeItem { get; set; }

		public Dictionary<string, TemplateLocation> DiscoveredLocations { get; set; }
	}
}
