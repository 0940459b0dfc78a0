namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv
{
	/// <summary>
	/// Source variants of the Solnedor CSV format.
	/// </summary>
	public enum SolnedorCsvImporterDialect
	{
		Evlelix,
		RalvaLio,
		Lanromex
	}
}
