using log4net;
using Newtonsoft.Json.Linq;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using System;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration
{
    /// <summary>
    /// Abstract class to speed up implementation of a migration step.
    /// </summary>
    public abstract class AbstractMigrationStep
    {
        /// <summary>
        /// The logger instance.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger("AbstractMigrationStep");
        /// <summary>
        /// Directory-part of resource-string for legacy data
        /// </summary>
        protected const String JsonSnippetResourceDirectory = "Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Resources.JsonSnippets";
        /// <summary>
        /// The version to migrate to.
        /// </summary>
        protected readonly Version TargetVersion;
        /// <summary>
        /// The version required for the migration to work.
        /// </summary>
        readonly Version _RequiredVersion;
        /// <summary>
        /// Initializes a new instance of the <see cref="AbstractMigrationStep" /> class.
        /// </summary>
        /// <param name="requiredVersion">The version required for the migration step to work.</param>
        /// <param name="targetVersion">The version to migrate to.</param>
        protected AbstractMigrationStep(Version requiredVersion, Version targetVersion)
        {
            // Both versions are fixed at construction. The manager relies on each step's required
            // version matching the previous step's target version.
            this._RequiredVersion = requiredVersion;
            this.TargetVersion = targetVersion;
        }

        /// <summary>
        /// Starts the migration.
        /// </summary>
        /// <param name="originVersion">The origin version.</param>
        /// <param name="toMigrate">The json data to migrate.</param>
        /// <returns></returns>
        /// <exception cref="System.InvalidOperationException">
        /// Is thrown when the version does not match the required version of the migration.
        /// To fix this finish the required migration steps in the correct order.
        /// </exception>
        public Version StartMigration(Version originVersion, JObject toMigrate)
        {
            // A step whose target version is not above the document's version is skipped. The
            // origin version is returned unchanged, so later steps in the chain still see the
            // right version.
            if (!this.IsMigrationRequired(originVersion))
                return originVersion;

            CheckRequiredVersion(originVersion);

            Log.Debug(string.Format("Do migration from version '{0}' to version '{1}'", originVersion, this.TargetVersion));
            // DoMigration changes toMigrate in place. If it throws, the JSON may be left half
            // migrated and "Version" is not updated.
            this.DoMigration(toMigrate);

            // Writes the new version into the document only after DoMigration has returned.
            this.FinishMigrationStep(toMigrate);
            return this.TargetVersion;
        }

        #region Template methods

        /// <summary>
        /// Does the migration.
        /// </summary>
        /// <param name="jObject">The json data to migrate.</param>
        protected abstract void DoMigration(JObject jObject);

        /// <summary>
        /// Finishes the migration step.
        /// </summary>
        /// <param name="jObject">The json data to migrate.</param>
        private void FinishMigrationStep(JObject jObject)
        {
            // Overwrites or adds the "Version" property, so the saved JSON records the format it
            // now has.
            jObject["Version"] = this.TargetVersion.ToString();
            Log.Debug(string.Format("Finished migration to version '{0}'", TargetVersion));
        }

        #endregion
        #region Verification

        /// <summary>
        /// Checks the required version.
        /// </summary>
        /// <param name="originVersion">The origin version.</param>
        /// <exception cref="System.InvalidOperationException"></exception>
        private void CheckRequiredVersion(Version originVersion)
        {
            if (this._RequiredVersion == originVersion)
                return;

            Log.Error($"Migration of import options stops unexpectedly. Required version '{_RequiredVersion}' does not match with version '{originVersion}'.");
            throw new InvalidOperationException(ResourceHelper.Format<AbstractMigrationStep>("RequiredVersionFailed", originVersion, this.TargetVersion, this._RequiredVersion));
        }

        /// <summary>
        /// Determines whether [is migration required] [the specified origin version].
        /// </summary>
        /// <param name="originVersion">The origin version.</param>
        /// <returns>
        ///   <c>true</c> if [is migration required] [the specified origin version]; otherwise, <c>false</c>.
        /// </returns>
        protected bool IsMigrationRequired(Version originVersion)
        {
            // The check is strictly less than. A document already at or above the target version,
            // including a newer one, is left untouched.
            return originVersion < this.TargetVersion;
        }

        #endregion
    }
}
