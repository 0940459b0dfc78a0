/*
 * Holds the default parser settings for one import format as a set of fragments. The constructor
 * creates each fragment with defaults, and each is exposed as a settable property. The mapping
 * fragment pairs an entity name and a numeric key with a value expression, mostly built by
 * ImportParserHelper.SysExp from a field name. Dispatch passes the object to a dispatch target so
 * the target can handle this concrete options type.
 */
using System;
using System.Globalization;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;
using Zenlelio.WELVIREL.Qdb.Import.Parsers;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions
{
  /// <summary>
  /// Derives from ParserOptionsBase and overrides Dispatch below.
  /// </summary>
  public class InlParserOptions : ParserOptionsBase
  {
    public InlParserOptions()
    {
      // Fragments start from their own defaults, and callers can replace any of them through the
      // setters afterwards.
      this.PathRuleFragment = new PathRuleFragment();

      // Each entry pairs an entity name and a number with a value. One value may feed several
      // keys: LowerAllowance goes to both 2112 and 2110, and UpperAllowance to both 2113 and 2111.
      // Key 2101 gets the literal "0" instead of an expression. The Measurement entry with key 4
      // combines DATE and TIME in one expression and carries a de-DE culture item.
      this.MappingFragment = new MappingFragment(new MappingEntry[]
      {
        new MappingEntry("MeasurementValue",                   1, new MappingValue(ImportParserHelper.SysExp("Deviation"))),
        new MappingEntry("Measurement",                        4, new MappingValue(@"${ Combine( DateTime(DATE), DateTime(TIME) ) }", new MappingCultureItem (CultureInfo.GetCultureInfo("de-DE")))),
        new MappingEntry("Measurement",                        6, new MappingValue(ImportParserHelper.SysExp("MODEL"))),
        new MappingEntry("Measurement",                        9, new MappingValue(ImportParserHelper.SysExp("REMARK"))),
        new MappingEntry("Measurement",                       10, new MappingValue(ImportParserHelper.SysExp("TOOL"))),
        new MappingEntry("Measurement",                       53, new MappingValue(ImportParserHelper.SysExp("JOBNUM"))),
        new MappingEntry("Measurement",                       14, new MappingValue(ImportParserHelper.SysExp("PRODNUM"))),
        new MappingEntry("Measurement",                       16, new MappingValue(ImportParserHelper.SysExp("PARTNUM"))),

        new MappingEntry("Characteristic",                  2543, new MappingValue(ImportParserHelper.SysExp("XPosition"))),
        new MappingEntry("Characteristic",                  2544, new MappingValue(ImportParserHelper.SysExp("YPosition"))),
        new MappingEntry("Characteristic",                  2545, new MappingValue(ImportParserHelper.SysExp("ZPosition"))),
        new MappingEntry("Characteristic",                  2540, new MappingValue(ImportParserHelper.SysExp("XDirection"))),
        new MappingEntry("Characteristic",                  2541, new MappingValue(ImportParserHelper.SysExp("YDirection"))),
        new MappingEntry("Characteristic",                  2542, new MappingValue(ImportParserHelper.SysExp("ZDirection"))),

        new MappingEntry("Feature",                        13001, new MappingValue(@"Entry type: " + ImportParserHelper.SysExp("CharEntryType"))),

        new MappingEntry("FeatureCharacteristic",           2100, new MappingValue(ImportParserHelper.SysExp("TargetValue"))),
        new MappingEntry("FeatureCharacteristic",           2101, new MappingValue("0")),
        new MappingEntry("FeatureCharacteristic",           2112, new MappingValue(ImportParserHelper.SysExp("LowerAllowance"))),
        new MappingEntry("FeatureCharacteristic",           2113, new MappingValue(ImportParserHelper.SysExp("UpperAllowance"))),
        new MappingEntry("FeatureCharacteristic",           2110, new MappingValue(ImportParserHelper.SysExp("LowerAllowance"))),
        new MappingEntry("FeatureCharacteristic",           2111, new MappingValue(ImportParserHelper.SysExp("UpperAllowance")))
      });
      
      // These fragments take no arguments here, so their settings come from their own
      // constructors.
      this.InlFragment = new InlFragment();
      this.MandatoryFieldFragment = new MandatoryFieldFragment();
      this.EncodingFragment = new EncodingFragment();
    }

    #region ParserOptions overrides

    /// <summary>
    /// The setters are public, so a caller can replace a fragment or set it to null; this class
    /// does no null check.
    /// </summary>
    public PathRuleFragment PathRuleFragment { get; set; }

    public MappingFragment MappingFragment { get; set; }

    public InlFragment InlFragment { get; set; }

    public MandatoryFieldFragment MandatoryFieldFragment { get; set; }

    public EncodingFragment EncodingFragment { get; set; }

    

    /// <summary>
    /// Passes this, typed as InlParserOptions, so overload resolution picks the matching Call
    /// overload on the target without type checks.
    /// </summary>
    public override void Dispatch(IParserOptionsDispatchTarget dispatchTarget)
    {
      dispatchTarget.Call(this);
    }

    #endregion
  }
}
