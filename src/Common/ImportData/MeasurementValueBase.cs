/*
 * Passes every ITreeItem member on to the wrapped measurement value, so attributes, raw data and
 * roles read or changed here affect that item directly. ReverseRef is only stored and returned.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;

namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	// wrapper for MeasurementValueTreeItem class with reference to corresponding inspection plan

	public class MeasurementValueBase : ITreeItem
	{
		private MeasurementValueTreeItem DataBase { get; set; }
		public InspectionPlanTreeItem ReverseRef { get; private set; }

		public MeasurementValueBase(MeasurementValueTreeItem dataBase, InspectionPlanTreeItem reverseRef)
		{
			DataBase = dataBase;
			ReverseRef = reverseRef;
		}

		/// <summary>
		/// These properties read through on each access rather than copying, so they reflect later
		/// changes to the wrapped item.
		/// </summary>
		public Entity Entity => DataBase.Entity;
		public Dictionary<ushort, object> Attributes => DataBase.Attributes;
		public AttributeTemplates AttributeTemplates => DataBase.AttributeTemplates;
		public ICollection<RawDataTreeItem> RawData => DataBase.RawData;
		public List<FilePositionInfo> FilePositionInfos => DataBase.FilePositionInfos;

		/// <summary>
		/// Passes the role on to the wrapped value, which throws NotSupportedException for a
		/// MeasurementValueTreeItem.
		/// </summary>
		public void AddEntityRole(string role)
		{
			DataBase.AddEntityRole(role);
		}

		public bool HasEntityRole(string role)
		{
			return DataBase.HasEntityRole(role);
		}

		public IEnumerable<string> GetEntityRoles()
		{
			return DataBase.GetEntityRoles();
		}
	}
}
