namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    #region using...

    using System;
    using System.Collections.Generic;

    using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;

    #endregion

    /// <summary>
    /// A fragment that configures attribute mapping.
    /// </summary>
    public class MappingFragment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MappingFragment"/> class
        /// with a copy of the given list of mappings.
        /// </summary>
        /// <param name="mappings">The list of mappings.</param>
        public MappingFragment(IEnumerable<MappingEntry> mappings)
        {
            if (mappings == null)
            {
                throw new ArgumentNullException("mappings");
            }

            // Copies the given mappings, so later changes to the caller's sequence do not affect
            // this fragment.
            this.Mappings = new List<MappingEntry>(mappings);
            // Both constructors enable automapping, so it stays on unless the configuration turns
            // it off.
            this.Automap = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MappingFragment"/> class. 
        /// </summary>
        public MappingFragment()
        {
            this.Mappings = new List<MappingEntry>();
            this.Automap = true;
        }

        /// <summary>
        /// Gets or sets the list of mappings.
        /// </summary>
        public List<MappingEntry> Mappings { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to automap characteristic properties when they were not mapped by the custom templates.
        /// </summary>
        public bool Automap { get; set; }
    }
}
