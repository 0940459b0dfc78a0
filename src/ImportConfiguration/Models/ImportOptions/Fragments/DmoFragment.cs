/*
 * Holds DMO import settings with their defaults and provides extension methods that read them with
 * fallbacks. The constructor stores the dialect and user-header syntax as enum names, and it fills
 * the coordinate-system pattern set and mapping, the tolerance filters and the consistency-check
 * settings. Booleans that the constructor does not set stay false, and DefaultCoordinateSystemName
 * stays null. The helper methods accept a null fragment and null collections, returning the
 * default enum value, false or no match instead of throwing.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// Fragment to configure a DMO parsing.
    /// </summary>
    public class DmoFragment
    {
        public DmoFragment()
        {
            // Enum values are stored as their names via ToString, for example "Plain".
            // GetDmoDialect and GetUserHeaderSyntax parse them back.
            DmoDialect = EnumDmoDialect.Plain.ToString();
            UserHeaderSyntax = EnumUserHeaderSyntax.None.ToString();
            CustomExtensionMapping = new InsertionOrderedDictionary<string, string>();
            ImportCalculated = true;
            CoordinateSystemsAsParts = true;
            // Holds forty-three patterns, each ending in '*'.
            CoordinateSystemsAllowedSet = new InsertionOrderedSet<string> { "FAT*", "FOT*", "GL_HD*", "GL_RWT*", "HDGL*", "HDOE*", "HFOE*", "HLBE*", "HLOE*", "HLOE_HD*", "HLOE_HDR*", "HLOE_RWT*", "ITVA*", "KAOE*", "LEOE*", "LEST*", "LRBE*", "NETZ*", "RWTOE*", "SDOE*", "TDOE*", "TEST_IDA*", "TOE*", "VAD*", "VHA*", "WSOE*", "ZBL*", "MHEH*", "HD_NETZ*", "HD_ZBLOE*", "HD_STOE*", "HD_SPOE*", "RWTGL*", "SFOE*", "GLOE*", "DAOE*", "HIMOE*", "LABE*", "VKHA*", "STOE*", "SFUOE*", "GOE*", "VKL*" };
            // Has one key per entry of CoordinateSystemsAllowedSet, in the same order, and each
            // key maps to itself without the trailing '*', for example "HLOE_HD*" to "HLOE_HD".
            // The two collections are separate objects, so a pattern added to one must also be
            // added to the other to keep them in step.
            CoordinateSystemsMapping = new InsertionOrderedDictionary<string, string> { { "FAT*", "FAT" }, { "FOT*", "FOT" }, { "GL_HD*", "GL_HD" }, { "GL_RWT*", "GL_RWT" }, { "HDGL*", "HDGL" }, { "HDOE*", "HDOE" }, { "HFOE*", "HFOE" }, { "HLBE*", "HLBE" }, { "HLOE*", "HLOE" }, { "HLOE_HD*", "HLOE_HD" }, { "HLOE_HDR*", "HLOE_HDR" }, { "HLOE_RWT*", "HLOE_RWT" }, { "ITVA*", "ITVA" }, { "KAOE*", "KAOE" }, { "LEOE*", "LEOE" }, { "LEST*", "LEST" }, { "LRBE*", "LRBE" }, { "NETZ*", "NETZ" }, { "RWTOE*", "RWTOE" }, { "SDOE*", "SDOE" }, { "TDOE*", "TDOE" }, { "TEST_IDA*", "TEST_IDA" }, { "TOE*", "TOE" }, { "VAD*", "VAD" }, { "VHA*", "VHA" }, { "WSOE*", "WSOE" }, { "ZBL*", "ZBL" }, { "MHEH*", "MHEH" }, { "HD_NETZ*", "HD_NETZ" }, { "HD_ZBLOE*", "HD_ZBLOE" }, { "HD_STOE*", "HD_STOE" }, { "HD_SPOE*", "HD_SPOE" }, { "RWTGL*", "RWTGL" }, { "SFOE*", "SFOE" }, { "GLOE*", "GLOE" }, { "DAOE*", "DAOE" }, { "HIMOE*", "HIMOE" }, { "LABE*", "LABE" }, { "VKHA*", "VKHA" }, { "STOE*", "STOE" }, { "SFUOE*", "SFUOE" }, { "GOE*", "GOE" }, { "VKL*", "VKL" } };
            FDExtFromTolMapping = new InsertionOrderedDictionary<string, string>();
            IgnoreToleranceTypes = new InsertionOrderedSet<string>();
            UseOutputScoping = true;
            UseScopeInheritance = true;
            BravarexNonHeaderVariablesBeginnings = new List<string>() { "$$", "TEXT/OUTFIL", "OUTPUT", "Q(" };
            UseToleranceForConsistencyCheck = false;
            // A decimal literal, so 0.02 is held exactly rather than as a binary fraction.
            MaximumToleranceForConsistencyCheck = 0.02M;
            MessageTypeForConsistencyCheck = ImportMessageType.Warning;
        }

        /// <summary>
        /// Dmo dialect enum.
        /// </summary>
        public string DmoDialect { get; set; }

        /// <summary>
        /// UserHeader Syntax Enum
        /// </summary>
        public string UserHeaderSyntax { get; set; }

        public InsertionOrderedDictionary<string, string> CustomExtensionMapping { get; set; }

        public bool ImportCalculated { get; set; }

        public bool UseOutputScoping { get; set; }

        public bool UseScopeInheritance { get; set; }

        public bool FDNameFromTol { get; set; }

        public bool SeparateTolerances { get; set; }

        public bool FDExtFromTol { get; set; }

        public InsertionOrderedDictionary<string, string> FDExtFromTolMapping { get; set; }

        public bool OutfilOutputNaming { get; set; }

        public bool CoordinateSystemsAsParts { get; set; }

        public string DefaultCoordinateSystemName { get; set; }

        public InsertionOrderedSet<string> CoordinateSystemsAllowedSet { get; set; }

        public InsertionOrderedDictionary<string, string> CoordinateSystemsMapping { get; set; }

        /// <summary>
        /// The property initializer runs before the constructor body, so this set exists even
        /// though the constructor never touches it. IsIgnoredOutputLabel checks labels against it.
        /// </summary>
        public InsertionOrderedSet<string> IgnoreOutputLabelSet { get; set; } = new InsertionOrderedSet<string> { "xaxis", "yaxis", "zaxis" };

        public InsertionOrderedSet<string> IgnoreToleranceTypes { get; set; }

        public bool ApproxFunctions { get; set; }

        public bool IgnoreEmptyMeasurementPoints { get; set; }

        public bool IgnoreOutputLabels { get; set; }

        public bool EvaluateIdaMeasurementRegions { get; set; }

        public bool BatchImport { get; set; }

        public List<string> BravarexNonHeaderVariablesBeginnings { get; set; }

        /// <summary>
        /// Not set by the constructor, so it starts as false.
        /// </summary>
        public bool UseDeviationConsistencyCheck { get; set; }
        public bool UseToleranceForConsistencyCheck { get; set; }
        public decimal MaximumToleranceForConsistencyCheck { get; set; }

        public ImportMessageType MessageTypeForConsistencyCheck { get; set; }
    }

    public static class DmoFragmentHelper
    {
        public static EnumDmoDialect GetDmoDialect(this DmoFragment fragment)
        {
            // A null fragment, a null name or an unparseable name all yield Plain. The name must
            // match the member's case.
            return fragment == null ?
                   EnumDmoDialect.Plain :
                   System.Enum.TryParse(fragment.DmoDialect, out EnumDmoDialect existingEnum) ? existingEnum : EnumDmoDialect.Plain;
        }

        public static EnumUserHeaderSyntax GetUserHeaderSyntax(this DmoFragment fragment)
        {
            return fragment == null ?
                   EnumUserHeaderSyntax.None :
                   System.Enum.TryParse(fragment.UserHeaderSyntax, out EnumUserHeaderSyntax existingEnum) ? existingEnum : EnumUserHeaderSyntax.None;
        }

        /// <summary>
        /// Keys are the tolerance enum's names as given by ToString. A null fragment or a null
        /// mapping gives a null result and false. The default mapping is empty, so every lookup
        /// fails until entries are added.
        /// </summary>
        public static bool TryGetCustomExtensionMapping(this DmoFragment fragment, Parsers.Dmo.Data.Descriptions.EnumDmoTolerances toleranceType, out string result)
        {
            if (fragment?.CustomExtensionMapping != null)
            {
                return fragment.CustomExtensionMapping.TryGetValue(toleranceType.ToString(), out result);
            }
            result = null;
            return false;
        }

        public static bool IsIgnoredTolerance(this DmoFragment fragment, Parsers.Dmo.Data.Descriptions.EnumDmoTolerances toleranceType)
        {
            // IgnoreToleranceTypes starts empty, so no tolerance is ignored until names are added.
            // A null set also ignores nothing.
            return fragment?.IgnoreToleranceTypes != null && fragment.IgnoreToleranceTypes.Contains(toleranceType.ToString());
        }

        public static bool IsIgnoredOutputLabel(this DmoFragment fragment, string outputLabel)
        {
            // With the default set, "xaxis", "yaxis" and "zaxis" are ignored. A null set ignores
            // nothing.
            return fragment?.IgnoreOutputLabelSet != null && fragment.IgnoreOutputLabelSet.Contains(outputLabel);
        }
    }
}
