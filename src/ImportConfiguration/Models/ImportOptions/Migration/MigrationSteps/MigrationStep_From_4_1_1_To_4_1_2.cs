using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
  /// <summary>
  /// Provides a migration step that converts import options from version 4.1.1 to version 4.1.2.
  /// </summary>
  /// <remarks> This migration step ensures that the import options object contains all required properties for
  /// version 4.1.2, preserving existing values and adding missing fields with safe default values. It is intended for
  /// internal use during import options migration and should not be called directly by consumers. The migration process
  /// is idempotent for this version and does not modify data structures beyond adding missing
  /// properties.</remarks>
  public class MigrationStep_From_4_1_1_To_4_1_2 : AbstractMigrationStep
  {
    /// <inheritdoc/>
    public MigrationStep_From_4_1_1_To_4_1_2() :
      base( MigrationVersions.V4_1_1_0, MigrationVersions.V4_1_2_0 )
    { }

    /// <inheritdoc />
    protected override void DoMigration( JObject jObject )
    {
      // DMO Fragment
      if( jObject.SelectToken( "ParserOptions.DmoFragment" ) is JObject dmoFragment )
      {
        // Add throws if the key already exists, hence the null check. An explicit JSON null is
        // treated as present and left as is, because SelectToken returns it.
        if( dmoFragment.SelectToken( "OutfilOutputNaming" ) == null )
          dmoFragment.Add( "OutfilOutputNaming", new JValue( false ) );
      }
    }
  }
}
