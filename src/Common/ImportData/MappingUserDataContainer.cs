using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	/// <summary>
	/// The user data handed to the expression engine while mapping: the tree item being evaluated
	/// and the dictionary in which the Match variables record where they found values (a new
	/// empty one unless the caller sets its own).
	/// </summary>
	public class MappingUserDataContainer
	{
		public ITreeItem TargetTreeItem { get; set; }

		public Dictionary<string, TemplateLocation> DiscoveredLocations { get; set; } = new Dictionary<string, TemplateLocation>();
	}
}
