using System;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
	/// <summary>
	/// Represents the state of the additional data
	/// </summary>
	public class AdditionalDataState
	{
		/// <summary>
		/// Indicates if the additional data is already located
		/// </summary>
		public bool IsLocated = false;

		/// <summary>
		/// Indicates if the additional data is already processed
		/// </summary>
		public bool IsProcessed = false;

		/// <summary>
		/// Represents the uuid of the owning measurement
		/// </summary>
		public Guid? MeasurementUuid;

		/// <summary>
		/// Represents the uuid of the owning inspectionplanentity
		/// </summary>
		public Guid? InspectionPlanEntityUuid;
	}
}
