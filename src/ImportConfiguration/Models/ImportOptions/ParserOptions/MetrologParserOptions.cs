/*
 * Holds the default settings for the Metrolog parser. The constructor builds a MappingFragment of
 * sixteen entries, each with true as its fourth argument, that link catalog descriptors to
 * system-variable expressions. Several of these name a column variable built by appending a
 * MetrologDataIndex member to SystemVariables.Column. The constructor also sets a
 * DirectionMappingFragment that maps four text keys to one-letter values. It then sets a
 * MetrologFragment whose nominal and allowance variable names are built the same way as the
 * matching mapping entries, so the two must change together. Dispatch passes the instance to the
 * target's matching Call overload.
 */
using System.Collections.Generic;

using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Version6.CsvCmm;

using static Zenlelio.WELVIREL.Qdb.Import.Parsers.ImportParserHelper;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    public class MetrologParserOptions : ParserOptionsBase
    {
        /// <summary>
        /// These six properties are declared ahead of the constructor, but they hold nothing until
        /// it runs, and it assigns all of them.
        /// </summary>
        public PathRuleFragment PathRuleFragment { get; set; }
        public MappingFragment MappingFragment { get; set; }
        public DirectionMappingFragment DirectionMappingFragment { get; set; }
        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }
        public MetrologFragment MetrologFragment { get; set; }
        public EncodingFragment EncodingFragment { get; set; }

        public MetrologParserOptions()
        {
            PathRuleFragment = new PathRuleFragment();

            // Column-based entries form their variable name by interpolating
            // SystemVariables.Column followed by a MetrologDataIndex member, so the measured
            // value, point id, nominal value and both allowances come from fixed column positions.
            // Creation time, positions, dimensions and direction read named system variables
            // instead. The two Prop tolerances use the literal names LowerLimit and UpperLimit
            // rather than SystemVariables members.
            MappingFragment = new MappingFragment(new[]
            {
                #region Measurement

                new MappingEntry(
                    CatalogNames.MeasurementValue,
                    MeasurementValueDescriptor.MeasuredValue,
                    new MappingValue(SysExp($"{SystemVariables.Column}{MetrologDataIndex.MeasuredValue}")),
                    true),

                new MappingEntry(
                    CatalogNames.Measurement,
                    MeasurementDescriptor.MeasurementTime,
                    new MappingValue(SysExp(SystemVariables.CreationTime)),
                    true),

                #endregion

                #region Characteristic

                new MappingEntry(
                    CatalogNames.Characteristic,
                    CharacteristicDescriptor.PointId,
                    new MappingValue(SysExp($"{SystemVariables.Column}{MetrologDataIndex.PointId}")),
                    true),
                new MappingEntry(
                    CatalogNames.Characteristic,
                    CharacteristicDescriptor.PositionX,
                    new MappingValue(SysExp(SystemVariables.XPosition)),
                    true),
                new MappingEntry(
                    CatalogNames.Characteristic,
                    CharacteristicDescriptor.PositionY,
                    new MappingValue(SysExp(SystemVariables.YPosition)),
                    true),
                new MappingEntry(
                    CatalogNames.Characteristic,
                    CharacteristicDescriptor.PositionZ,
                    new MappingValue(SysExp(SystemVariables.ZPosition)),
                    true),
                new MappingEntry(
                    CatalogNames.Characteristic,
                    CharacteristicDescriptor.Diameter,
                    new MappingValue(SysExp(SystemVariables.Diameter)),
                    true),
                new MappingEntry(
                    CatalogNames.Characteristic,
                    CharacteristicDescriptor.Length,
                    new MappingValue(SysExp(SystemVariables.Length)),
                    true),
                new MappingEntry(
                    CatalogNames.Characteristic,
                    CharacteristicDescriptor.Width,
                    new MappingValue(SysExp(SystemVariables.Width)),
                    true),

                #endregion

                #region FeatureCharacteristic

                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.Direction,
                    new MappingValue(SysExp(SystemVariables.Direction)),
                    true),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.NominalValue,
                    new MappingValue(SysExp($"{SystemVariables.Column}{MetrologDataIndex.NominalValue}")),
                    true),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.QdbId,
                    new MappingValue("0"),
                    true),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.LowerTolerance,
                    new MappingValue(SysExp($"{SystemVariables.Column}{MetrologDataIndex.LowerAllowance}")),
                    true),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.UpperTolerance,
                    new MappingValue(SysExp($"{SystemVariables.Column}{MetrologDataIndex.UpperAllowance}")),
                    true),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.LowerToleranceProp,
                    new MappingValue(SysExp("LowerLimit")),
                    true),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.UpperToleranceProp,
                    new MappingValue(SysExp("UpperLimit")),
                    true),
                #endregion
            });

            // The collection initializer calls Add for each pair, so a repeated key would throw
            // when the constructor runs. The default string comparer makes lookups on these keys
            // case-sensitive.
            DirectionMappingFragment = new DirectionMappingFragment(new Dictionary<string, string>
            {
                {"N.D.", "N"},
                {"DIAM", "D"},
                {"LEN" , "L"},
                {"WID" , "W"}
            });

            MandatoryFieldFragment = new MandatoryFieldFragment();

            // These three names repeat the interpolations used for the NominalValue,
            // LowerTolerance and UpperTolerance mapping entries above. Changing one side without
            // the other leaves MetrologFragment naming a different column than the mapping reads.
            MetrologFragment = new MetrologFragment
            {
                NominalValueVariable = $"{SystemVariables.Column}{MetrologDataIndex.NominalValue}",
                LowerAllowanceVariable = $"{SystemVariables.Column}{MetrologDataIndex.LowerAllowance}",
                UpperAllowanceVariable = $"{SystemVariables.Column}{MetrologDataIndex.UpperAllowance}"
            };

            EncodingFragment = new EncodingFragment();
        }


        /// <summary>
        /// This uses the same double-dispatch pattern as the other options. Because this is passed
        /// with its concrete static type, the target's Call overload for MetrologParserOptions is
        /// chosen even when the caller holds only the base type.
        /// </summary>
        public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget) => dispatchTarget.Call(this);
    }
}
