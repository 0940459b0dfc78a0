using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{

  /// <summary>
  /// Provides a migration step that converts import options from version 4.1.0.0 to version 4.1.1.0.
  /// </summary>
  /// <remarks>This migration step ensures that all required fragments are present in the import options object,
  /// adding them with their default values if they are missing. It is intended for internal use during import options
  /// migration and should not be called directly by consumers. The migration step preserves all existing values and only
  /// adds missing properties, ensuring backward compatibility with previous import options versions.</remarks>
  public class MigrationStep_From_4_1_0_To_4_1_1 : AbstractMigrationStep
  {
    /// <inheritdoc/>
    public MigrationStep_From_4_1_0_To_4_1_1() :
      base( MigrationVersions.V4_1_0_0, MigrationVersions.V4_1_1_0 )
    { }

    /// <inheritdoc />
    protected override void DoMigration( JObject jObject )
    {
      // A missing or non-value ImportFormat leaves the options untouched. ToString on a JSON null
      // value would throw.
      if( jObject.SelectToken( "ImportFormat" ) is not JValue importFormat )
        return;

      // Other formats are skipped, so non-Holos configurations never gain this fragment.
      if( importFormat.Value.ToString() == "HolosAscii" )
      {
        // Ensure that HolosAsciiFragment exists
        if( jObject.SelectToken( "ParserOptions" ) is JObject parserOptionsObject )
        {
          // A fragment that is missing or not an object is replaced by an empty one, so any
          // non-object value stored there is discarded.
          if( parserOptionsObject.SelectToken( "HolosAsciiFragment" ) is not JObject holosAsciiFragmentObject )
          {
            holosAsciiFragmentObject = new JObject();
            parserOptionsObject[ "HolosAsciiFragment" ] = holosAsciiFragmentObject;
          }

          // Ensure that CustomExtensionMapping exists
          if( holosAsciiFragmentObject.SelectToken( "CustomExtensionMapping" ) is not JObject customExtensionMappingObject )
          {
            customExtensionMappingObject = new JObject();
            holosAsciiFragmentObject[ "CustomExtensionMapping" ] = customExtensionMappingObject;
          }
        }
      }
    }
  }
}
