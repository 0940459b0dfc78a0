/*
 * Holds the default settings for the legacy HGV XML parser. The constructor gives every fragment
 * property a fresh instance, and it seeds MappingFragment with fifteen entries. Each entry links a
 * descriptor in the measurement, measurement value, feature characteristic or characteristic
 * catalog to a system-variable expression or a fixed value. Every property has a public setter, so
 * any default can be replaced after construction. Dispatch passes the instance to a dispatch
 * target so the target can pick the Call overload for this concrete type.
 */
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Version4;

using static Zenlelio.WELVIREL.Qdb.Import.Parsers.ImportParserHelper;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
    public class LegacyHgvXmlParserOptions : ParserOptionsBase
    {
        public LegacyHgvXmlParserOptions()
        {
            PathRuleFragment = new PathRuleFragment();

            // The entries go in as one array, and each names a catalog, a descriptor in it and a
            // value source. The plain and the Prop tolerance descriptors read the same negative
            // and positive tolerance variables. QdbId gets the literal "0" instead of an
            // expression. MeasurementTime is the only entry written as a raw expression string,
            // which combines DateTime(Date) with DateTime(Time) instead of reading a single system
            // variable.
            MappingFragment = new MappingFragment(new[]
            {
                new MappingEntry(
                    CatalogNames.Measurement,
                    MeasurementDescriptor.PartNumber,
                    new MappingValue(SysExp(SystemVariables.PartNumber))),
                new MappingEntry(
                    CatalogNames.Measurement,
                    MeasurementDescriptor.WorkorderNumber,
                    new MappingValue(SysExp(SystemVariables.OrderId))),
                new MappingEntry(
                    CatalogNames.Measurement,
                    MeasurementDescriptor.InspectionPlanName,
                    new MappingValue(SysExp(SystemVariables.InspectionPlanName))),
                new MappingEntry(
                    CatalogNames.Measurement,
                    MeasurementDescriptor.MeasurementTime,
                    new MappingValue("${ Combine( DateTime(Date), DateTime(Time) ) }")),
                new MappingEntry(
                    CatalogNames.MeasurementValue,
                    MeasurementValueDescriptor.MeasuredValue,
                    new MappingValue(SysExp(SystemVariables.MeasuredValue))),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.QdbId,
                    new MappingValue("0")),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.NominalValue,
                    new MappingValue(SysExp(SystemVariables.DesiredValue))),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.LowerTolerance,
                    new MappingValue(SysExp(SystemVariables.MaximumNegativeTolerance))),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.UpperTolerance,
                    new MappingValue(SysExp(SystemVariables.MaximumPositiveTolerance))),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.LowerToleranceProp,
                    new MappingValue(SysExp(SystemVariables.MaximumNegativeTolerance))),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.UpperToleranceProp,
                    new MappingValue(SysExp(SystemVariables.MaximumPositiveTolerance))),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.Indeterminate,
                    new MappingValue(SysExp(SystemVariables.LowerIndeterminate))),
                new MappingEntry(
                    CatalogNames.FeatureCharacteristic,
                    FeatureCharacteristicDescriptor.UpperIndeterminate,
                    new MappingValue(SysExp(SystemVariables.UpperIndeterminate))),
                new MappingEntry(
                    CatalogNames.Characteristic,
                    CharacteristicDescriptor.Sensor,
                    new MappingValue(SysExp(SystemVariables.Sensor))),
                new MappingEntry(
                    CatalogNames.Characteristic,
                    CharacteristicDescriptor.MeasStrategy,
                    new MappingValue(SysExp(SystemVariables.MeasStrategy)))
            });

            // These fragments start from their parameterless constructors, so whatever defaults
            // those types carry apply here unchanged.
            LegacyHgvXmlFragment = new LegacyHgvXmlFragment();
            MandatoryFieldFragment = new MandatoryFieldFragment();
            EncodingFragment = new EncodingFragment();
        }

        /// <summary>
        /// These are plain auto-properties with no null checks, so assigning null discards the
        /// default built in the constructor.
        /// </summary>
        public PathRuleFragment PathRuleFragment { get; set; }
        public MappingFragment MappingFragment { get; set; }
        public LegacyHgvXmlFragment LegacyHgvXmlFragment { get; set; }
        public MandatoryFieldFragment MandatoryFieldFragment { get; set; }
        public EncodingFragment EncodingFragment { get; set; }

        /// <summary>
        /// Passing this with its static type LegacyHgvXmlParserOptions makes overload resolution
        /// pick the target's Call overload for this class. A caller that holds only a
        /// ParserOptionsBase still reaches type-specific handling.
        /// </summary>
        public override void Dispatch(IParserOptionsDispatchTarget optionsDispatchTarget) => optionsDispatchTarget.Call(this);
    }
}
