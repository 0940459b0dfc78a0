namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData {

	/// <summary>
	/// Differentiates between plan for parts and plan for characteristics.
	/// </summary>
	/// <remarks>
	/// This ability is going to be extended in the future, but is not needed by the current solution. It would be nice if we even
	/// just had to insert a new enum here and everything else just works, but thats not the case at the moment.
	/// </remarks>
	public enum InspectionPlanItemType {

		/// <summary>
		/// Represents an inspection plan for parts.
		/// </summary>
		Part,

		/// <summary>
		/// Represents an inspection plan for characteristics.
		/// </summary>
		Characteristic
	};
}
