using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
  /// <summary>
  /// Provides a migration step that converts import options from version 4.1.3.0 format to version 4.1.4.0 format.
  /// </summary>
public class MigrationStep_From_4_1_3_To_4_1_4 : AbstractMigrationStep
  {
    /// <inheritdoc/>
    public MigrationStep_From_4_1_3_To_4_1_4() :
      base( MigrationVersions.V4_1_3_0, MigrationVersions.V4_1_4_0 )
    { }

    /// <inheritdoc />
    protected override void DoMigration( JObject jObject )
    {
      // Holos
      if( jObject.SelectToken( "ParserOptions.HolosAsciiFragment" ) is JObject holosFragment )
      {
        // A new empty mapping is added next to CustomExtensionMapping without touching the
        // existing one. Configurations with no HolosAsciiFragment object gain nothing.
        if( holosFragment.SelectToken( "CustomExtensionMapping2" ) == null )
          holosFragment.Add( "CustomExtensionMapping2", new JObject() );
      }
    }
  }
}
