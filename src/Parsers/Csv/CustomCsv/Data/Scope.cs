/*
 * Records where a flow currently is: the active Selection of rows and columns, and the
 * measurement, measured value, part and characteristic being filled.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Data
{
	public class Scope
	{
		public Scope()
		{
			PartMeasurementMapping = new Dictionary<InspectionPlanTreeItem, MeasurementTreeItem>();
		}

		public Scope(Selection selection, MeasurementTreeItem currentMeasurement,
			MeasurementValueTreeItem currentMeasuredValue, InspectionPlanTreeItem currentPart,
			InspectionPlanTreeItem currentCharacteristic)
		{
			Selection = selection;
			CurrentMeasurement = currentMeasurement;
			CurrentMeasuredValue = currentMeasuredValue;
			CurrentPart = currentPart;
			CurrentCharacteristic = currentCharacteristic;
			PartMeasurementMapping = new Dictionary<InspectionPlanTreeItem, MeasurementTreeItem>();
		}

		/// <summary>
		/// A child scope inherits those five references but gets an empty PartMeasurementMapping
		/// and a null CurrentInspectionPlanEntity. Mapping entries added in the child are therefore
		/// not seen by the parent.
		/// </summary>
		public Scope(Scope previousScope) : this(previousScope.Selection, previousScope.CurrentMeasurement,
			previousScope.CurrentMeasuredValue, previousScope.CurrentPart, previousScope.CurrentCharacteristic)
		{
		}
		
		public Selection Selection { get; set; }
		public MeasurementTreeItem CurrentMeasurement { get; set; }
		public MeasurementValueTreeItem CurrentMeasuredValue { get; set; }
		public InspectionPlanTreeItem CurrentPart { get; set; }
		public InspectionPlanTreeItem CurrentCharacteristic { get; set; }
		public Dictionary<InspectionPlanTreeItem, MeasurementTreeItem> PartMeasurementMapping { get; }
		/// <summary>
		/// No constructor sets this, so it starts null.
		/// </summary>
		public InspectionPlanTreeItem CurrentInspectionPlanEntity { get; set; }
	}
}
