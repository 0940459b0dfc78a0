/*
 * Names a feature and keeps its description and attribute mappings in a
 * ComparableAttributedContent. FeatureDescription reads and writes that object's Content, so Name
 * takes no part in Data's equality.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data.Descriptions;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Dmo.Data
{
	public class DmoFeature
	{
		private readonly ComparableAttributedContent<DmoFeatureDescription> _Data = new ComparableAttributedContent<DmoFeatureDescription>();

		/// <summary>
		/// The description may be left null and set later through FeatureDescription.
		/// </summary>
		public DmoFeature(IPositionalString name, DmoFeatureDescription description = null)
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
