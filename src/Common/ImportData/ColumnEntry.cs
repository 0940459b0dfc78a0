namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportData
{
	/// <summary>
	/// Pairs a column key with its converted value; neither can change after construction.
	/// </summary>
	public class ColumnEntry
	{
		public ColumnEntry(ushort columnKey, object typedColumnValue)
		{
			this.ColumnKey = columnKey;
			this.Value = typedColumnValue;
		}

		/// <summary>
		/// transformed value
		/// </summary>
		public object Value { get; private set; }

		/// <summary>
		/// pi web column number (with PiWeb.WellKnowColumns.Data as minimum)
		/// </summary>
		public ushort ColumnKey { get; private set; }
	}
}
