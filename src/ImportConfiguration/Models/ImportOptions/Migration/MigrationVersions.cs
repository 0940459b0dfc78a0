using System;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Migration
{
    /// <summary>
    /// List of versions to use within migration steps.
    /// </summary>
    public static class MigrationVersions
    {
        /// <summary>
        /// Version 1.0
        /// </summary>
        public static readonly Version V1_0 = new Version(1, 0);

        /// <summary>
        /// Version 2.0
        /// </summary>
        public static readonly Version V2_0 = new Version(2, 0);

        /// <summary>
        /// Version 3.0
        /// </summary>
        public static readonly Version V3_0 = new Version(3, 0);

        /// <summary>
        /// Version 3.4.0.0
        /// </summary>
        public static readonly Version V3_4_0_0 = new Version(3, 4, 0, 0);

        /// <summary>
        /// Version 4.0.0.0
        /// </summary>
        public static readonly Version V4_0_0_0 = new Version(4, 0, 0, 0);

        /// <summary>
        /// Version 4.1.0.0
        /// </summary>
        public static readonly Version V4_1_0_0 = new Version(4, 1, 0, 0);

        /// <summary>
        /// Version 4.1.1.0
        /// </summary>
        public static readonly Version V4_1_1_0 = new Version(4, 1, 1, 0);

        /// <summary>
        /// Version 4.1.2.0
        /// </summary>
        public static readonly Version V4_1_2_0 = new Version(4, 1, 2, 0);

        /// <summary>
        /// Version 4.1.3.0
        /// </summary>
        public static readonly Version V4_1_3_0 = new Version(4, 1, 3, 0);

        /// <summary>
        /// Version 4.1.4.0
        /// </summary>
        public static readonly Version V4_1_4_0 = new Version(4, 1, 4, 0);

        /// <summary>
        /// Version 5.0.0.0
        /// </summary>
        public static readonly Version V5_0_0_0 = new Version(5, 0, 0, 0);

        /// <summary>
        /// Version 5.0.1.0
        /// </summary>
        public static readonly Version V5_0_1_0 = new Version(5, 0, 1, 0);

        /// <summary>
        /// Version 5.0.2.0
        /// </summary>
        public static readonly Version V5_0_2_0 = new Version(5, 0, 2, 0);

        /// <summary>
        /// Version 6.0.0.0
        /// </summary>
        public static readonly Version V6_0_0_0 = new Version(6, 0, 0, 0);

        /// <summary>
        /// Version 6.0.1.0
        /// </summary>
        public static readonly Version V6_0_1_0 = new Version(6, 0, 1, 0);

        /// <summary>
        /// Version 6.0.2.0
        /// </summary>
        public static readonly Version V6_0_2_0 = new Version(6, 0, 2, 0);

        /// <summary>
        /// Version 6.0.3.0
        /// </summary>
        public static readonly Version V6_0_3_0 = new Version(6, 0, 3, 0);

        /// <summary>
        /// Version 7.0.0.0
        /// </summary>
        public static readonly Version V7_0_0_0 = new Version(7, 0, 0, 0);

        /// <summary>
        /// Version 7.0.1.0
        /// </summary>
        public static readonly Version V7_0_1_0 = new Version(7, 0, 1, 0);

        /// <summary>
        /// Version 7.0.2.0
        /// </summary>
        public static readonly Version V7_0_2_0 = new Version(7, 0, 2, 0);

        /// <summary>
        /// Version 7.0.3.0
        /// </summary>
        public static readonly Version V7_0_3_0 = new Version(7, 0, 3, 0);

        /// <summary>
        /// Version 7.0.4.0
        /// </summary>
        public static readonly Version V7_0_4_0 = new Version(7, 0, 4, 0);

        /// <summary>
        /// Version 7.0.5.0
        /// </summary>
        public static readonly Version V7_0_5_0 = new Version(7, 0, 5, 0);

        /// <summary>
        /// Version 7.0.6.0
        /// </summary>
        public static readonly Version V7_0_6_0 = new Version(7, 0, 6, 0);

        /// <summary>
        /// The current version.
        /// </summary>
        public static readonly Version CurrentVersion = V7_0_6_0;
    }
}
