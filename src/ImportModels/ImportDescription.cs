/*
 * Pairs a sealed input group with the source of the import options that configure its import. Both
 * are set once by the constructor and only read afterwards.
 */
using System;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
    /// <summary>
    /// Active configuration for an import of a sealed input group.
    /// </summary>
    public class ImportDescription
    {
        public SealedInputGroup InputGroup { get; private set; }
        public ImportOptionsSource ImportOptionsSource { get; private set; }

        public ImportDescription(SealedInputGroup group, ImportOptionsSource optionsSource)
        {
            this.InputGroup = group;
            ImportOptionsSource = optionsSource;
        }

        public override string ToString()
        {
            // Both values are formatted through their own ToString, and a null one appears as
            // empty text.
            return String.Format("{0} configured by {1}", this.InputGroup, ImportOptionsSource);
        }
    }
}
