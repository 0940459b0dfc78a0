/*
 * Turns lines of the RalvaLio dialect of the Solnedor CSV format into InspectionPlanCharacteristic
 * objects, and later renames mirrored copies of them. ParseCharacteristic builds one
 * characteristic per line from fixed columns (name in 1, layer bits in 16, text and identification
 * key in 20, strategy key in 21). It runs a chain of helpers on it and appends it to the caller's
 * list, followed by its coordinate and feature children. Several attributes come from lookups in
 * Texts, Identifications, MeasuringStrategies and Tolerances, so they are only set if those hold
 * matching keys when a line is parsed. For mirroring, NeedMirror reads attribute 2555, which
 * ParseLayerAttributes writes, and AdjustCharacteristics passes paths, attribute 12360 and the
 * reference text in 13002 through MirrorName.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.RalvaLio
{
    /// <summary>
    /// Dialect subclass: the constructor swaps in RalvaLio feature parsers, and the overrides
    /// replace the base steps for parsing, mirroring and tolerances.
    /// </summary>
    internal class SolnedorCsvParserRalvaLio : SolnedorCsvParser
    {
        /// <summary>
        /// Hands the mirror flag and a RalvaLio alignment parser to the base, then sets the
        /// FeatureParsers entries for "slt", "dist", "adis", "hex" and "cir"; "dist" and "adis" get
        /// separate instances of the same distance parser.
        /// </summary>
        public SolnedorCsvParserRalvaLio( bool mirrorCharacteristics ) : base( mirrorCharacteristics, new SolnedorAlignmentParserRalvaLio( ) )
        {
            FeatureParsers[ "slt" ] = new SolnedorSlotParserRalvaLio( );
            FeatureParsers[ "dist" ] = new SolnedorDistanceParserRalvaLio( );
            FeatureParsers[ "adis" ] = new SolnedorDistanceParserRalvaLio( );
            FeatureParsers[ "hex" ] = new SolnedorHexagonParserRalvaLio( );
            FeatureParsers[ "cir" ] = new SolnedorCircleParserRalvaLio( );
        }

        /// <summary>
        /// Builds a new path one element at a time, keeping each element's type and passing its
        /// value through MirrorName with the extension; the input path is left unchanged, and an
        /// empty path gives an empty result.
        /// </summary>
        public override PathInformation AdjustPath( PathInformation characteristicPath, string extension )
        {
            var newPath = new PathInformation( );

            foreach ( var pe in characteristicPath )
            {
                var newElement = MirrorName( pe.Value, extension );
                newPath = PathInformation.Combine( newPath, new PathElement( pe.Type, newElement ) );
            }

            return newPath;
        }

        /// <summary>
        /// Returns false whenever mirroring is off for this parser. Otherwise attribute 2555
        /// decides: "1" or any integer above zero means mirror, so "2" gives true while "0", "-1"
        /// or text give false. If reading the attribute throws, the exception is swallowed and the
        /// value held at that moment is returned, which is true when the first read throws.
        /// </summary>
        public override bool NeedMirror( InspectionPlanCharacteristic characteristic )
        {
            var ret = MirrorCharacteristics;

            if ( !ret )
                return false;

            try
            {
                ret = characteristic[2555] == "1";

                if ( !ret )
                {
                    int value;
                    if ( int.TryParse( characteristic[2555], out value ) )
                        ret = value > 0;
                }
            }
            catch
            {
                // ignored
            }

            return ret;
        }

        /// <summary>
        /// Works only on characteristics whose mirrored path compares unequal to the current one;
        /// the rest keep their path, 12360 and 13002 untouched. Elements of the array are updated
        /// in place.
        /// </summary>
        public override void AdjustCharacteristics( SolnedorCsvImportResult result, InspectionPlanCharacteristic[] characteristics, string extension )
        {
            foreach ( var characteristic in characteristics )
            {
                var newCharacteristicPath = AdjustPath( characteristic.Path, extension );

                if ( characteristic.Path != newCharacteristicPath )
                {
                    characteristic.Path = newCharacteristicPath;

                    // Only the first attribute with key 12360 is handled; if MirrorName leaves its
                    // value unchanged, the attribute array is not written.
                    for ( var i = 0; i < characteristic.Attributes.Length; i++ )
                    {
                        if ( characteristic.Attributes[ i ].Key == 12360 )
                        {
                            var newCharName = MirrorName( characteristic.Attributes[ i ].Value, extension );

                            if ( characteristic.Attributes[ i ].Value == newCharName )
                                break;

                            // Replaces the array slot with a new Attribute instead of changing the
                            // existing one.
                            characteristic.Attributes[ i ] = new PiWeb.Api.DataService.Rest.Attribute( 12360, newCharName );
                            break;
                        }
                    }

                    // The code treats 13002 as a known prefix followed by one to three
                    // characteristic names joined by a separator, and mirrors each name on its
                    // own.
                    var refString = characteristic[ 13002 ];

                    if ( !string.IsNullOrEmpty( refString ) )
                    {
                        refString = refString.Trim( );

                        // value is the prefix that is stripped and written back, sep the text
                        // between names, additional a suffix removed before splitting and appended
                        // again; defaultMirror false makes MirrorName receive a null extension.
                        var value = "";
                        var additional = "";
                        var sep = "";
                        var found = false;
                        var defaultMirror = true;

                        // Prefixes are matched ignoring case, but the rebuilt text uses the
                        // spelling held in value, so "bezug: A" comes back as "Bezug: A'" (A'
                        // being the mirrored name). Without " zu " the whole remainder is one
                        // name; with it, the remainder is split on " zu ".
                        if ( refString.StartsWith( "Bezug:", StringComparison.OrdinalIgnoreCase ) && !refString.Contains( " zu " ) )
                        {
                            value = "Bezug: ";
                            found = true;
                        }
                        else if ( refString.StartsWith( "Bezug:", StringComparison.OrdinalIgnoreCase ) && refString.Contains( " zu " ) )
                        {
                            value = "Bezug: ";
                            sep = " zu ";
                            found = true;
                        }
                        else if ( refString.StartsWith( "Versatz:", StringComparison.OrdinalIgnoreCase ) )
                        {
                            value = "Versatz: ";
                            sep = " zu ";
                            found = true;
                        }
                        else if ( refString.StartsWith( "Projektion in Sollebene:", StringComparison.OrdinalIgnoreCase ) )
                        {
                            value = "Projektion in Sollebene: ";
                            found = true;
                        }
                        else if ( refString.StartsWith( "Distanz:", StringComparison.OrdinalIgnoreCase ) )
                        {
                            value = "Distanz: ";
                            sep = " - ";
                            found = true;
                        }
                        else if ( refString.StartsWith( "Fuge:", StringComparison.OrdinalIgnoreCase ) )
                        {
                            value = "Fuge: ";
                            sep = " ";
                            found = true;
                        }
                        else if ( refString.StartsWith( "Bündigkeit:", StringComparison.OrdinalIgnoreCase ) )
                        {
                            value = "Bündigkeit: ";
                            sep = " ";

                            // Only this prefix takes a suffix: a trailing "invertiert" in any case
                            // is cut off, together with one more character, before splitting.
                            if ( refString.EndsWith( "invertiert", StringComparison.OrdinalIgnoreCase ) )
                                additional = " invertiert";

                            found = true;
                        }
                        else if ( refString.StartsWith( "Projektion:", StringComparison.OrdinalIgnoreCase ) )
                        {
                            value = "Projektion: ";
                            sep = " ";
                            found = true;
                        }
                        else if ( refString.StartsWith( "Schnittpunkt:", StringComparison.OrdinalIgnoreCase ) )
                        {
                            value = "Schnittpunkt: ";
                            sep = " ";
                            found = true;
                        }
                        else if ( refString.StartsWith( "Symmetrie:", StringComparison.OrdinalIgnoreCase ) )
                        {
                            value = "Symmetrie: ";
                            // Splitting on '-' gives two parts only when the text has exactly one
                            // hyphen; then names are joined by " - ", otherwise by one space. E.g.
                            // "Symmetrie: A - B" uses " - ".
                            sep = refString.Split( '-' ).Length == 2 ? " - " : " ";
                            found = true;
                        }
                        else if ( refString.StartsWith( "Winkel:", StringComparison.OrdinalIgnoreCase ) )
                        {
                            value = "Winkel: ";
                            sep = " ";
                            found = true;
                        }
                        else if ( refString.StartsWith( "Ebene:", StringComparison.OrdinalIgnoreCase ) )
                        {
                            value = "Ebene: ";
                            sep = " ";
                            found = true;
                        }
                        else if ( refString.StartsWith( "Lage:", StringComparison.OrdinalIgnoreCase ) )
                        {
                            value = "Lage: ";
                            found = true;
                        }
                        else if ( refString.Split( '-' ).Length == 2 )
                        {
                            // Text with no known prefix but exactly one hyphen, e.g. "A - B", is
                            // read as two names with an empty prefix.
                            sep = " - ";
                            defaultMirror = false;
                            found = true;
                        }

                        if ( found )
                        {
                            var curChar = characteristic;

                            // Example: "Bündigkeit: A B invertiert" loses " invertiert", the
                            // remainder after the 12-character prefix is "A B", it splits into A
                            // and B, and the result is "Bündigkeit: A' B' invertiert".
                            if ( !string.IsNullOrEmpty( additional ) )
                                refString = refString.Substring( 0, refString.Length - additional.Length );

                            string[] splits;

                            // A text shorter than its prefix, e.g. exactly "Lage:" (5 characters
                            // against 6), yields no names, so the check below leaves 13002 as it
                            // was. StringSplitOptions.None keeps empty pieces, so a doubled
                            // separator produces an empty name that is still looked up.
                            if ( refString.Length < value.Length )
                                splits = new string[ 0 ];
                            else if ( string.IsNullOrEmpty( sep ) )
                                splits = new[] { refString.Substring( value.Length ) };
                            else
                                splits = refString.Substring( value.Length ).Split( new[] { sep }, StringSplitOptions.None );

                            // More than three names, e.g. "Winkel: A B C D", leaves the attribute
                            // unchanged.
                            if ( splits.Length >= 1 && splits.Length <= 3 )
                            {
                                var sb = new StringBuilder( );

                                sb.Append( value );

                                var first = true;

                                foreach ( var charName in splits )
                                {
                                    if ( !first )
                                        sb.Append( sep );

                                    var charName2 = charName.Trim( );
                                    // Looks up a plan entry by a one-element path holding only the
                                    // trimmed name. The name is mirrored when no entry exists or
                                    // that entry's 2582 is "1", and is kept otherwise.
                                    // ParseLayerAttributes sets 2582 from the same bit as 2555.
                                    var inspectionPlanBase = result.InspectionPlan[ new PathInformation( new[] { PathElement.Char( charName2 ) } ) ];
                                    var charMirror = inspectionPlanBase == null || inspectionPlanBase[ 2582 ] == "1" ? MirrorName( charName2, defaultMirror ? extension : null ) : charName2;

                                    sb.Append( charMirror );
                                    first = false;
                                }

                                sb.Append( additional );

                                // curChar is the same object as characteristic, so this writes the
                                // rebuilt text back into it.
                                curChar[ 13002 ] = sb.ToString( );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ignores the line and always returns int.MaxValue.
        /// </summary>
        public override int GetCurrentSetCounter( string[] line )
        {
            return int.MaxValue;
        }

        /// <summary>
        /// Column 20 is the key into Identifications; null is returned when the column is missing,
        /// blank or not a known key.
        /// </summary>
        public override SolnedorCharacteristicIdentification GetIdentification( string[] line )
        {
            if ( line.Length > 20 && !string.IsNullOrWhiteSpace( line[ 20 ] ) )
            {
                var id = line[ 20 ];

                if ( Identifications.ContainsKey( id ) )
                    return Identifications[ id ];
            }

            return null;
        }

        /// <summary>
        /// Column 20 also keys Texts. The first three entries fill 13001 to 13003, or become null
        /// attributes when missing or empty. 13012 and 13013 are reset to null and 2571 to "0", and
        /// the tagged entries below may overwrite them.
        /// </summary>
        public override void ParseTextValues( InspectionPlanCharacteristic characteristic, string[] line )
        {
            if ( line.Length <= 20 || string.IsNullOrEmpty( line[ 20 ] ) || !Texts.ContainsKey( line[ 20 ] ) )
                return;

            var text = Texts[ line[ 20 ] ];

            if ( text.Length > 0 && !string.IsNullOrEmpty( text[ 0 ] ) )
                characteristic[ 13001 ] = text[ 0 ];
            else
                characteristic.InsertNullAttribute( 13001 );

            if ( text.Length > 1 && !string.IsNullOrEmpty( text[ 1 ] ) )
                characteristic[ 13002 ] = text[ 1 ];
            else
                characteristic.InsertNullAttribute( 13002 );

            if ( text.Length > 2 && !string.IsNullOrEmpty( text[ 2 ] ) )
                characteristic[ 13003 ] = text[ 2 ];
            else
                characteristic.InsertNullAttribute( 13003 );

            characteristic.InsertNullAttribute( 13012 );
            characteristic.InsertNullAttribute( 13013 );

            characteristic[ 2571 ] = "0";

            // Entries from index 3 on carry a four-character tag followed by a value, e.g. "FMK:
            // 12" puts "12" into 13012. Blank entries and entries of four characters or fewer are
            // skipped. Tags are matched case-sensitively, unknown tags are ignored, and a later
            // duplicate tag overwrites an earlier one.
            for ( var i = 3; i < text.Length; i++ )
            {
                var entry = text[ i ];
                if ( string.IsNullOrWhiteSpace( entry ) || entry.Length <= 4 )
                    continue;

                var value = entry.Substring( 4 ).Trim( );

                if ( entry.StartsWith( "FMK:" ) )
                {
                    characteristic[ 13012 ] = value;
                }
                else if ( entry.StartsWith( "TKU:" ) )
                {
                    characteristic[ 13013 ] = value;
                }
                else if ( entry.StartsWith( "FUB:" ) )
                {
                    characteristic[ 2571 ] = value;
                }
            }
        }

        /// <summary>
        /// Copies a non-blank column 14 into 13011, only for rows whose type in column 0 is pt,
        /// pt-c, adis or adis-c in any case; lines with 14 or fewer columns are skipped.
        /// </summary>
        private void ParseSectionalPlane( InspectionPlanCharacteristic characteristic, string[] line )
        {
            if ( line.Length <= 14 )
                return;

            if ( line[ 0 ].Equals( "pt", StringComparison.OrdinalIgnoreCase ) || line[ 0 ].Equals( "pt-c", StringComparison.OrdinalIgnoreCase ) || line[ 0 ].Equals( "adis", StringComparison.OrdinalIgnoreCase ) || line[ 0 ].Equals( "adis-c", StringComparison.OrdinalIgnoreCase ) )
            {
                if ( !string.IsNullOrWhiteSpace( line[ 14 ] ) )
                {
                    characteristic[ 13011 ] = line[ 14 ];
                }
            }
        }

        /// <summary>
        /// Column 21 is a key into MeasuringStrategies and the mapped value goes to 13014; the
        /// distance parser of this dialect compares 13014 with "VF" and "VG".
        /// </summary>
        private void ParseMeasuringStrategy( InspectionPlanCharacteristic characteristic, string[] line )
        {
            if ( line.Length <= 21 || string.IsNullOrWhiteSpace( line[ 21 ] ) || !MeasuringStrategies.ContainsKey( line[ 21 ] ) )
                return;

            characteristic[ 13014 ] = MeasuringStrategies[ line[ 21 ] ];
        }

        /// <summary>
        /// Decodes the integer bit field in column 16 into flag attributes. It returns false only
        /// when bit 0x02 is set, and ParseCharacteristic then drops the line. Files older than
        /// 3.1.6, lines without column 16 and non-numeric values return true with nothing set,
        /// while an empty column counts as 0.
        /// </summary>
        private bool ParseLayerAttributes( InspectionPlanCharacteristic characteristic, string[] line )
        {
            if ( Version < Version316 )
                return true;

            if ( line.Length <= 16 )
                return true;

            var layerValue = line[ 16 ];

            if ( string.IsNullOrEmpty( layerValue ) )
                layerValue = "0";

            int layerAttributes;

            if ( int.TryParse( layerValue, out layerAttributes ) )
            {
                // Lout.MainValue
                if ( ( layerAttributes & 0x01 ) > 0 )
                {
                    // =1 => Lout.MainValue = on
                    characteristic[ 2555 ] = "1";
                    // 2582 always receives the same value as 2555.
                    characteristic[ 2582 ] = "1";
                }
                else
                {
                    characteristic[ 2555 ] = "0";
                    characteristic[ 2582 ] = "0";
                }

                // Lout.PerpResult wird nicht berücksichtigt (doppelter Messpunkt)
                if ( ( layerAttributes & 0x02 ) > 0 )
                    return false;

                if ( ( layerAttributes & 0x04 ) > 0 )
                    characteristic[2581] = "1";
                else
                    characteristic[2581] = "0";

                if ( ( layerAttributes & 0x08 ) > 0 )
                    characteristic[ 2580 ] = "1";
                else
                    characteristic[ 2580 ] = "0";

                // Bit 8 := Zeitbasierte Messung ohne Raster
                if ( ( layerAttributes & 0x100 ) > 0 )
                    characteristic[ 2584 ] = "1";
                else
                    characteristic[ 2584 ] = "0";

                // Read Bits 4-6
                var messinstanz = 1 + ( ( layerAttributes >> 4 ) & 0x07 );

                // Bits 4 to 6 give 0 to 7, so messinstanz is 1 to 8 and 6 to 8 fall back to 0.
                // E.g. 0x30 gives 3 + 1 = 4, while 0x70 gives 8 and becomes 0.
                if ( messinstanz < 0 || messinstanz > 5 )
                    messinstanz = 0;  // Messgeraet ignorieren

                // Invariant culture keeps the stored number free of locale formatting.
                characteristic[ 2570 ] = messinstanz.ToString( CultureInfo.InvariantCulture );
            }

            return true;
        }

        /// <summary>
        /// For pt rows whose name in column 1 is exactly 19 characters, stores its first 14
        /// characters in 12360; other rows leave 12360 unset here.
        /// </summary>
        private static void ParseFeatureName( InspectionPlanCharacteristic characteristic, string[] line )
        {
            if ( line.Length > 1 && line[ 0 ].Equals( "pt", StringComparison.OrdinalIgnoreCase ) && line[ 1 ].Length == 19 )
            {
                var str = line[ 1 ].Substring( 0, 14 );

                characteristic[ 12360 ] = str;
            }
        }

        /// <summary>
        /// Returns null and adds nothing when the line is null, has 16 or fewer columns, has an
        /// empty name, or ParseLayerAttributes rejects it. ParseMeasuringStrategy runs before
        /// CreateFeatures, so 13014 is already set when the feature parsers run. The main
        /// characteristic goes into the list before its coordinate and feature children.
        /// </summary>
        public override InspectionPlanCharacteristic ParseCharacteristic( string[] line, string[] oprLine, List<InspectionPlanCharacteristic> characteristics )
        {
            if ( line == null || line.Length <= 16 || string.IsNullOrEmpty( line[ 1 ] ) )
                return null;

            var characteristic = new InspectionPlanCharacteristic( ) { Uuid = Guid.NewGuid( ) };

            // Column 1 becomes the name, placed under the parent of the new characteristic's
            // current path.
            characteristic.SetName( characteristic.Path.ParentPath, line[ 1 ] );

            ParseCoordinates( characteristic, line );

            // 2006 starts at "0"; ApplyTolerance overwrites it when it is applied to this
            // characteristic.
            characteristic[ 2006 ] = "0";

            if ( !string.IsNullOrWhiteSpace( CurrentMeasurementProgram ) )
                characteristic[ 13010 ] = CurrentMeasurementProgram;

            ParseFeatureName( characteristic, line );
            ParseSectionalPlane( characteristic, line );
            ParseMeasuringStrategy( characteristic, line );

            if ( !ParseLayerAttributes( characteristic, line ) )
                return null;

            ParseOrientation( characteristic, line );
            ParseTextValues( characteristic, line );

            characteristics.Add( characteristic );

            var oprType = ParseOperation( characteristic, oprLine );

            characteristics.AddRange( CreateCoordinates( characteristic, line ) );
            characteristics.AddRange( CreateFeatures( characteristic, line, oprType, oprLine ) );

            return characteristic;
        }

        /// <summary>
        /// Stamps every collected characteristic with the current measurement program, when one is
        /// set, then adds or merges the whole list into the result's inspection plan in one call.
        /// </summary>
        public override void FinalizeAlignmentsForCharacteristics( SolnedorCsvImportResult result, List<InspectionPlanCharacteristic> characteristics )
        {
            foreach ( var characteristic in characteristics )
            {
                if ( !string.IsNullOrWhiteSpace( CurrentMeasurementProgram ) )
                    characteristic[ 13010 ] = CurrentMeasurementProgram;
            }

            result.InspectionPlan.AddOrMergeRange( characteristics, null );
        }

        /// <summary>
        /// "NOTOL" returns true without touching any attribute. A known name writes its limits to
        /// both 2112/2113 and 2110/2111, sets 2006 from IsControlItem and returns HasTolerance. An
        /// unknown name writes DefaultTolerance's limits to 2110/2111 only, sets 2006 to "0" and
        /// returns false.
        /// </summary>
        public override bool ApplyTolerance( InspectionPlanCharacteristic characteristic, string toleranceName, SolnedorToleranceType type )
        {
            var control = false;

            if ( toleranceName == "NOTOL" )
                return true;

            if ( Tolerances.ContainsKey( toleranceName ) )
            {
                var solnedorTolerance = Tolerances[ toleranceName ];

                characteristic[ 2112 ] = GetLowerTolerance( solnedorTolerance, type );
                characteristic[ 2113 ] = GetUpperTolerance( solnedorTolerance, type );
                characteristic[ 2110 ] = GetLowerTolerance( solnedorTolerance, type );
                characteristic[ 2111 ] = GetUpperTolerance( solnedorTolerance, type );

                control = solnedorTolerance.HasTolerance( type, Tolerances );

                characteristic[ 2006 ] = solnedorTolerance.IsControlItem( type, Tolerances ) ? "1" : "0";

                // For groups, members' alignment names are copied to 2511.
                if ( solnedorTolerance is SolnedorToleranceGroup )
                    ApplyAlignmentToTolerances( solnedorTolerance as SolnedorToleranceGroup, characteristic );
            }
            else
            {
                characteristic[ 2110 ] = GetLowerTolerance( DefaultTolerance, type );
                characteristic[ 2111 ] = GetUpperTolerance( DefaultTolerance, type );
                characteristic[ 2006 ] = "0";
            }

            return control;
        }

        /// <summary>
        /// Walks member names in order, so when several members have an alignment name the last one
        /// wins. Each member name is read by indexer without a ContainsKey check, so it is expected
        /// to be a key in Tolerances.
        /// </summary>
        private void ApplyAlignmentToTolerances( SolnedorToleranceGroup toleranceGroup, InspectionPlanCharacteristic characteristic )
        {
            foreach ( var toleranceName in toleranceGroup.Tolerances )
            {
                var childTolerance = Tolerances[ toleranceName ];
                if ( childTolerance.HasAlignmentName( ) )
                    characteristic[ 2511 ] = childTolerance.AlignmentName;
            }
        }

        /// <summary>
        /// Lowest file version for which ParseLayerAttributes reads column 16.
        /// </summary>
        private static readonly Version Version316 = new Version( 3, 1, 6 );
    }
}
