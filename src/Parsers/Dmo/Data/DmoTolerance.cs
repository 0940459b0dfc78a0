/*
 * Names a tolerance and wraps its description with attribute mappings in a
 * ComparableAttributedContent. ToleranceDescription reads and writes Data.Content, and Name takes
 * no part in Data's equality.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data
{
	public class DmoTolerance
	{
		private readonly ComparableAttributedContent<DmoToleranceDescription> _Data = new ComparableAttributedContent<DmoToleranceDescription>();

		/// <summary>
		/// The description may be null at construction and set afterwards.
		/// </summary>
		public DmoTolerance(IPositionalString name, DmoToleranceDescription description = null)
		{
			Name = name;
			_Data.Content = description;
		}

		public ComparableAttributedContent<DmoToleranceDescription> Data
		{
			get { return _Data; }
		}

		public DmoToleranceDescription ToleranceDescription
		{
			get { return _Data.Content; }
			set { _Data.Content = value; }
		}

		public IPositionalString Name { get; private set; }
	}
}
