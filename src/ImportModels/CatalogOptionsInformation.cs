using System;
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.InspectionPlan;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	/// <summary>
	/// Contains informations about which catalog should be extended and which werent
	/// </summary>
	public class CatalogOptionsInformation
	{
		/// <summary>
		/// Contains a list of guids which shouldnt be extended for import
		/// </summary>
		public HashSet<Guid> NonExtendableCatalogsGuids = new HashSet<Guid>();

		/// <summary>
		/// Maps catalog guids to the action used for import messages
		/// </summary>
		public Dictionary<Guid, ItemsAction> CatalogsImportMessageType = new Dictionary<Guid, ItemsAction>();
	}
}
