/*
 * Upgrades a version 3.0 import-options JSON tree in place to the 4.0 shape. DoMigration first
 * rewrites the merge options, then, only when ImportFormat is a JValue and ParserOptions is an
 * object, dispatches on the format text to fill in parser fragment defaults for LegacyQdb or Dmo.
 * In those fragments, only absent keys receive defaults.
 */
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{

  /// <summary>
  ///   This migration step migrates version 3.0 to 4.0 format options.
  /// </summary>
  public class MigrationStep_From_3_0_0_To_4_0_0 : AbstractMigrationStep
  {

    /// <inheritdoc/>
    public MigrationStep_From_3_0_0_To_4_0_0()
      : base( MigrationVersions.V3_0, MigrationVersions.V4_0_0_0 )
    {
    }

    /// <inheritdoc />
    protected override void DoMigration( JObject jObject )
    {
      // This runs before the format checks, so merge options are migrated even when ImportFormat
      // or ParserOptions is missing.
      MigrateMergeOptions( jObject );

      if( !( jObject.SelectToken( "ImportFormat" ) is JValue importFormat ) )
        return;

      if( ! ( jObject.SelectToken( "ParserOptions" ) is JObject parserOptionsObject ) )
        return;

      // Any other format leaves ParserOptions untouched.
      if( importFormat.Value.ToString() == "LegacyQdb" )
        MigrateLegacyQdb( parserOptionsObject );
      else if( importFormat.Value.ToString() == "Dmo" )
        MigrateDmoFragment( parserOptionsObject );
    }

    private void MigrateMergeOptions( JObject jObject )
    {
      if( !( jObject.SelectToken( "MergeOptions" ) is JObject mergeOptions ) )
        return;

      // Only a JSON boolean true counts as active; a missing flag, false or a string value takes
      // the else branch.
      if( mergeOptions.GetValue( "ExtendExistingMeasurements" ) is JValue extendExistingMeasurements &&
          extendExistingMeasurements.Type == JTokenType.Boolean &&
          (bool)extendExistingMeasurements.Value )
      {
        mergeOptions.TryGetValue( "ExtendExistingMeasurementsKeys", out _ );
        // A non-array value under the new key is replaced by a fresh empty array.
        if( !( mergeOptions[ "ExtendExistingMeasurementsKeys" ] is JArray extendExistingMeasurementsKeys ) )
        {
          extendExistingMeasurementsKeys = new JArray();
          mergeOptions[ "ExtendExistingMeasurementsKeys" ] = extendExistingMeasurementsKeys;
        }

        mergeOptions.TryGetValue( "ExtendExistingMeasurementsKey", out var extendExistingMeasurementsKey );
        // Example: {"ExtendExistingMeasurements":true,"ExtendExistingMeasurementsKey":"K"} ends as
        // {"ExtendExistingMeasurementsKeys":["K"]}. A JSON null key is removed without being
        // added.
        if( extendExistingMeasurementsKey is not null )
        {
          if( extendExistingMeasurementsKey.Type != JTokenType.Null )
            extendExistingMeasurementsKeys.Add( extendExistingMeasurementsKey );

          mergeOptions.Remove( "ExtendExistingMeasurementsKey" );
        }
      }
      else
      {
        // Not active, replace old key with empty array.
        mergeOptions[ "ExtendExistingMeasurementsKeys" ] = new JArray();
        mergeOptions.Remove( "ExtendExistingMeasurementsKey" );
      }

      // The flag is removed in both branches, leaving only the keys array.
      mergeOptions.Remove( "ExtendExistingMeasurements" );
    }

    private void MigrateLegacyQdb( JObject parserOptionsObject )
    {
      if( !( parserOptionsObject.SelectToken( "QdbImageFragment" ) is JObject qdbImageFragmentObject ) )
      {
        qdbImageFragmentObject = new JObject();
        parserOptionsObject[ "QdbImageFragment" ] = qdbImageFragmentObject;
      }

      // SelectToken returns null only when the property is absent, so an explicit value such as
      // false is kept.
      if( qdbImageFragmentObject.SelectToken( "CreateRootAsSubpart" ) == null )
        qdbImageFragmentObject[ "CreateRootAsSubpart" ] = new JValue( true );
    }

    private void MigrateDmoFragment( JObject parserOptionsObject )
    {
      if( !( parserOptionsObject.SelectToken( "DmoFragment" ) is JObject dmoFragmentObject ) )
        return;

      // A missing DmoDialect yields null, which matches neither dialect. A JSON
      // null yields an empty string, which matches neither dialect.
      var dmoDialect = dmoFragmentObject.GetValue( "DmoDialect" )?.ToString();

      var isFaw = dmoDialect == "FAW";
      // Both Evlelix and FAW take tolerance names and extensions from the tolerance by default.
      // Only FAW also gets the D to E extension mapping.
      var isEvlelixFaw = dmoDialect == "FAW" || dmoDialect == "Evlelix";

      // GetValue is null only for an absent property; an explicit JSON null stays as it is.
      if( dmoFragmentObject.GetValue( "FDNameFromTol" ) is null )
        dmoFragmentObject[ "FDNameFromTol" ] = new JValue( isEvlelixFaw );

      if( dmoFragmentObject.GetValue( "FDExtFromTol" ) is null )
        dmoFragmentObject[ "FDExtFromTol" ] = new JValue( isEvlelixFaw );

      // Example: for dialect "FAW" this yields {"D":"E"}; for "Evlelix" or any other dialect the
      // mapping stays empty.
      if( dmoFragmentObject.GetValue( "FDExtFromTolMapping" ) is null )
      {
        var mapping = new JObject();

        dmoFragmentObject[ "FDExtFromTolMapping" ] = mapping;

        if( isFaw )
          mapping[ "D" ] = new JValue( "E" );
      }

      if( dmoFragmentObject.GetValue( "IgnoreEmptyMeasurementPoints" ) is null )
        dmoFragmentObject[ "IgnoreEmptyMeasurementPoints" ] = new JValue( false );

      if( dmoFragmentObject.GetValue( "IgnoreToleranceTypes" ) is null )
        dmoFragmentObject[ "IgnoreToleranceTypes" ] = new JArray();
    }

  }

}
