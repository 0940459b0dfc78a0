/*
 * Names the distance characteristic of the RalvaLio dialect and returns its tolerance type,
 * appending a suffix to the name in column 1. Without an operation type, attribute 13014 of the
 * parent picks .B for "VF", .F for "VG" and .E otherwise, all with LinearSize. With an operation
 * type, the plain distance and gap kinds give .E with LinearSize, while the two position kinds
 * depend on column 4 of the operation line.
 */
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.RalvaLio
{
    internal class SolnedorDistanceParserRalvaLio : SolnedorDistanceParser
    {
        protected override SolnedorToleranceType InitializeCharacteristic( InspectionPlanCharacteristic distance, InspectionPlanCharacteristic characteristic, string[] line, CharacteristicOperationType? oprType, string[] oprLine )
        {
            var toleranceType = SolnedorToleranceType.LinearSize;

            if ( !oprType.HasValue )
            {
                // .E Distance
                if ( characteristic[ 13014 ] == "VF" )
                    distance.SetName( characteristic.Path, line[ 1 ] + ".B" );
                else if ( characteristic[ 13014 ] == "VG" )
                    distance.SetName( characteristic.Path, line[ 1 ] + ".F" );
                else
                {
                    distance.SetName( characteristic.Path, line[ 1 ] + ".E" );
                    toleranceType = SolnedorToleranceType.LinearSize;
                }
            }
            else
            {
                switch ( oprType.Value )
                {
                    case CharacteristicOperationType.Distance:
                    case CharacteristicOperationType.Object2CenterDistance:
                    case CharacteristicOperationType.Center2CenterDistance:
                    case CharacteristicOperationType.Object2CenterGap:
                        distance.SetName( characteristic.Path, line[ 1 ] + ".E" );
                        toleranceType = SolnedorToleranceType.LinearSize;
                        break;

                    case CharacteristicOperationType.PositionDistance:
                    case CharacteristicOperationType.PositionObject2CenterDistance:

                        // .N Position
                        if ( oprLine[ 4 ].Length == 1 && oprLine[ 4 ] == "N" )
                        {
                            distance.SetName( characteristic.Path, line[ 1 ] + ".N" );
                            toleranceType = SolnedorToleranceType.PositionLinear;
                        }

                        // .P Total Run Out (Seitenschlag)
                        else if ( string.IsNullOrEmpty( oprLine[ 4 ] ) && oprType.Value == CharacteristicOperationType.PositionObject2CenterDistance )
                        {
                            distance.SetName( characteristic.Path, line[ 1 ] + ".P" );
                            toleranceType = SolnedorToleranceType.PositionTolerance;
                        }
                        // Any other column 4 value, and operation types not listed in the switch,
                        // leave the name unset here and return LinearSize.
                        break;
                }
            }

            return toleranceType;
        }
    }
}
