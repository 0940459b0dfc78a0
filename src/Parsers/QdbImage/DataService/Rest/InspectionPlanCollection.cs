using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.QdbImage.DataService.Rest
{
	/// <summary>
	/// The data service's inspection plan collection under the name the QDB image import uses.
	/// </summary>
	public class InspectionPlanCollection : global::DataService.Rest.InspectionPlanCollection
	{
		public InspectionPlanCollection()
		{
		}

		public InspectionPlanCollection(IEnumerable<InspectionPlanBase> items) : base(items)
		{
		}
	}
}
