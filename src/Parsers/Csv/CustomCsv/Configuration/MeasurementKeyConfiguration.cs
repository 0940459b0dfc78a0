/*
 * Marks whether a column is part of the measurement key; false unless set, and changing it
 * refreshes the editor.
 */
using Zenlelio.WELVIREL.PiWeb.PropertyGrid;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration
{
	public class MeasurementKeyConfiguration
	{
		public MeasurementKeyConfiguration( bool isMeasurementKey )
		{
			IsMeasurementKey = isMeasurementKey;
		}

		[EditorProperty( RefreshEditorOnChange = true )]
		public bool IsMeasurementKey
		{
			get;
			set;
		}
	}
}
