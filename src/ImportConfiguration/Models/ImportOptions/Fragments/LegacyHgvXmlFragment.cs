namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    using Zenlelio.WELVIREL.PiWeb.Common.Collections;

    /// <summary>
    /// Option section for the legacy HGV XML format; every flag except the feature-characteristics
    /// filter defaults to true.
    /// </summary>
    public class LegacyHgvXmlFragment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LegacyHgvXmlFragment"/> class.
        /// </summary>
        public LegacyHgvXmlFragment()
        {
            // Initialized so a deserialized section without the key still yields an empty,
            // non-null mapping.
            this.CustomExtensionMapping = new InsertionOrderedDictionary<string, string>();
        }

        /// <summary>
        /// Gets or sets the custom extension mapping.
        /// </summary>
        public InsertionOrderedDictionary<string, string> CustomExtensionMapping { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether characteristics without any feature characteristics should be ignored.
        /// </summary>
        public bool IgnoreCharacteristicsWithoutFeatureCharacteristics { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether child characteristics will get prepended by their parent characteristic name.
        /// </summary>
        public bool PrependParentCharacteristicNameOnChildren { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether an error should be logged if the conversion of the measurement date fails.
        /// </summary>
        public bool ErrorOnConvertOfMeasurementDate { get; set; } = true;

        /// <summary>
        /// Gets or sets a value indicating whether an error should be logged if the conversion of the measurement time fails.
        /// </summary>
        public bool ErrorOnConvertOfMeasurementTime { get; set; } = true;

        /// <summary>
        /// Gets or sets a value inidcationg whether to do a conistency check on the parent characteristics of SubCharacterstics
        /// </summary>
        public bool CheckConsistencyOfSubCharacteristic { get; set; } = true;
    }
}
