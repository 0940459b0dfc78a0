/*
 * Turns the split columns of a CSV inspection-plan line into inspection plan characteristics.
 * ParseCharacteristic creates a parent characteristic and copies nominal coordinates, orientation
 * and texts into it. It then reads an operation code from a second line. Next it adds child
 * characteristics for the X, Y and Z coordinates, plus feature characteristics from a parser
 * chosen by the line's type column. Subclasses change the result through the virtual flags and
 * hooks. The lookup dictionaries Tolerances and Texts, and the properties CurrentSet and
 * DefaultTolerance, must be filled before parsing, because the shared helpers read them while they
 * build each characteristic.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv;

internal abstract class SolnedorCsvParser
{
    /// <summary>
    /// The keys are upper case because ParseOperation upper-cases column 2 of the operation line
    /// before the lookup. Both "SYM" and "SYM1_Y" map to the same Sym value.
    /// </summary>
    private static readonly Dictionary<string, CharacteristicOperationType> Operations = new()
    {
        { "ANG", CharacteristicOperationType.Ang },
        { "CIR", CharacteristicOperationType.Circle },
        { "CORN", CharacteristicOperationType.Cornerpoint },
        { "CUT", CharacteristicOperationType.Cutpoint },
        { "DIST", CharacteristicOperationType.Dist },
        { "LN", CharacteristicOperationType.Ln },
        { "MOV", CharacteristicOperationType.Mov },
        { "PLN", CharacteristicOperationType.Pln },
        { "PROJ", CharacteristicOperationType.Proj },
        { "SYM", CharacteristicOperationType.Sym },
        { "SYM1_Y", CharacteristicOperationType.Sym },
        { "VWG_REF", CharacteristicOperationType.VwgRef },
        { "VWG_DIST_PT_PLN", CharacteristicOperationType.VwgDistPtPln },
        { "VWG_DIST_PT_2PT", CharacteristicOperationType.VwgDistPt2pt },
        { "VWG_DIST_PT_3PT", CharacteristicOperationType.VwgDistPt3pts },
        { "VWG_POS_SQUARE", CharacteristicOperationType.VwgPosSquare },
        { "VWG_PROFILE", CharacteristicOperationType.VwgProfile },
        { "VWG_WORST", CharacteristicOperationType.VwgWorst },
        { "VWG_CIR_CURVE", CharacteristicOperationType.VwgCirCurve }
    };

    /// <summary>
    /// Set once in the constructor. The base NeedMirror returns it unchanged for every
    /// characteristic.
    /// </summary>
    protected readonly bool MirrorCharacteristics;
    /// <summary>
    /// Used by ApplyTolerance when a tolerance name is not in Tolerances. If it is null, the lower
    /// and upper values become empty strings rather than throwing.
    /// </summary>
    protected SolnedorTolerance DefaultTolerance;
    public Dictionary<string, SolnedorCharacteristicIdentification> Identifications { get; set; } = new();
    /// <summary>
    /// Maps a key from column 20 of a characteristic line to up to three text values, which
    /// ParseTextValues writes into attributes 13001 to 13003.
    /// </summary>
    public Dictionary<string, string[]> Texts { get; set; } = new();
    /// <summary>
    /// Looked up by the tolerance name in column 15. The whole dictionary is also handed to each
    /// tolerance's own methods when they compute limits.
    /// </summary>
    public Dictionary<string, SolnedorTolerance> Tolerances { get; set; } = new();
    public Dictionary<string, string> MeasuringStrategies { get; set; } = new();
    /// <summary>
    /// Keyed by the lower-cased type in column 0, after CreateFeatures removes any "-c" suffix.
    /// "pt" and "bpt" share a point parser, and "dist" and "adis" share a distance parser. Each
    /// parser instance belongs to this parser object.
    /// </summary>
    protected readonly Dictionary<string, SolnedorFeatureParser> FeatureParsers = new()
    {
        { "pt", new SolnedorPointParser() },
        { "bpt", new SolnedorPointParser() },
        { "ln", new SolnedorLineParser() },
        { "cir", new SolnedorCircleParser() },
        { "slt", new SolnedorSlotParser() },
        { "pln", new SolnedorPlaneParser() },
        { "cyl", new SolnedorCylinderParser() },
        { "sph", new SolnedorSphereParser() },
        { "con", new SolnedorConeParser() },
        { "hex", new SolnedorHexagonParser() },
        { "ell", new SolnedorEllipseParser() },
        { "dist", new SolnedorDistanceParser() },
        { "adis", new SolnedorDistanceParser() },
        { "udf", new SolnedorUndefinedParser() },
    };
    protected ISolnedorAlignmentParser AlignmentParser;
    /// <summary>
    /// Only the mirror flag and the alignment parser come in here. Tolerances, texts and the
    /// current set are filled through the public properties afterwards.
    /// </summary>
    protected SolnedorCsvParser(bool mirrorCharacteristics, ISolnedorAlignmentParser alignmentParser)
    {
        MirrorCharacteristics = mirrorCharacteristics;
        AlignmentParser = alignmentParser;
    }

    /// <summary>
    /// These defaults describe the base format, and subclasses override them. AlwaysAddCoordinates,
    /// AddCharacteristicsWithoutTolerances, ApplyTolerancesToGroup, MeasuredValuesAreAbsolute and
    /// AppendCoordinateNames all steer CreateCoordinates.
    /// </summary>
    public virtual bool CorrectCharacteristicsWithoutDirection => false; 
    public virtual bool AddCharacteristicsWithoutTolerances => false;
    public virtual bool AlwaysAddCoordinates => false;
    public virtual bool ApplyTolerancesToGroup => false;
    public virtual bool MeasuredValuesAreAbsolute => false;
    public virtual bool AppendCoordinateNames => true;
    public virtual bool CharacteristicsMeasuredOnBothSides => true;
    public virtual bool ToleratePosition => false;
    public string CurrentMeasurementProgram { get; set; }
    public Version Version { get; set; }
    /// <summary>
    /// ParseCoordinates writes this into attribute 2342 of every parent characteristic, so it has
    /// to be set before the lines of a set are parsed.
    /// </summary>
    public string CurrentSet { get; set; }

    /// <summary>
    /// Hook called by AdjustCharacteristics for every characteristic; the base version returns the
    /// path unchanged.
    /// </summary>
    public virtual PathInformation AdjustPath(PathInformation characteristicPath, string extension)
    {
        return characteristicPath;
    }
        
    /// <summary>
    /// Swaps L and R at two fixed positions: index 1 always, and index 10 when the name has at
    /// least 11 characters. For example, "AL12345678R9" becomes "AR12345678L9". The swapped letter
    /// is always upper case, so "al..." gives "aR...". Other letters at those positions stay as
    /// they are.
    /// </summary>
    public virtual string MirrorName(string name, string mirrorExtension = null)
    {
        if (string.IsNullOrEmpty(name))
        {
            return name;
        }

        var dirTag = name.Substring(1, 1);
        var sideTag = name.Length >= 11 ? name.Substring(10, 1) : "";
        
        if (string.Equals(dirTag, "L", StringComparison.OrdinalIgnoreCase))
        {
            dirTag =  "R";
        } 
        else if (string.Equals(dirTag, "R", StringComparison.OrdinalIgnoreCase))
        {
            dirTag =  "L"; 
        }

        if (!string.IsNullOrEmpty(sideTag))
        {
            if (string.Equals(sideTag, "L", StringComparison.OrdinalIgnoreCase))
            {
                sideTag = "R";
            }
            else if (string.Equals(sideTag, "R", StringComparison.OrdinalIgnoreCase))
            {
                sideTag = "L";
            }
        }

        // With a mirror extension, the name is rebuilt only when the swapped direction letter
        // equals it exactly, case included. With extension "R", "AL..." is renamed, but "AR..."
        // would become "L", which does not match, so the original name is returned.
        if (mirrorExtension == null || string.Equals(mirrorExtension, dirTag))
        {
            if (string.IsNullOrEmpty(sideTag))
            {
                name = name.Substring(0, 1) + dirTag + name.Substring(2);
            }
            else
            {
                // The 8-character middle piece covers indexes 2 to 9, so index 10 carries the
                // swapped side letter and everything from index 11 is kept.
                name = name.Substring(0, 1) + dirTag + name.Substring(2, 8) + sideTag + name.Substring(11);
            }
        
        }

        return name;
    }

    /// <summary>
    /// Reads attribute 2544, which ParseCoordinates fills from column 3. CreateCoordinates treats
    /// that same column as the Y value. A value that does not parse gives false, so such a
    /// characteristic counts as neither left nor right, and a value of zero does the same.
    /// </summary>
    public virtual bool IsLeftCharacteristic(InspectionPlanBase item)
    {
        var result = false;

        if (double.TryParse(item[2544u], NumberStyles.Float, CultureInfo.InvariantCulture, out var x))
        {
            result = x < 0;
        }

        return result;
    }

    public virtual bool IsRightCharacteristic(InspectionPlanBase item)
    {
        var result = false;

        if (double.TryParse(item[2544u], NumberStyles.Float, CultureInfo.InvariantCulture, out var x))
        {
            result = x > 0;
        }

        return result;
    }

    public virtual bool NeedMirror(InspectionPlanCharacteristic characteristic) => MirrorCharacteristics;

    /// <summary>
    /// Rewrites each characteristic's path through AdjustPath. The result argument is not used by
    /// the base version.
    /// </summary>
    public virtual void AdjustCharacteristics(SolnedorCsvImportResult result, InspectionPlanCharacteristic[] characteristics, string extension)
    {
        foreach (var characteristic in characteristics)
        {
            characteristic.Path = AdjustPath(characteristic.Path, extension);
        }
    }

    /// <summary>
    /// Column 2 must hold an integer, since int.Parse throws on anything else.
    /// </summary>
    public virtual int GetCurrentSetCounter(string[] line) => int.Parse(line[2]);

    /// <summary>
    /// Returns true for "NOTOL" without writing any attribute, which makes CreateCoordinates keep
    /// that coordinate. For a known name, it writes the same lower and upper limits into both
    /// attribute pairs 2112/2113 and 2110/2111. It returns the tolerance's HasTolerance result and
    /// sets 2006 to "1" or "0". For an unknown name, only 2110/2111 are filled from
    /// DefaultTolerance, 2006 is "0", and the result is false.
    /// </summary>
    public virtual bool ApplyTolerance(InspectionPlanCharacteristic characteristic, string toleranceName, SolnedorToleranceType type)
    {
        var toleranceIsZero = false;
            
        if (toleranceName == "NOTOL")
        {
            return true;
        }

        if (Tolerances.ContainsKey(toleranceName))
        {
            var tolerance = Tolerances[toleranceName];
            characteristic[2112u] = GetLowerTolerance(tolerance, type);
            characteristic[2113u] = GetUpperTolerance(tolerance, type);
            characteristic[2110u] = GetLowerTolerance(tolerance, type);
            characteristic[2111u] = GetUpperTolerance(tolerance, type);
            toleranceIsZero = tolerance.HasTolerance(type, Tolerances);
            characteristic[2006u] = tolerance.IsControlItem(type, Tolerances) ? "1" : "0";
        }
        else
        {
            characteristic[2110u] = GetLowerTolerance(DefaultTolerance, type);
            characteristic[2111u] = GetUpperTolerance(DefaultTolerance, type);
            characteristic[2006u] = "0";
        }

        return toleranceIsZero;
    }

    /// <summary>
    /// Formats with the invariant culture so decimals always use a dot. A null tolerance or a null
    /// limit yields an empty string.
    /// </summary>
    public string GetLowerTolerance(SolnedorTolerance tol, SolnedorToleranceType type) =>
        (tol?.GetLowerTolerance(type, Tolerances))?.ToString(CultureInfo.InvariantCulture) ?? "";



    public string GetUpperTolerance(SolnedorTolerance tol, SolnedorToleranceType type) =>
        tol?.GetUpperTolerance(type, Tolerances)?.ToString(CultureInfo.InvariantCulture) ?? "";

    public virtual SolnedorCharacteristicIdentification GetIdentification(string[] line) => null;

    /// <summary>
    /// Needs at least 21 columns and a non-empty key in column 20 that exists in Texts. Each of the
    /// first three entries is written only when non-empty, so an empty entry leaves the attribute
    /// untouched.
    /// </summary>
    public virtual void ParseTextValues(InspectionPlanCharacteristic characteristic, string[] line)
    {
        if (line.Length > 20 && !string.IsNullOrEmpty(line[20]) && Texts.ContainsKey(line[20]))
        {
            var texts = Texts[line[20]];
            if (texts.Length > 0 && !string.IsNullOrEmpty(texts[0]))
            {
                characteristic[13001u] = texts[0];
            }

            if (texts.Length > 1 && !string.IsNullOrEmpty(texts[1]))
            {
                characteristic[13002u] = texts[1];
            }

            if (texts.Length > 2 && !string.IsNullOrEmpty(texts[2]))
            {
                characteristic[13003u] = texts[2];
            }
        }
    }
    /// <summary>
    /// Expects at least 17 columns, since it reads up to index 16. ParseCharacteristic checks this
    /// before calling it.
    /// </summary>
    protected void ParseCoordinates(InspectionPlanCharacteristic characteristic, string[] line)
    {
        characteristic[2543u] = line[2];
        characteristic[2544u] = line[3];
        characteristic[2545u] = line[4];
        characteristic[2540u] = line[5];
        characteristic[2541u] = line[6];
        characteristic[2542u] = line[7];
        characteristic[2542u] = line[7];
        characteristic[2555u] = line[16];
        characteristic[2342u] = CurrentSet;
    }    
    /// <summary>
    /// The value in column 14 is trimmed and compared without regard to case. Any text other than
    /// inner or outer, including an empty one, gives "0".
    /// </summary>
    protected static void ParseOrientation(InspectionPlanCharacteristic characteristic, IReadOnlyList<string> line)
    {
        if (line[14].Trim().Equals("inner", StringComparison.OrdinalIgnoreCase))
        {
            characteristic[2299u] = 2.ToString(CultureInfo.InvariantCulture);
        }
        else if (line[14].Trim().Equals("outer", StringComparison.OrdinalIgnoreCase))
        {
            characteristic[2299u] = 1.ToString(CultureInfo.InvariantCulture);
        }
        else
        {
            characteristic[2299u] = 0.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A null operation line or an unknown code gives an empty or unmatched key and returns null,
    /// leaving attributes 12361 and 13014 unset. A matched code stores the enum's integer value in
    /// 12361. Only Dist, Sym and Ang also set 13014.
    /// </summary>
    protected static CharacteristicOperationType? ParseOperation(InspectionPlanCharacteristic characteristic, IReadOnlyList<string> oprLine)
    {
        var key = oprLine?[2].ToUpper() ?? ""; 
                    
        if (!Operations.ContainsKey(key))
        {
            return null;
        }
                
        var operation = Operations[key];

        characteristic[12361u] = ((int)operation).ToString(CultureInfo.InvariantCulture);
                    
        switch (operation)
        {
            case CharacteristicOperationType.Dist:
                characteristic[13014u] = "VA";
                break;
            case CharacteristicOperationType.Sym:
                characteristic[13014u] = "VC";
                break;
            case CharacteristicOperationType.Ang:
                characteristic[13014u] = "VD";
                break;
        }

        return operation;
    }
        
    /// <summary>
    /// Each coordinate starts from a copy of the parent's attribute array, so setting an attribute
    /// on one coordinate does not change the parent or its siblings. Columns 2, 3 and 4 give the X,
    /// Y and Z values.
    /// </summary>
    protected IEnumerable<InspectionPlanCharacteristic> CreateCoordinates(InspectionPlanCharacteristic characteristic, string[] line)
    {
        var result = new List<InspectionPlanCharacteristic>();
        var coordX = new InspectionPlanCharacteristic { Uuid = Guid.NewGuid() };
        var coordY = new InspectionPlanCharacteristic { Uuid = Guid.NewGuid() };
        var coordZ = new InspectionPlanCharacteristic { Uuid = Guid.NewGuid() };

        coordX.Attributes = (Attribute[])characteristic.Attributes.Clone();
        coordY.Attributes = (Attribute[])characteristic.Attributes.Clone();
        coordZ.Attributes = (Attribute[])characteristic.Attributes.Clone();

        coordX[2100u] = line[2];
        coordY[2100u] = line[3];
        coordZ[2100u] = line[4];

        // When values are not absolute, 2101 is "0" for every axis. When they are absolute, it
        // repeats the column value stored in 2100.
        if (MeasuredValuesAreAbsolute)
        {
            coordX[2101u] = line[2];
            coordY[2101u] = line[3];
            coordZ[2101u] = line[4];
        }
        else
        {
            coordX[2101u] = "0";
            coordY[2101u] = "0";
            coordZ[2101u] = "0";
        }

        coordX[2004u] = "X";
        coordY[2004u] = "Y";
        coordZ[2004u] = "Z";
            
        // With a name like "P1" in column 1, the children are named "P1.X", "P1.Y" and "P1.Z".
        // Otherwise they are named only by the axis.
        if (AppendCoordinateNames)
        {
            coordX.SetName(characteristic.Path, line[1] + ".X");
            coordY.SetName(characteristic.Path, line[1] + ".Y");
            coordZ.SetName(characteristic.Path, line[1] + ".Z");
        }
        else
        {
            coordX.SetName(characteristic.Path, "X");
            coordY.SetName(characteristic.Path, "Y");
            coordZ.SetName(characteristic.Path, "Z");
        }

        // All three axes use the tolerance named in column 15, each with its own axis type. A
        // coordinate is added only if ApplyTolerance returned true or one of the two add flags is
        // set.
        var added = ApplyTolerance(coordX, line[15], SolnedorToleranceType.CoordTolX);
        if (added || AlwaysAddCoordinates || AddCharacteristicsWithoutTolerances)
        {
            result.Add(coordX);
        }

        // When several axes qualify, each one overwrites the parent's 2112/2113 in turn, so the Z
        // limits win over Y, and Y over X.
        if (added && ApplyTolerancesToGroup)
        {
            characteristic[2112u] = coordX[2112];
            characteristic[2113u] = coordX[2113];
        }

        added = ApplyTolerance(coordY, line[15], SolnedorToleranceType.CoordTolY);

        if (added || AlwaysAddCoordinates || AddCharacteristicsWithoutTolerances)
        {
            result.Add(coordY);
        }

        if (added && ApplyTolerancesToGroup)
        {
            characteristic[2112u] = coordY[2112];
            characteristic[2113u] = coordY[2113];
        }

        added = ApplyTolerance(coordZ, line[15], SolnedorToleranceType.CoordTolZ);

        if (added || AlwaysAddCoordinates || AddCharacteristicsWithoutTolerances)
        {
            result.Add(coordZ);
        }

        if (added && ApplyTolerancesToGroup)
        {
            characteristic[2112u] = coordZ[2112];
            characteristic[2113u] = coordZ[2113];
        }

        return result;
    }

    /// <summary>
    /// The type column is lower-cased, and a trailing "-c" is removed when more remains. For
    /// example, "CIR-C" gives "cir". A bare "-c" stays as it is. An unknown type gives no feature
    /// characteristics.
    /// </summary>
    protected IEnumerable<InspectionPlanCharacteristic> CreateFeatures(InspectionPlanCharacteristic characteristic, string[] line, CharacteristicOperationType? operation, string[] oprLine)
    {
        var key = line[0].ToLower();
        if (key.EndsWith("-c") && key.Length > 2)
        {
            key = key.Remove(key.Length - 2, 2);
        }

        if (FeatureParsers.TryGetValue(key, out var parser) && parser != null)
        {
            return parser.Parse(characteristic, line, operation, oprLine, this);
        }

        return Array.Empty<InspectionPlanCharacteristic>();
    }

    /// <summary>
    /// Returns null without adding anything if the line is null, has 16 or fewer columns, or has an
    /// empty name in column 1. The parent is added to the list before its coordinates and features,
    /// so it always comes first. The operation is parsed before the features are created, because
    /// the feature parser receives it.
    /// </summary>
    public virtual InspectionPlanCharacteristic ParseCharacteristic(string[] line, string[] oprLine, List<InspectionPlanCharacteristic> characteristics)
    {
        if (line == null || line.Length <= 16 || string.IsNullOrEmpty(line[1]))
        {
            return null;
        }
                
        var characteristic = new InspectionPlanCharacteristic {Uuid = Guid.NewGuid()};
        characteristic.SetName(characteristic.Path.ParentPath, line[1]);

        // Nominal x, y, z
        ParseCoordinates(characteristic, line);

        // Inner = 2 Outer = 1
        ParseOrientation(characteristic, line);
            
        // Comment
        ParseTextValues(characteristic, line);

        // Add characteristic
        characteristics.Add(characteristic);

        // checkoperation
        var operation = ParseOperation(characteristic, oprLine);

        // x, y, z coordinates
        characteristics.AddRange(CreateCoordinates(characteristic, line));
            
        // point, line, circle, plane or cylinder
        characteristics.AddRange(CreateFeatures(characteristic, line, operation, oprLine));


        return characteristic;
    }

    /// <summary>
    /// Passes straight through to the alignment parser given to the constructor, using the same
    /// characteristics list.
    /// </summary>
    public void ParseAlignments(IList<SolnedorDataItem> data, int lineNumber, List<InspectionPlanCharacteristic> characteristics)
    {
        AlignmentParser.ParseAlignments(data, lineNumber, characteristics);
    }

    /// <summary>
    /// Hook run after parsing; the base version does nothing.
    /// </summary>
    public virtual void FinalizeAlignmentsForCharacteristics(SolnedorCsvImportResult result, List<InspectionPlanCharacteristic> characteristics)
    {
    }
}

/// <summary>
/// Keeps a raw CSV line next to its split columns. ParseAlignments passes a list of these items to
/// the alignment parser.
/// </summary>
public class SolnedorDataItem
{
    public SolnedorDataItem(string complete, string[] split)
    {
        Complete = complete;
        Split = split;
    }

    public string Complete { get; }
    public string[] Split { get; }
}
