using System;
using System.Collections.Generic;
using System.Globalization;
using Zenlelio.WELVIREL.NGPS.Data.MeasurementPoint;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.None;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Features;
using Attribute = Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Attribute;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.SolnedorCsv.Dialects.Lanromex
{
    /// <summary>
    /// Dialect for CMM at Lanromex.
    /// </summary>
    internal class SolnedorCsvParserLanromex : SolnedorCsvParser
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SolnedorCsvParserLanromex"/> class.
        /// </summary>
        public SolnedorCsvParserLanromex(bool mirrorCharacteristics) : base(mirrorCharacteristics, new SolnedorAlignmentParserNone())
        {
            this.FeatureParsers["pt"] = new SolnedorPointParserLanromex();
            this.FeatureParsers["bpt"] = new SolnedorPointParserLanromex();
            this.FeatureParsers["slt"] = new SolnedorSlotParserLanromex();
            this.FeatureParsers["dist"] = new SolnedorDistanceParserLanromex();
            this.FeatureParsers["adis"] = new SolnedorDistanceParserLanromex();
        }

        /// <summary>
        /// Gets a value indicating whether measured values are absolute (false) or relative to the nominal value (true).
        /// </summary>
        /// <value><c>true</c> if absolute; otherwise, <c>false</c>.</value>
        public override bool MeasuredValuesAreAbsolute
        {
            // Measured values are taken as written, so the feature parsers copy the nominal field
            // into the measured field instead of writing zero.
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to always add the coordinates or add it only when measured and calculated don't match
        /// </summary>
        /// <value><c>true</c> if absolute; otherwise, <c>false</c>.</value>
        public override bool AlwaysAddCoordinates
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the tolerances should be applied to the group.
        /// </summary>
        /// <value><c>true</c> if apply; otherwise, <c>false</c>.</value>
        public override bool ApplyTolerancesToGroup
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the coordinate name (eg "X") should be added to the 
        /// </summary>
        /// <value><c>true</c> if appending; otherwise, <c>false</c>.</value>
        public override bool AppendCoordinateNames
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to add V on position or not
        /// </summary>
        /// <value><c>true</c> to tolerate position; otherwise, <c>false</c>.</value>
        public override bool ToleratePosition
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Applies the tolerance based on the given tolerance name.
        /// </summary>
        /// <param name="characteristic">The characteristic.</param>
        /// <param name="toleranceName">Name of the tolerance.</param>
        /// <param name="type">The type of tolerance.</param>
        /// <returns>
        /// True if a tolerance was applied to the characteristic
        /// </returns>
        public override bool ApplyTolerance(InspectionPlanCharacteristic characteristic, string toleranceName, SolnedorToleranceType type)
        {
            bool anyTolerance = false;
            // "NOTOL" counts as toleranced without touching any field, so the characteristic is
            // kept with no limits or control flag set.
            if (toleranceName == "NOTOL")
            {
                return true;
            }
            if (Tolerances.ContainsKey(toleranceName))
            {
                var tol = Tolerances[toleranceName];

                // The tolerance fields are written before the null check, so a table entry holding
                // null still sets them.
                characteristic[2112] = GetLowerTolerance(tol, type);
                characteristic[2113] = GetUpperTolerance(tol, type);

                if (tol != null)
                {
                    var tl = tol.GetLowerTolerance(type, Tolerances);
                    var tu = tol.GetUpperTolerance(type, Tolerances);

                    double basedimension;
                    // The limits are absolute: measured base plus offset, e.g. base 10.5 with
                    // offsets -0.1 and 0.2 gives 10.4 and 10.7; an unparsable base leaves them
                    // unset.
                    if (double.TryParse(characteristic[2101], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture.NumberFormat, out basedimension))
                    {
                        if (tl != null)
                        {
                            characteristic[2110] = (basedimension + tl.Value).ToString(CultureInfo.InvariantCulture.NumberFormat);
                        }
                        if (tu != null)
                        {
                            characteristic[2111] = (basedimension + tu.Value).ToString(CultureInfo.InvariantCulture.NumberFormat);
                        }
                    }
                    // Only a tolerance entry with at least one offset counts as applied, even if
                    // the base could not be parsed.
                    anyTolerance = tl.HasValue || tu.HasValue;
                }
                characteristic[2006] = (tol != null && tol.IsControlItem(type, Tolerances)) ? "1" : "0";
            }
            else
            {
                // Unknown tolerance names get the default tolerance limits, yet the method returns
                // false, so the characteristic can still be dropped.
                characteristic[2110] = GetLowerTolerance(DefaultTolerance, type);
                characteristic[2111] = GetUpperTolerance(DefaultTolerance, type);
                characteristic[2006] = "0";
            }
            return anyTolerance;
        }

        public override InspectionPlanCharacteristic ParseCharacteristic(string[] line, string[] oprLine, List<InspectionPlanCharacteristic> characteristics)
        {
            // Lines with seventeen or fewer fields or no feature name are skipped, which also
            // keeps the field-fifteen reads in range.
            if (line == null || line.Length <= 16 || string.IsNullOrEmpty(line[1])) return null;

            // parsing data
            var characteristic = new InspectionPlanCharacteristic { Uuid = Guid.NewGuid() };
            characteristic.SetName(characteristic.Path.ParentPath, line[1]);
            this.ParseCoordinates(characteristic, line);
            SolnedorCsvParser.ParseOrientation(characteristic, line);
            this.ParseTextValues(characteristic, line);
            // The group is added before its children so they follow it in the list.
            characteristics.Add(characteristic);
            var oprType = SolnedorCsvParser.ParseOperation(characteristic, oprLine);

            // parsing data
            characteristics.AddRange(this.CreateCoordinates(characteristic, line));
            // The group-level "V" uses the position tolerance type, while the point parser's own
            // "V" uses surface profile; a point line can therefore yield two "V" children.
            if (this.ToleratePosition)
            {
                var pos = new InspectionPlanCharacteristic()
                {
                    Uuid = Guid.NewGuid(),
                    Attributes = (Attribute[])characteristic.Attributes.Clone()
                };
                pos.SetName(characteristic.Path, "V");
                pos[2100] = "0";
                pos[2101] = "0";

                if (this.ApplyTolerance(pos, line[15], SolnedorToleranceType.PositionTolerance))
                {
                    characteristics.Add(pos);
                    if (ApplyTolerancesToGroup)
                    {
                        characteristic[2112] = pos[2112];
                        characteristic[2113] = pos[2113];
                    }
                }
            }

            // parsing data
            characteristics.AddRange(this.CreateFeatures(characteristic, line, oprType, oprLine));
            return characteristic;
        }
    }
}
