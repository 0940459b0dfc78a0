namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// A fragment that configures the import of A-files.
    /// </summary>
    public class WeldetroFragment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WeldetroFragment"/> class. 
        /// </summary>
        public WeldetroFragment()
        {
            // Default combined keys used when UsePartNameKey, UseCharacteristicNameKey or
            // UseGroupNameKey are set without explicit keys.
            this.PartNameKey = 1002;
            this.CharacteristicNameKey = 2002;
            this.GroupNameKey = 5002;

            // These three evaluations default on; all other flags default off.
            this.EvaluatePositionGroups = true;
            this.EvaluateStructureDefinitions = true;
            this.ImportGroups = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether missing objects should be added to the model.
        /// </summary>
        public bool AdaptCharacteristicStructure { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether structure definitions should be split after a certain level.
        /// </summary>
        public bool ModifyCharacteristicStructure { get; set; }

        /// <summary>
        /// Gets or sets the name of the characteristic combined key for the characteristic names.
        /// </summary>
        public ushort CharacteristicNameKey { get; set; }

        /// <summary>
        /// Gets or sets the name of the characteristic combined key for the group names.
        /// </summary>
        public ushort GroupNameKey { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether attribute statements with no value will be ignored.
        /// </summary>
        public bool IgnoreEmptyAttributeStatements { get; set; }

        /// <summary>
        /// Gets or sets the name of the part combined key for the part names.
        /// </summary>
        public ushort PartNameKey { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the value of CharacteristicNameKey should be used to calculate the QDB name of a characteristic. CharacteristicNameKey must be specified.
        /// </summary>
        public bool UseCharacteristicNameKey { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the value of GroupNameKey should be used to calculate the QDB name of a group. GroupNameKey must be specified.
        /// </summary>
        public bool UseGroupNameKey { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the value of PartNameKey should be used to calculate the QDB name of a part. PartNameKey must be specified.
        /// </summary>
        public bool UsePartNameKey { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether root objects (without parents), which only contain another object, should be replaced by that object. This will cause the root object name to be replaced by the name of the child object.
        /// </summary>
        public bool EliminateSingleRootPart { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether position groups will be evaluated.
        /// </summary>
        public bool EvaluatePositionGroups { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether structure definitions will be evaluated.
        /// </summary>
        public bool EvaluateStructureDefinitions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to import groups.
        /// </summary>
        public bool ImportGroups { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to support attributive measurement values.
        /// </summary>
        public bool SupportAttributiveMeasurementValues { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether qdos no measurement have to be ignored.
        /// </summary>
        public bool IgnoreMeasurementValuesWithZeroValue { get; set; }
    }
}
