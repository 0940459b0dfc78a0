/*
 * Holds the settings for the Prf parser: a concatenation fragment, an encoding fragment and a
 * table that turns integer category codes into resource texts. The constructor fills all three, so
 * a new instance has no null member. GetCategory reads that table and falls back to the
 * "Undefined" text for any code it lacks. Dispatch passes the object back to a dispatch target,
 * whose Call overload for PrfParserOptions then handles it.
 */
using System.Collections.Generic;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Prf;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
// ReSharper disable InconsistentNaming

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    public class PrfParserOptions : ParserOptionsBase
    {
        /// <summary>
        /// Sets every property to a default, so callers can read any fragment or the category table
        /// on a fresh instance without a null check.
        /// </summary>
        public PrfParserOptions()
        {
            ConcatenationFragment = new ConcatenationFragment();
            // Keys run without gaps from -1 to 69, 71 entries in all, and each value is fetched
            // through ResourceHelper keyed by PrfParser. The texts are read once, here, so the
            // table keeps whatever the resource lookup returned when the object was built. Code -1
            // maps to the same "Undefined" text that GetCategory uses as its fallback.
            CategoryMapping = new Dictionary<int, string>
            {
                {-1, ResourceHelper.Get<PrfParser>("Undefined")},
                {0, ResourceHelper.Get<PrfParser>("Linear")},
                {1, ResourceHelper.Get<PrfParser>("Radius")},
                {2, ResourceHelper.Get<PrfParser>("Diameter")},
                {3, ResourceHelper.Get<PrfParser>("Angle")},
                {4, ResourceHelper.Get<PrfParser>("EllipsisMinor")},
                {5, ResourceHelper.Get<PrfParser>("EllipsisMajor")},
                {6, ResourceHelper.Get<PrfParser>("ConeAngle")},
                {7, ResourceHelper.Get<PrfParser>("Straightness")},
                {8, ResourceHelper.Get<PrfParser>("Planarity")},
                {9, ResourceHelper.Get<PrfParser>("Roundness")},
                {10, ResourceHelper.Get<PrfParser>("Cylindricity")},
                {11, ResourceHelper.Get<PrfParser>("ProfileLine")},
                {12, ResourceHelper.Get<PrfParser>("Profile")},
                {13, ResourceHelper.Get<PrfParser>("Parallelism")},
                {14, ResourceHelper.Get<PrfParser>("Perpendicularity")},
                {15, ResourceHelper.Get<PrfParser>("Angularity")},
                {16, ResourceHelper.Get<PrfParser>("Runout")},
                {17, ResourceHelper.Get<PrfParser>("AxialRunout")},
                {18, ResourceHelper.Get<PrfParser>("TotalRunout")},
                {19, ResourceHelper.Get<PrfParser>("TotalAxialRunout")},
                {20, ResourceHelper.Get<PrfParser>("Symmetry")},
                {21, ResourceHelper.Get<PrfParser>("Concentricity")},
                {22, ResourceHelper.Get<PrfParser>("TruePosition")},
                {23, ResourceHelper.Get<PrfParser>("Rz")},
                {24, ResourceHelper.Get<PrfParser>("Rt")},
                {25, ResourceHelper.Get<PrfParser>("Ra")},
                {26, ResourceHelper.Get<PrfParser>("Pt")},
                {27, ResourceHelper.Get<PrfParser>("Rk")},
                {28, ResourceHelper.Get<PrfParser>("ReducedHeightOfCenters")},
                {29, ResourceHelper.Get<PrfParser>("ReducedScoreDepth")},
                {30, ResourceHelper.Get<PrfParser>("Wt")},
                {31, ResourceHelper.Get<PrfParser>("Rmax")},
                {32, ResourceHelper.Get<PrfParser>("R3z")},
                {33, ResourceHelper.Get<PrfParser>("Chamfer")},
                {34, ResourceHelper.Get<PrfParser>("ChamferEdges")},
                {35, ResourceHelper.Get<PrfParser>("Curve")},
                {36, ResourceHelper.Get<PrfParser>("Edge")},
                {37, ResourceHelper.Get<PrfParser>("Torque")},
                {38, ResourceHelper.Get<PrfParser>("Thread")},
                {39, ResourceHelper.Get<PrfParser>("Hardness_HB")},
                {40, ResourceHelper.Get<PrfParser>("Hardness_HRA")},
                {41, ResourceHelper.Get<PrfParser>("Hardness_HRB")},
                {42, ResourceHelper.Get<PrfParser>("Hardness_HRC")},
                {43, ResourceHelper.Get<PrfParser>("Hardness_HRF")},
                {44, ResourceHelper.Get<PrfParser>("Hardness_HV")},
                {45, ResourceHelper.Get<PrfParser>("Hardness_HM")},
                {46, ResourceHelper.Get<PrfParser>("Hardness_H")},
                {47, ResourceHelper.Get<PrfParser>("Hardness_ShoreA")},
                {48, ResourceHelper.Get<PrfParser>("Hardness_ShoreD")},
                {49, ResourceHelper.Get<PrfParser>("YieldStress_RP01")},
                {50, ResourceHelper.Get<PrfParser>("YieldStress_RP02")},
                {51, ResourceHelper.Get<PrfParser>("YieldStress_RP10")},
                {52, ResourceHelper.Get<PrfParser>("YieldStress_ReH")},
                {53, ResourceHelper.Get<PrfParser>("YieldStress_ReL")},
                {54, ResourceHelper.Get<PrfParser>("TensileStrength_Rm")},
                {55, ResourceHelper.Get<PrfParser>("Elongation")},
                {56, ResourceHelper.Get<PrfParser>("Coordinates")},
                {57, ResourceHelper.Get<PrfParser>("Coordinate_X")},
                {58, ResourceHelper.Get<PrfParser>("Coordinate_Y")},
                {59, ResourceHelper.Get<PrfParser>("Coordinate_Z")},
                {60, ResourceHelper.Get<PrfParser>("SpringRate")},
                {61, ResourceHelper.Get<PrfParser>("Temperature_C")},
                {62, ResourceHelper.Get<PrfParser>("Temperature_F")},
                {63, ResourceHelper.Get<PrfParser>("Pressure")},
                {64, ResourceHelper.Get<PrfParser>("CoatThickness")},
                {65, ResourceHelper.Get<PrfParser>("Volume")},
                {66, ResourceHelper.Get<PrfParser>("Mass")},
                {67, ResourceHelper.Get<PrfParser>("Force")},
                {68, ResourceHelper.Get<PrfParser>("Viscosity")},
                {69, ResourceHelper.Get<PrfParser>("Unbalance")}
            };
            EncodingFragment = new EncodingFragment();
        }

        public ConcatenationFragment ConcatenationFragment { get; set; }

        /// <summary>
        /// Settable, so the whole table can be replaced. Codes missing from a replacement table are
        /// not an error; GetCategory gives them the "Undefined" text.
        /// </summary>
        public Dictionary<int, string> CategoryMapping { get; set; }

        public EncodingFragment EncodingFragment { get; set; }

        /// <summary>
        /// With the default table, GetCategory(3) gives the "Angle" text and GetCategory(-1) gives
        /// "Undefined". A code outside -1 to 69, such as 70, is not a key, so the "Undefined" text
        /// passed as the second argument is returned instead.
        /// </summary>
        public string GetCategory(int category)
        {
            // C# evaluates arguments before the call, so the "Undefined" resource is looked up on
            // every call, even when the code is found.
            return CategoryMapping.GetValue(category, ResourceHelper.Get<PrfParser>("Undefined"));
        }

        /// <summary>
        /// Inside this method the static type of this is PrfParserOptions, so the compiler binds
        /// the Call overload for that type. Moving this body into the base class would lose that
        /// choice.
        /// </summary>
        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
        {
            dispatchTarget.Call(this);
        }
    }
}
