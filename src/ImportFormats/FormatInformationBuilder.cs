using Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats
{
    using System.Collections.Generic;

    /// <summary>
    /// Helper class to build format information step by step.
    /// See: <see cref="FormatInformation"/> for more details.
    /// </summary>
    public class FormatInformationBuilder
    {
        /// <summary>
        /// Sets the description of this import format.
        /// </summary>
        public string Description;

        /// <summary>
        /// Sets a list of standard extensions used by this import format.
        /// </summary>
        public IEnumerable<string> StandardFileExtensions;

        /// <summary>
        /// Sets a value indicating whether this is a legacy import format.
        /// </summary>
        public bool IsLegacyFormat;

        /// <summary>
        /// Sets an input filter specifically tailored for this kind of import format.
        /// This defaults to an <see cref="SingleInputFilter"/>.
        /// </summary>
        public IInputFilter InputFilter;

        /// <summary>
        /// Sets a value indicating whether this legacy format is binary or textual.
        /// </summary>
        public bool IsBinaryFormat;

        /// <summary>
        /// Sets a value indicating whether the preview of this format is incomplete.
        /// </summary>
        public bool HasIncompletePreview;

        /// <summary>
        /// Sets a value indicating whether this import format is currently disabled.
        /// </summary>
        public bool IsDisabled;

        /// <summary>
        /// Builds a format information instance out of the current builder data.
        /// </summary>
        public FormatInformation BuildFormatInformation()
        {
            // Each call creates a new instance from the current field values, so one builder can
            // produce several instances. Null Description, StandardFileExtensions and InputFilter
            // are filled with defaults by the constructor, not here.
            return new FormatInformation( this );
        }
    }
}
