namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Metrolog
{
	/// <summary>
	/// Zero-based indices of the fixed columns of a Metrolog data table: the feature (Merkmal) and
	/// the direction (Richtung).
	/// </summary>
	public enum Column
	{
		Merkmal = 1,
		Richtung = 2
	}
}
