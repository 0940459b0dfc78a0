namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    #region using...

    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;

    using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;

    #endregion

    /// <summary>
    /// A fragment that configures path rules.
    /// </summary>
    public class PathRuleFragment
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PathRuleFragment"/> class. 
        /// </summary>
        public PathRuleFragment()
        {
            // Stored as text so an unrecognized value in a file falls back to this policy when
            // read through GetParentPartPolicy.
            this.Policy = CreateParentPartPolicy.CreateParentPartForRootImportOnly.ToString();
            this.Rules = new List<PathRule>();
        }

        /// <summary>
        /// Gets or sets the policy that decides when a new part item gets created.
        /// Possible values are: CreateParentPartForRootImportOnly, CreateParentPartFromFile
        /// </summary>
        public string Policy { get; set; }

        /// <summary>
        /// Gets or sets the list of path rules.
        /// </summary>
        public List<PathRule> Rules { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether characteristics that are not yet in a part will be moved to a part.
        /// </summary>
        public bool MoveRootCharacteristics { get; set; }
    }

    /// <summary>
    /// This class provides helper functions for <see cref="PathRuleFragment"/>.
    /// </summary>
    public static class PathRuleFragmentHelper
    {
        /// <summary>
        /// Figures out the <see cref="CreateParentPartPolicy"/> value.
        /// In error case the policy CreateParentPartForRootImportOnly is returned.
        /// </summary>
        /// <param name="fragment">The path rule fragment.</param>
        public static CreateParentPartPolicy GetParentPartPolicy(this PathRuleFragment fragment)
        {
            if (fragment == null)
            {
                return CreateParentPartPolicy.CreateParentPartForRootImportOnly;
            }

            // Unparseable or null policy text yields CreateParentPartForRootImportOnly, matching
            // the constructor default.
            return Enum.TryParse(fragment.Policy, out CreateParentPartPolicy result) 
                ? result 
                : CreateParentPartPolicy.CreateParentPartForRootImportOnly;
        }
    }
}
