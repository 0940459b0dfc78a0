/*
 * Runs the import-options JSON through a fixed chain of migration steps. StartMigration threads a
 * version through the list: a step returns its input unchanged when that version is already at or
 * past its target; otherwise it requires an exact match with its required version, edits the
 * JObject in place, writes its target into the "Version" property and returns that target for the
 * next step.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using System;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration.MigrationSteps;
using Newtonsoft.Json.Linq;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration
{
    /// <summary>
    /// This class manages the migration steps.
    /// </summary>
    public class MigrationStepManager
    {
        /// <summary>
        /// The logger instance.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger("MigrationStepManager");
        /// <summary>
        /// List holding the migration steps.
        /// </summary>
        readonly List<AbstractMigrationStep> _MigrationSteps = new List<AbstractMigrationStep>();

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStepManager"/> class.
        /// </summary>
        public MigrationStepManager()
        {
            // Order matters: a step runs only when its required version equals exactly what the
            // previous step returned, so a step out of sequence makes the chain throw
            // InvalidOperationException.
            _MigrationSteps.Add(new MigrationStep_From_1_0_0_To_2_0_0());
            _MigrationSteps.Add(new MigrationStep_From_2_0_0_To_3_0_0());
            _MigrationSteps.Add(new MigrationStep_From_3_0_0_To_4_0_0());
            _MigrationSteps.Add(new MigrationStep_From_4_0_0_To_4_1_0());
            _MigrationSteps.Add(new MigrationStep_From_4_1_0_To_4_1_1());
            _MigrationSteps.Add(new MigrationStep_From_4_1_1_To_4_1_2());
            _MigrationSteps.Add(new MigrationStep_From_4_1_2_To_4_1_3());
            _MigrationSteps.Add(new MigrationStep_From_4_1_3_To_4_1_4());
            _MigrationSteps.Add(new MigrationStep_From_4_1_4_To_5_0_0());
            _MigrationSteps.Add(new MigrationStep_From_5_0_0_To_5_0_1());
            _MigrationSteps.Add(new MigrationStep_From_5_0_1_To_5_0_2());
            _MigrationSteps.Add(new MigrationStep_From_5_0_2_To_6_0_0());
            _MigrationSteps.Add(new MigrationStep_From_6_0_0_To_6_0_1());
            _MigrationSteps.Add(new MigrationStep_From_6_0_1_To_6_0_2());
            _MigrationSteps.Add(new MigrationStep_From_6_0_2_To_6_0_3());
            _MigrationSteps.Add(new MigrationStep_From_6_0_3_To_7_0_0());
            _MigrationSteps.Add(new MigrationStep_From_7_0_0_To_7_0_1());
            _MigrationSteps.Add(new MigrationStep_From_7_0_1_To_7_0_2());
            _MigrationSteps.Add(new MigrationStep_From_7_0_2_To_7_0_3());
            _MigrationSteps.Add(new MigrationStep_From_7_0_3_To_7_0_4());
            _MigrationSteps.Add(new MigrationStep_From_7_0_4_To_7_0_5());
            _MigrationSteps.Add(new MigrationStep_From_7_0_5_To_7_0_6());
        }

        /// <summary>
        /// Starts the migration.
        /// </summary>
        /// <param name="originVersion">The origin version.</param>
        /// <param name="toMigrate">The json data to migrate.</param>
        public void StartMigration(Version originVersion, JObject toMigrate)
        {
            Log.Debug($"Starting migration of import options from version: {originVersion}");

            // Carries the version from step to step; starting at the origin makes steps targeting
            // that version or lower skip.
            var firstToLastVersion = originVersion;
            foreach (var migrationStep in _MigrationSteps)
            {
                // Changes happen in place, so if a step throws, the edits and "Version" value from
                // earlier steps stay in toMigrate while the exception leaves this method.
                firstToLastVersion = migrationStep.StartMigration(firstToLastVersion, toMigrate);
            }

            // Version's != compares values, so "no migration" is logged only when every step
            // skipped, as when the origin is already the last target or higher.
            if (originVersion != firstToLastVersion)
                Log.Debug($"Finished migration of import options from version '{originVersion}' to version '{firstToLastVersion}'");
            else
                Log.Debug("No migration of import options accomplished");
        }
    }
}
