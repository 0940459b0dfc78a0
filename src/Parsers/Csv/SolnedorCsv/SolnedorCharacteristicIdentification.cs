/*
 * Stores two IDs and two tolerance chains, one pair per side, each set once by the constructor and
 * read-only afterwards.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv
{
	public class SolnedorCharacteristicIdentification
	{
		/// <summary>
		/// No argument is checked, so null or empty strings are stored as given.
		/// </summary>
		public SolnedorCharacteristicIdentification(string leftID, string rightID, string leftToleranceChain, string rightToleranceChain)
		{
			this.LeftID = leftID;
			this.RightID = rightID;
			this.LeftToleranceChain = leftToleranceChain;
			this.RightToleranceChain = rightToleranceChain;
		}

		public string LeftID { get; }

		public string RightID { get; }

		public string LeftToleranceChain { get; }

		public string RightToleranceChain { get; }

	}
}
