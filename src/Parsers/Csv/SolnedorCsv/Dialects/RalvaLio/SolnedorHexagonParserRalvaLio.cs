/*
 * Adapts the hexagon feature parser for RalvaLio. The length characteristic is named with suffix
 * .D and takes column 9 as attribute 2100, and null is returned where the base asks for a second
 * length.
 */
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.RalvaLio
{
    internal class SolnedorHexagonParserRalvaLio : SolnedorHexagonParser
    {
        protected override void InitializeLength( InspectionPlanCharacteristic length, InspectionPlanCharacteristic characteristic, string[] line )
        {
            length.SetName( characteristic.Path, line[ 1 ] + ".D" );
            length[ 2100 ] = line[ 9 ];
        }

        protected override InspectionPlanCharacteristic CreateLength2( InspectionPlanCharacteristic characteristic, string[] line, SolnedorCsvParser dialect )
        {
            return null;
        }
    }
}
