/*
 * Gives slot lengths their RalvaLio names: the name in column 1 plus .B for the first length and
 * .L for the second.
 */
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.RalvaLio
{
    internal class SolnedorSlotParserRalvaLio : SolnedorSlotParser
    {
        protected override string GetLengthName( string[] line )
        {
            return line[ 1 ] + ".B";
        }

        protected override string GetLength2Name( string[] line )
        {
            return line[ 1 ] + ".L";
        }
    }
}
