/*
 * Same shape as DmoFeature but a separate type: a name plus a ComparableAttributedContent over a
 * feature description. FeatureDescription reads and writes its Content.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data
{
	public class DmoFeatureActual
	{
		private readonly ComparableAttributedContent<DmoFeatureDescription> _Data = new ComparableAttributedContent<DmoFeatureDescription>();

		/// <summary>
		/// The description may be left null here and assigned later.
		/// </summary>
		public DmoFeatureActual(IPositionalString name, DmoFeatureDescription description = null)
		{
			Name = name;
			_Data.Content = description;
		}

		public ComparableAttributedContent<DmoFeatureDescription> Data
		{
			get { return _Data; }
		}

		public DmoFeatureDescription FeatureDescription
		{
			get { return _Data.Content; }
			set { _Data.Content = value; }
		}

		public IPositionalString Name { get; private set; }
	}
}
