/*
 * Reads and checks the version stored in import-options JSON, and runs version migrations as an
 * `IUpgradeHandler`. `ExtractVersion` and `CheckVersionCeiling` are static so that
 * `ImportOptionsSource` can validate a tree with them. `Upgrade` strips metadata, reads the
 * version, and hands the object to `MigrationStepManager` starting at that version.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions
{
    using System;

    using log4net;

    using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.UpgradeHandler;
    using Factories.Exceptions;
    using Newtonsoft.Json.Linq;
    using Migration;

    public class ImportOptionsUpgradeHandler : IUpgradeHandler
    {
        #region public fields and constants

        private static readonly ILog Log = LogManager.GetLogger("ImportOptionsUpgradeHandler");
        public static readonly Version ExportVersion = MigrationVersions.CurrentVersion;  

        #endregion

        #region public methods

        public static Version ExtractVersion(JToken jToken)
        {
            if (!(jToken is JObject jObject))
            {
                Log.Warn("Cannot read version node because parent is not an object.");
                throw new ImportOptionsException("Import settings version string is unreadable.");
            }

            var jValueVersion = jObject["Version"];

            if (jValueVersion == null)
            {
                Log.Warn("Skipping migration of configuration object without version information.");
                throw new ImportOptionsException("Import settings version string is unreadable.");
            }

            string? versionString = jValueVersion.ToString();

            Version version;

            if (!Version.TryParse(versionString, out version))
            {
                Log.Warn("Cannot parse version: " + versionString);
                throw new ImportOptionsException("Import settings version string is unreadable.");
            }

            return version;
        }

        public static void CheckVersionCeiling(Version? testVersion)
        {
            if (testVersion == null)
            {
                throw new ImportOptionsException(
                    $"Expected version {ExportVersion.Major}.{ExportVersion.Minor}.x.x or lower " +
                    $"but found no version information");
            }

            if (testVersion.Major > ExportVersion.Major)
            {
                throw new ImportOptionsException(
                    $"Expected version {ExportVersion.Major}.{ExportVersion.Minor}.x.x or lower " +
                    $"but found version {testVersion}");
            }

            if (testVersion.Major == ExportVersion.Major && testVersion.Minor > ExportVersion.Minor)
            {
                throw new ImportOptionsException(
                    $"Expected version {ExportVersion.Major}.{ExportVersion.Minor}.x.x or lower " +
                    $"but found version {testVersion}");
            }
        }

        #endregion

        #region explicit interface implementations

        /// <summary>
        /// Throws instead of returning null when the version cannot be read.
        /// </summary>
        Version? IUpgradeHandler.ReadVersion(JToken jToken)
        {
            return ExtractVersion(jToken);
        }

        #endregion

        #region public properties

        public Version ExpectedVersion => ExportVersion;

        #endregion

        #region public methods

        /// <summary>
        /// Metadata is removed before the version is read. A tree whose version cannot be read is
        /// left unmigrated without an error, and validation in `ImportOptionsSource` reports it
        /// later.
        /// </summary>
        public void Upgrade(JToken jToken)
        {
            jToken.RemoveAllMetaData();

            Version currentVersion;

            try
            {
                currentVersion = ExtractVersion(jToken);
            }
            catch (ImportOptionsException)
            {
                return;
            }

            // `ExtractVersion` has already rejected non-objects; this check only provides the
            // typed `jObject`.
            if (!(jToken is JObject jObject))
                return;

            var migrationStepManager = new MigrationStepManager();
            migrationStepManager.StartMigration(currentVersion, jObject);
        }

        #endregion
    }
}
