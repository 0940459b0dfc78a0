/*
 * Internal list of the three CSV dialects that this assembly tells apart.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv
{
   enum CsvDialect
   {
      SolnedorCsv,
      LorenzCsv,
      PiWebCsv
   }
}
