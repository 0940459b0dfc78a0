/*
 * Holds plain public fields that configure a CSV import: a dialect value, a switch for mirroring
 * characteristics, and names excluded from mirroring.
 */
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv
{
	public class CsvSettings
	{
		#region Properties

		public SolnedorCsvImporterDialect SolnedorCsvImporterDialect;

		public bool MirrorSolnedorCharacteristics;

		public string[] NotMirrorableSolnedorChars;

		#endregion Properties
	}
}
