using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps
{
  /// <summary>
  /// Provides a migration step that converts import options from version 4.0.0.0 format to version 4.1.0.0 format.
  /// </summary>
  /// <remarks>This migration moves or converts the <c> LimitMPLength </c> and <c> MaxMPLength </c> properties
  /// from the TruncationFragment object into the new <c> ApplyMpNameRule </c> and <c> MpNameRule </c>
  /// properties, if they are not already present. It also ensures that the <c> DmoFragment </c> object contains the
  /// <c> EvaluateIdaMeasurementRegions </c> property, defaulting it to <see langword="false" /> if missing. This step
  /// ensures backward compatibility when upgrading from version 4.0.0.0. The migration is idempotent and safe to apply
  /// multiple times.</remarks>
  public class MigrationStep_From_4_0_0_To_4_1_0 : AbstractMigrationStep
  {
    /// <inheritdoc/>
    public MigrationStep_From_4_0_0_To_4_1_0() :
      base( MigrationVersions.V4_0_0_0, MigrationVersions.V4_1_0_0 )
    { }

    /// <inheritdoc />
    protected override void DoMigration( JObject jObject )
    {
      if( jObject.SelectToken( "ParserOptions.TruncationFragment" ) is JObject truncationFragment )
        MigrateTruncationFragment( jObject, truncationFragment );

      if( jObject.SelectToken( "ParserOptions.DmoFragment" ) is JObject dmoFragmentJObject )
      {
        // Add default value for EvaluateIdaMeasurementRegions if not present
        if( dmoFragmentJObject.SelectToken( "EvaluateIdaMeasurementRegions" ) == null )
          dmoFragmentJObject.Add( "EvaluateIdaMeasurementRegions", new JValue( false ) );
      }
    }

    private void MigrateTruncationFragment( JObject jObject, JObject truncationFragment )
    {
      // The old flag is moved only when it is a real boolean and the new name is still unset.
      // Otherwise LimitMPLength stays, and the step is a no-op on a second run.
      if( jObject.SelectToken( "ParserOptions.TruncationFragment.LimitMPLength" ) is JValue limitMpLength &&
          limitMpLength.Value is not null &&
          limitMpLength.Type == JTokenType.Boolean &&
          jObject.SelectToken( "ParserOptions.TruncationFragment.ApplyMpNameRule" ) is null )
      {
        truncationFragment.Remove( "LimitMPLength" );
        // The same JValue instance is re-added under the new name; it was detached by Remove
        // first, so it has no parent when it is added.
        truncationFragment.Add( "ApplyMpNameRule", limitMpLength );
      }

      if( jObject.SelectToken( "ParserOptions.TruncationFragment.MaxMPLength" ) is JValue maxMpLength &&
          maxMpLength.Value is not null &&
          maxMpLength.Type == JTokenType.Integer &&
          jObject.SelectToken( "ParserOptions.TruncationFragment.MpNameRule" ) is null )
      {
        truncationFragment.Remove( "MaxMPLength" );
        // The integer length becomes a name-rule expression, e.g. MaxMPLength 12 gives
        // "${Substring(Value, 0, 12)}". The doubled braces in the interpolated string emit literal
        // braces.
        truncationFragment.Add( "MpNameRule", $"${{Substring(Value, 0, {maxMpLength.Value})}}" );
      }
    }
  }
}
