/*
 * Holds fixed lookup tables that give, for each numeric definition ID, the ordered list of
 * HolosDefinitionBlock objects to use for nominal data and a second list for actual data. A third
 * table maps each EnumHolosTolerances member to a short suffix string. Each block takes leading
 * integer arguments and a list of HolosDefinitionEntry items. Each entry pairs a position index or
 * a string key with either a target block name or a tolerance plus a target property name,
 * sometimes with an operator. Blocks are built once as static fields and shared by reference
 * across many ID lists. Callers reach the tables through the two TryGet methods and
 * GetToleranceExtension.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Holos.Definitions {
    /// <summary>
    /// All members are static and readonly, so the tables are built once, when the class is first
    /// used, and shared by every caller. Static field initializers run in textual order, which is
    /// why every block field is declared before the two dictionaries that reference it. A
    /// dictionary moved above a block it lists would store null in that list.
    /// </summary>
    public static class HolosDefinitions {
        #region private constants
        /// <summary>
        /// Indexes 0 to 2 each feed two places: a target block (XPosition, YPosition, ZPosition)
        /// and the TargetValue of CorX, CorY or CorZ. Indexes 3 to 10 are lower/upper allowance
        /// pairs in X, Y, Z, D order, so index 7 maps to CorZ LowerAllowance and index 8 to CorZ
        /// UpperAllowance. CorD's TargetValue is the one value here chosen by the key "0" rather
        /// than by an index. The trailing X, Y and Z key entries set each axis tolerance's
        /// Direction.
        /// </summary>
        private static readonly HolosDefinitionBlock _PositionNominalBlock = new HolosDefinitionBlock( 3, 8, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, targetBlockName: "XPosition"),
            new HolosDefinitionEntry( index: 1, targetBlockName: "YPosition" ),
            new HolosDefinitionEntry( index: 2, targetBlockName: "ZPosition" ),
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.CorX, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( index: 1, tolerance: EnumHolosTolerances.CorY, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( index: 2, tolerance: EnumHolosTolerances.CorZ, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( key: "0", tolerance: EnumHolosTolerances.CorD, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( index: 3, tolerance: EnumHolosTolerances.CorX, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 4, tolerance: EnumHolosTolerances.CorX, targetPropertyName: "UpperAllowance" ),
            new HolosDefinitionEntry( index: 5, tolerance: EnumHolosTolerances.CorY, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 6, tolerance: EnumHolosTolerances.CorY, targetPropertyName: "UpperAllowance" ),
            new HolosDefinitionEntry( index: 7, tolerance: EnumHolosTolerances.CorZ, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 8, tolerance: EnumHolosTolerances.CorZ, targetPropertyName: "UpperAllowance" ),
            new HolosDefinitionEntry( index: 9, tolerance: EnumHolosTolerances.CorD, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 10, tolerance: EnumHolosTolerances.CorD, targetPropertyName: "UpperAllowance" ),

            new HolosDefinitionEntry( key: "X", tolerance: EnumHolosTolerances.CorX, targetPropertyName: "Direction" ),
            new HolosDefinitionEntry( key: "Y", tolerance: EnumHolosTolerances.CorY, targetPropertyName: "Direction" ),
            new HolosDefinitionEntry( key: "Z", tolerance: EnumHolosTolerances.CorZ, targetPropertyName: "Direction" )
        });

        /// <summary>
        /// Twelve indexes in groups of three, each group being TargetValue, LowerAllowance,
        /// UpperAllowance for one tolerance in DistX, DistY, DistZ, Dist order. The tolerance is
        /// index / 3 and the property is index % 3; for example index 4 gives group 1 (DistY) and
        /// position 1 (LowerAllowance). Unlike the position block, no index here feeds a target
        /// block name, and the first constructor argument is 4 rather than 3.
        /// </summary>
        private static readonly HolosDefinitionBlock _DistanceNominalBlock = new HolosDefinitionBlock( 4, 8, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.DistX, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( index: 1, tolerance: EnumHolosTolerances.DistX, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 2, tolerance: EnumHolosTolerances.DistX, targetPropertyName: "UpperAllowance" ),
            new HolosDefinitionEntry( index: 3, tolerance: EnumHolosTolerances.DistY, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( index: 4, tolerance: EnumHolosTolerances.DistY, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 5, tolerance: EnumHolosTolerances.DistY, targetPropertyName: "UpperAllowance" ),
            new HolosDefinitionEntry( index: 6, tolerance: EnumHolosTolerances.DistZ, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( index: 7, tolerance: EnumHolosTolerances.DistZ, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 8, tolerance: EnumHolosTolerances.DistZ, targetPropertyName: "UpperAllowance" ),
            new HolosDefinitionEntry( index: 9, tolerance: EnumHolosTolerances.Dist, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( index: 10, tolerance: EnumHolosTolerances.Dist, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 11, tolerance: EnumHolosTolerances.Dist, targetPropertyName: "UpperAllowance" ),

            new HolosDefinitionEntry( key: "X", tolerance: EnumHolosTolerances.DistX, targetPropertyName: "Direction" ),
            new HolosDefinitionEntry( key: "Y", tolerance: EnumHolosTolerances.DistY, targetPropertyName: "Direction" ),
            new HolosDefinitionEntry( key: "Z", tolerance: EnumHolosTolerances.DistZ, targetPropertyName: "Direction" )
        });

        /// <summary>
        /// Sends indexes 0 to 2 to the XDirection, YDirection and ZDirection target blocks only; no
        /// tolerance property is set from this block.
        /// </summary>
        private static readonly HolosDefinitionBlock _NormalNominalBlock = new HolosDefinitionBlock( 3, 8, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, targetBlockName: "XDirection" ),
            new HolosDefinitionEntry( index: 1, targetBlockName: "YDirection" ),
            new HolosDefinitionEntry( index: 2, targetBlockName: "ZDirection" )
        });

        /// <summary>
        /// Has an empty entry list, so it names no index or key, yet it still holds its slot in the
        /// ordered nominal lists for IDs 104, 106, 107, 109, 110 and 202.
        /// </summary>
        private static readonly HolosDefinitionBlock _DirNominalBlock = new HolosDefinitionBlock(3, 8, new List<HolosDefinitionEntry> {
        });
        /// <summary>
        /// Indexes 0, 1 and 2 are each read twice, once for Radius and once for Diameter. Index 0
        /// also goes to both the Radius and the Diameter target blocks. Every Diameter entry
        /// carries a StringTokenMultiplyOperator built with 2. Keeping both tolerances on the same
        /// indexes means Radius and Diameter come from the same three source positions.
        /// </summary>
        private static readonly HolosDefinitionBlock _RadiusNominalBlock = new HolosDefinitionBlock( 1, 2, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, targetBlockName: "Radius" ),
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Radius, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( index: 1, tolerance: EnumHolosTolerances.Radius, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 2, tolerance: EnumHolosTolerances.Radius, targetPropertyName: "UpperAllowance" ),
            new HolosDefinitionEntry( index: 0, targetBlockName: "Diameter", @operator: new StringTokenMultiplyOperator( 2 ) ),
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Diameter, targetPropertyName: "TargetValue", @operator: new StringTokenMultiplyOperator( 2 ) ),
            new HolosDefinitionEntry( index: 1, tolerance: EnumHolosTolerances.Diameter, targetPropertyName: "LowerAllowance", @operator: new StringTokenMultiplyOperator( 2 ) ),
            new HolosDefinitionEntry( index: 2, tolerance: EnumHolosTolerances.Diameter, targetPropertyName: "UpperAllowance", @operator: new StringTokenMultiplyOperator( 2 ) ),
        });

        /// <summary>
        /// Index 0 feeds both the Length target block and the Length TargetValue; indexes 1 and 2
        /// give its LowerAllowance and UpperAllowance. Only ID 106 lists it.
        /// </summary>
        private static readonly HolosDefinitionBlock _LengthNominalBlock = new HolosDefinitionBlock( 1, 2, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, targetBlockName: "Length" ),
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Length, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( index: 1, tolerance: EnumHolosTolerances.Length, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 2, tolerance: EnumHolosTolerances.Length, targetPropertyName: "UpperAllowance" )
        });

        /// <summary>
        /// Same shape as the length block but for the Width tolerance, with index 0 going to the
        /// target block named Length2. Only ID 106 lists it.
        /// </summary>
        private static readonly HolosDefinitionBlock _WidthNominalBlock = new HolosDefinitionBlock( 1, 2, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, targetBlockName: "Length2" ),
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Width, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( index: 1, tolerance: EnumHolosTolerances.Width, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 2, tolerance: EnumHolosTolerances.Width, targetPropertyName: "UpperAllowance" )
        });

        /// <summary>
        /// Entry for entry the same as _LengthNominalBlock but a separate instance. ID 107 uses
        /// this one and ID 106 the other, so an edit to one block leaves the other ID unchanged.
        /// </summary>
        private static readonly HolosDefinitionBlock _Length1NominalBlock = new HolosDefinitionBlock( 1, 2, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, targetBlockName: "Length" ),
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Length, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( index: 1, tolerance: EnumHolosTolerances.Length, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 2, tolerance: EnumHolosTolerances.Length, targetPropertyName: "UpperAllowance" )
        });

        /// <summary>
        /// Same content as _WidthNominalBlock, including the Length2 target block and the Width
        /// tolerance, but a separate instance used only by ID 107.
        /// </summary>
        private static readonly HolosDefinitionBlock _Length2NominalBlock = new HolosDefinitionBlock( 1, 2, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, targetBlockName: "Length2" ),
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Width, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( index: 1, tolerance: EnumHolosTolerances.Width, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 2, tolerance: EnumHolosTolerances.Width, targetPropertyName: "UpperAllowance" )
        });

        /// <summary>
        /// Index 0 goes to the Angle target block and the Angle TargetValue, with indexes 1 and 2
        /// as its allowances; only ID 110 lists it.
        /// </summary>
        private static readonly HolosDefinitionBlock _AngleNominalBlock = new HolosDefinitionBlock( 1, 2, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, targetBlockName: "Angle" ),
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Angle, targetPropertyName: "TargetValue" ),
            new HolosDefinitionEntry( index: 1, tolerance: EnumHolosTolerances.Angle, targetPropertyName: "LowerAllowance" ),
            new HolosDefinitionEntry( index: 2, tolerance: EnumHolosTolerances.Angle, targetPropertyName: "UpperAllowance" )
        });

        /// <summary>
        /// Indexes 0 to 2 set the Actual property of CorX, CorY and CorZ. The key entries set
        /// Direction and HolosName for the same three tolerances, with X, Y and Z serving as keys
        /// for both properties. CorD gets no Actual here; on the actual side it is reached only
        /// through the deviation block.
        /// </summary>
        private static readonly HolosDefinitionBlock _PositionActualBlock = new HolosDefinitionBlock( 3, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.CorX, targetPropertyName: "Actual" ),
            new HolosDefinitionEntry( index: 1, tolerance: EnumHolosTolerances.CorY, targetPropertyName: "Actual" ),
            new HolosDefinitionEntry( index: 2, tolerance: EnumHolosTolerances.CorZ, targetPropertyName: "Actual" ),
            new HolosDefinitionEntry( key: "X", tolerance: EnumHolosTolerances.CorX, targetPropertyName: "Direction" ),
            new HolosDefinitionEntry( key: "Y", tolerance: EnumHolosTolerances.CorY, targetPropertyName: "Direction" ),
            new HolosDefinitionEntry( key: "Z", tolerance: EnumHolosTolerances.CorZ, targetPropertyName: "Direction" ),

            new HolosDefinitionEntry( key: "X", tolerance: EnumHolosTolerances.CorX, targetPropertyName: "HolosName" ),
            new HolosDefinitionEntry( key: "Y", tolerance: EnumHolosTolerances.CorY, targetPropertyName: "HolosName" ),
            new HolosDefinitionEntry( key: "Z", tolerance: EnumHolosTolerances.CorZ, targetPropertyName: "HolosName" )
        });

        /// <summary>
        /// Index 3 gives CorD its Deviation, the only actual-side entry for CorD. HolosName keys
        /// are FX, FY and FZ for the axes plus a bare F for CorD, while Direction still uses the
        /// plain X, Y, Z keys. It sits last in the actual lists for IDs 101, 102, 105, 106, 107,
        /// 108, 201 and 203.
        /// </summary>
        private static readonly HolosDefinitionBlock _PositionDeviationBlock = new HolosDefinitionBlock( 4, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.CorX, targetPropertyName: "Deviation" ),
            new HolosDefinitionEntry( index: 1, tolerance: EnumHolosTolerances.CorY, targetPropertyName: "Deviation" ),
            new HolosDefinitionEntry( index: 2, tolerance: EnumHolosTolerances.CorZ, targetPropertyName: "Deviation" ),
            new HolosDefinitionEntry( index: 3, tolerance: EnumHolosTolerances.CorD, targetPropertyName: "Deviation" ),
            new HolosDefinitionEntry( key: "X", tolerance: EnumHolosTolerances.CorX, targetPropertyName: "Direction" ),
            new HolosDefinitionEntry( key: "Y", tolerance: EnumHolosTolerances.CorY, targetPropertyName: "Direction" ),
            new HolosDefinitionEntry( key: "Z", tolerance: EnumHolosTolerances.CorZ, targetPropertyName: "Direction" ),

            new HolosDefinitionEntry( key: "FX", tolerance: EnumHolosTolerances.CorX, targetPropertyName: "HolosName" ),
            new HolosDefinitionEntry( key: "FY", tolerance: EnumHolosTolerances.CorY, targetPropertyName: "HolosName" ),
            new HolosDefinitionEntry( key: "FZ", tolerance: EnumHolosTolerances.CorZ, targetPropertyName: "HolosName" ),
            new HolosDefinitionEntry( key: "F", tolerance: EnumHolosTolerances.CorD, targetPropertyName: "HolosName" ),
        });

        /// <summary>
        /// Empty entry list, like _DirActualBlock below; it still holds its slot in the actual
        /// lists for IDs 103, 105, 106, 107, 203 and 221.
        /// </summary>
        private static readonly HolosDefinitionBlock _NormalActualBlock = new HolosDefinitionBlock( 3, new List<HolosDefinitionEntry> {
        });

        /// <summary>
        /// No entries; it appears in the actual lists for IDs 104, 106, 107, 109, 110 and 202,
        /// matching where _DirNominalBlock appears on the nominal side.
        /// </summary>
        private static readonly HolosDefinitionBlock _DirActualBlock = new HolosDefinitionBlock( 3, new List<HolosDefinitionEntry> {
        });
        /// <summary>
        /// Index 0 fills both Radius Actual and Diameter Actual, the latter through a
        /// StringTokenMultiplyOperator built with 2, the same pairing as in the nominal radius
        /// block. HolosName keys are R for Radius and 2R for Diameter.
        /// </summary>
        private static readonly HolosDefinitionBlock _RadiusActualBlock = new HolosDefinitionBlock( 1, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Radius, targetPropertyName: "Actual" ),
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Diameter, targetPropertyName: "Actual", @operator: new StringTokenMultiplyOperator(2) ),

            new HolosDefinitionEntry( key: "R", tolerance: EnumHolosTolerances.Radius, targetPropertyName: "HolosName" ),
            new HolosDefinitionEntry( key: "2R", tolerance: EnumHolosTolerances.Diameter, targetPropertyName: "HolosName" ),
        });

        /// <summary>
        /// Index 0 sets Length Actual, with HolosName key L; used by ID 106 alongside
        /// _WidthActualBlock.
        /// </summary>
        private static readonly HolosDefinitionBlock _LengthActualBlock = new HolosDefinitionBlock( 1, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Length, targetPropertyName: "Actual" ),

            new HolosDefinitionEntry( key: "L", tolerance: EnumHolosTolerances.Length, targetPropertyName: "HolosName" )
        });

        /// <summary>
        /// Index 0 sets Width Actual, with HolosName key B; the ID 106 partner of
        /// _LengthActualBlock.
        /// </summary>
        private static readonly HolosDefinitionBlock _WidthActualBlock = new HolosDefinitionBlock( 1, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Width, targetPropertyName: "Actual" ),

            new HolosDefinitionEntry( key: "B", tolerance: EnumHolosTolerances.Width, targetPropertyName: "HolosName" )
        });

        /// <summary>
        /// Sets the same Length Actual as _LengthActualBlock but with HolosName key D1. ID 107 uses
        /// this block, so IDs 106 and 107 differ here only in the name key.
        /// </summary>
        private static readonly HolosDefinitionBlock _Length1ActualBlock = new HolosDefinitionBlock( 1, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Length, targetPropertyName: "Actual" ),

            new HolosDefinitionEntry( key: "D1", tolerance: EnumHolosTolerances.Length, targetPropertyName: "HolosName" )
        });

        /// <summary>
        /// Index 0 sets Width Actual with HolosName key D2; the ID 107 counterpart to
        /// _WidthActualBlock.
        /// </summary>
        private static readonly HolosDefinitionBlock _Length2ActualBlock = new HolosDefinitionBlock( 1, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Width, targetPropertyName: "Actual" ),

            new HolosDefinitionEntry( key: "D2", tolerance: EnumHolosTolerances.Width, targetPropertyName: "HolosName" )
        });

        /// <summary>
        /// Index 0 sets Angle Actual with HolosName key W; only ID 110 lists it.
        /// </summary>
        private static readonly HolosDefinitionBlock _AngleActualBlock = new HolosDefinitionBlock( 1, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.Angle, targetPropertyName: "Actual" ),

            new HolosDefinitionEntry( key: "W", tolerance: EnumHolosTolerances.Angle, targetPropertyName: "HolosName" )
        });

        /// <summary>
        /// Indexes 0 to 3 give the Actual values of DistX, DistY, DistZ and Dist in that order, so
        /// index 3 is the overall distance. Direction keys are X, Y and Z, while HolosName keys are
        /// DX, DY and DZ, with a bare D for Dist. Only ID 204 uses it, followed by
        /// _DistanceDeviationBlock.
        /// </summary>
        private static readonly HolosDefinitionBlock _DistanceActualBlock = new HolosDefinitionBlock( 4, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.DistX, targetPropertyName: "Actual" ),
            new HolosDefinitionEntry( index: 1, tolerance: EnumHolosTolerances.DistY, targetPropertyName: "Actual" ),
            new HolosDefinitionEntry( index: 2, tolerance: EnumHolosTolerances.DistZ, targetPropertyName: "Actual" ),
            new HolosDefinitionEntry( index: 3, tolerance: EnumHolosTolerances.Dist, targetPropertyName: "Actual" ),
            new HolosDefinitionEntry( key: "X", tolerance: EnumHolosTolerances.DistX, targetPropertyName: "Direction" ),
            new HolosDefinitionEntry( key: "Y", tolerance: EnumHolosTolerances.DistY, targetPropertyName: "Direction" ),
            new HolosDefinitionEntry( key: "Z", tolerance: EnumHolosTolerances.DistZ, targetPropertyName: "Direction" ),

            new HolosDefinitionEntry( key: "DX", tolerance: EnumHolosTolerances.DistX, targetPropertyName: "HolosName" ),
            new HolosDefinitionEntry( key: "DY", tolerance: EnumHolosTolerances.DistY, targetPropertyName: "HolosName" ),
            new HolosDefinitionEntry( key: "DZ", tolerance: EnumHolosTolerances.DistZ, targetPropertyName: "HolosName" ),
            new HolosDefinitionEntry( key: "D", tolerance: EnumHolosTolerances.Dist, targetPropertyName: "HolosName" )
        });

        /// <summary>
        /// Mirrors _PositionDeviationBlock with the Dist tolerances in place of the Cor ones and
        /// the same FX, FY, FZ and F HolosName keys. So key F names CorD in the position block but
        /// Dist here; which one applies depends on the ID whose list is being used.
        /// </summary>
        private static readonly HolosDefinitionBlock _DistanceDeviationBlock = new HolosDefinitionBlock( 4, new List<HolosDefinitionEntry> {
            new HolosDefinitionEntry( index: 0, tolerance: EnumHolosTolerances.DistX, targetPropertyName: "Deviation" ),
            new HolosDefinitionEntry( index: 1, tolerance: EnumHolosTolerances.DistY, targetPropertyName: "Deviation" ),
            new HolosDefinitionEntry( index: 2, tolerance: EnumHolosTolerances.DistZ, targetPropertyName: "Deviation" ),
            new HolosDefinitionEntry( index: 3, tolerance: EnumHolosTolerances.Dist, targetPropertyName: "Deviation" ),
            new HolosDefinitionEntry( key: "X", tolerance: EnumHolosTolerances.DistX, targetPropertyName: "Direction" ),
            new HolosDefinitionEntry( key: "Y", tolerance: EnumHolosTolerances.DistY, targetPropertyName: "Direction" ),
            new HolosDefinitionEntry( key: "Z", tolerance: EnumHolosTolerances.DistZ, targetPropertyName: "Direction" ),

            new HolosDefinitionEntry( key: "FX", tolerance: EnumHolosTolerances.DistX, targetPropertyName: "HolosName" ),
            new HolosDefinitionEntry( key: "FY", tolerance: EnumHolosTolerances.DistY, targetPropertyName: "HolosName" ),
            new HolosDefinitionEntry( key: "FZ", tolerance: EnumHolosTolerances.DistZ, targetPropertyName: "HolosName" ),
            new HolosDefinitionEntry( key: "F", tolerance: EnumHolosTolerances.Dist, targetPropertyName: "HolosName" )
        });
        #endregion

        #region private fields
        /// <summary>
        /// Values are not unique: CorD and Dist both map to D, and NormU/DirU, NormV/DirV and
        /// NormW/DirW share U, V and W. So a suffix cannot be mapped back to a single tolerance.
        /// Nineteen tolerances are listed, and a tolerance not listed here makes
        /// GetToleranceExtension throw.
        /// </summary>
        private static readonly Dictionary<EnumHolosTolerances, string> _ToleranceExtensionMap = new Dictionary<EnumHolosTolerances, string> {
            { EnumHolosTolerances.CorX, "X" },
            { EnumHolosTolerances.CorY, "Y" },
            { EnumHolosTolerances.CorZ, "Z" },
            { EnumHolosTolerances.CorD, "D" },
            { EnumHolosTolerances.DistX, "DX" },
            { EnumHolosTolerances.DistY, "DY" },
            { EnumHolosTolerances.DistZ, "DZ" },
            { EnumHolosTolerances.Dist, "D" },
            { EnumHolosTolerances.Radius, "R" },
            { EnumHolosTolerances.Diameter, "DIA" },
            { EnumHolosTolerances.Length, "L1" },
            { EnumHolosTolerances.Width, "L2" },
            { EnumHolosTolerances.Angle, "A" },
            { EnumHolosTolerances.NormU, "U" },
            { EnumHolosTolerances.NormV, "V" },
            { EnumHolosTolerances.NormW, "W" },
            { EnumHolosTolerances.DirU, "U" },
            { EnumHolosTolerances.DirV, "V" },
            { EnumHolosTolerances.DirW, "W" }
        };
        /// <summary>
        /// Each value is the ordered block list used for that nominal ID. _PositionNominalBlock is
        /// shared by every list except ID 204, which uses only the distance block. The same fifteen
        /// IDs (101 to 110, 201 to 204 and 221) appear in _ActDefDictionary, so an ID found here is
        /// found there too.
        /// </summary>
        private static readonly Dictionary<ushort, List<HolosDefinitionBlock>> _NomDefDictionary = new Dictionary<ushort, List<HolosDefinitionBlock>> {
            { 101, new List<HolosDefinitionBlock> { _PositionNominalBlock } },
            { 102, new List<HolosDefinitionBlock> { _PositionNominalBlock } },
            { 103, new List<HolosDefinitionBlock> { _PositionNominalBlock, _NormalNominalBlock } },
            { 104, new List<HolosDefinitionBlock> { _PositionNominalBlock, _DirNominalBlock } },
            { 105, new List<HolosDefinitionBlock> { _PositionNominalBlock, _NormalNominalBlock, _RadiusNominalBlock } },
            { 106, new List<HolosDefinitionBlock> { _PositionNominalBlock, _NormalNominalBlock, _DirNominalBlock, _LengthNominalBlock, _WidthNominalBlock } },
            { 107, new List<HolosDefinitionBlock> { _PositionNominalBlock, _NormalNominalBlock, _DirNominalBlock, _Length1NominalBlock, _Length2NominalBlock } },
            { 108, new List<HolosDefinitionBlock> { _PositionNominalBlock, _RadiusNominalBlock } },
            { 109, new List<HolosDefinitionBlock> { _PositionNominalBlock, _DirNominalBlock, _RadiusNominalBlock } },
            { 110, new List<HolosDefinitionBlock> { _PositionNominalBlock, _DirNominalBlock, _RadiusNominalBlock, _AngleNominalBlock } },

            { 201, new List<HolosDefinitionBlock> { _PositionNominalBlock } },
            { 202, new List<HolosDefinitionBlock> { _PositionNominalBlock, _DirNominalBlock } },
            { 203, new List<HolosDefinitionBlock> { _PositionNominalBlock, _NormalNominalBlock, _RadiusNominalBlock } },
            { 204, new List<HolosDefinitionBlock> { _DistanceNominalBlock } },

            { 221, new List<HolosDefinitionBlock> { _PositionNominalBlock, _NormalNominalBlock } }
        };

        /// <summary>
        /// Each list follows the nominal list for the same ID, with actual blocks in place of
        /// nominal ones. A deviation block, where present, comes last. IDs 103, 104, 109, 110, 202
        /// and 221 have none; for example ID 108 maps to position, radius and then position
        /// deviation.
        /// </summary>
        private static readonly Dictionary<ushort, List<HolosDefinitionBlock>> _ActDefDictionary = new Dictionary<ushort, List<HolosDefinitionBlock>> {
            { 101, new List<HolosDefinitionBlock> { _PositionActualBlock, _PositionDeviationBlock } },
            { 102, new List<HolosDefinitionBlock> { _PositionActualBlock, _PositionDeviationBlock } },
            { 103, new List<HolosDefinitionBlock> { _PositionActualBlock, _NormalActualBlock } },
            { 104, new List<HolosDefinitionBlock> { _PositionActualBlock, _DirActualBlock } },
            { 105, new List<HolosDefinitionBlock> { _PositionActualBlock, _NormalActualBlock, _RadiusActualBlock, _PositionDeviationBlock } },
            { 106, new List<HolosDefinitionBlock> { _PositionActualBlock, _NormalActualBlock, _DirActualBlock, _LengthActualBlock, _WidthActualBlock, _PositionDeviationBlock } },
            { 107, new List<HolosDefinitionBlock> { _PositionActualBlock, _NormalActualBlock, _DirActualBlock, _Length1ActualBlock, _Length2ActualBlock, _PositionDeviationBlock } },
            { 108, new List<HolosDefinitionBlock> { _PositionActualBlock, _RadiusActualBlock, _PositionDeviationBlock } },
            { 109, new List<HolosDefinitionBlock> { _PositionActualBlock, _DirActualBlock, _RadiusActualBlock } },
            { 110, new List<HolosDefinitionBlock> { _PositionActualBlock, _DirActualBlock, _RadiusActualBlock, _AngleActualBlock } },

            { 201, new List<HolosDefinitionBlock> { _PositionActualBlock, _PositionDeviationBlock } },
            { 202, new List<HolosDefinitionBlock> { _PositionActualBlock, _DirActualBlock } },
            { 203, new List<HolosDefinitionBlock> { _PositionActualBlock, _NormalActualBlock, _RadiusActualBlock, _PositionDeviationBlock } },
            { 204, new List<HolosDefinitionBlock> { _DistanceActualBlock, _DistanceDeviationBlock } },

            { 221, new List<HolosDefinitionBlock> { _PositionActualBlock, _NormalActualBlock } }
        };
        #endregion

        #region public methods
        /// <summary>
        /// Returns false and leaves result null for an ID not in the table, such as 0 or 300. On
        /// success result is the dictionary's own list instance, shared with every caller, so a
        /// change to it would show up in every later lookup for that ID.
        /// </summary>
        public static bool TryGetNominalDefinition( ushort definitionId, out List<HolosDefinitionBlock> result ) {
            return _NomDefDictionary.TryGetValue( definitionId, out result );
        }

        /// <summary>
        /// Same contract as TryGetNominalDefinition but on the actual table; since both tables hold
        /// the same IDs, a nominal lookup that succeeds means this one succeeds too.
        /// </summary>
        public static bool TryGetActualDefinition( ushort definitionId, out List<HolosDefinitionBlock> result ) {
            return _ActDefDictionary.TryGetValue( definitionId, out result );
        }

        /// <summary>
        /// Uses direct indexing, so a tolerance missing from _ToleranceExtensionMap raises
        /// KeyNotFoundException instead of returning null. For example CorX gives X and Diameter
        /// gives DIA.
        /// </summary>
        public static string GetToleranceExtension( EnumHolosTolerances tolerance ) {
            return _ToleranceExtensionMap[tolerance];
        }
        #endregion
    }
}
