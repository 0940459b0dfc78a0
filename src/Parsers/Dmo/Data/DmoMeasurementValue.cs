/*
 * Names a measured value and wraps a tolerance description with its attribute mappings.
 * MeasurementDescription reads and writes Data.Content, and Name takes no part in Data's equality.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data
{
	public class DmoMeasurementValue
	{
		private readonly ComparableAttributedContent<DmoToleranceDescription> _Data = new ComparableAttributedContent<DmoToleranceDescription>();

		/// <summary>
		/// The description may be null at construction and set afterwards.
		/// </summary>
		public DmoMeasurementValue(IPositionalString name, DmoToleranceDescription description = null)
		{
			Name = name;
			_Data.Content = description;
		}

		public DmoToleranceDescription MeasurementDescription
		{
			get { return _Data.Content; }
			set { _Data.Content = value; }
		}

		public ComparableAttributedContent<DmoToleranceDescription> Data
		{
			get { return _Data; }
		}

		public IPositionalString Name { get; private set; }
	}
}
