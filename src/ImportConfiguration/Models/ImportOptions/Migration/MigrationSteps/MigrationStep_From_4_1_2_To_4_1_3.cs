using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
  /// <summary>
  /// Provides a migration step that converts import options from version 4.1.2.0 format to version 4.1.3.0 format.
  /// </summary>
public class MigrationStep_From_4_1_2_To_4_1_3 : AbstractMigrationStep
  {
    /// <inheritdoc/>
    public MigrationStep_From_4_1_2_To_4_1_3() :
      base( MigrationVersions.V4_1_2_0, MigrationVersions.V4_1_3_0 )
    { }

    /// <inheritdoc />
    protected override void DoMigration( JObject jObject )
    {
      // Holos
      if( jObject.SelectToken( "ParserOptions.HolosAsciiFragment" ) is JObject holosFragment )
      {
        // The default ignores Diameter with a null value. An existing IgnoreCharacteristics, even
        // an empty one, is kept unchanged.
        if( holosFragment.SelectToken( "IgnoreCharacteristics" ) == null )
          holosFragment.Add( "IgnoreCharacteristics", new JObject
          {
            { "Diameter", null }
          } );
      }
    }
  }
}
