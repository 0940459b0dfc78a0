using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData {
	/// <summary>
	/// Base class for doubly linked tree node items (mainly Characteristic, InspectionPlan item and Part)
	/// </summary>
	public interface ITreeItem {
		/// <summary>
		/// Entity used for insert command for insert into database. At import finish its references will be edited to InspectionPlanItem Guid
		/// </summary>
		Entity Entity { get; }
		/// <summary>Rubin: attibutes used by parts</summary>
		Dictionary<ushort, object> Attributes { get; }
		/// <summary>Rubin: used to parse comma delimited Rubin sub attributes withing description</summary>
		AttributeTemplates AttributeTemplates { get; }

		/// <summary>
		/// Adds a roles to the entity ref if not already present.
		/// </summary>
		void AddEntityRole(string role);

		/// <summary>
		/// Returns true if the item has the specified entity role.
		/// </summary>
		bool HasEntityRole(string role);

		/// <summary>
		/// Retrieves all entity roles that are registered for this item.
		/// </summary>
		IEnumerable<string> GetEntityRoles();

		/// <summary>
		/// Collection containing the raw data for linked to this specific tree item (parts or characteristics)
		/// that will also be imported into database. Optional.
		/// </summary>
		ICollection<RawDataTreeItem> RawData { get; }

		/// <summary>
		/// Positions in the source file that this item was read from.
		/// </summary>
		List<FilePositionInfo> FilePositionInfos { get; }
	}
}
