using System;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats
{
    /// <summary>
    /// Class that combines information about an import format.
    /// This information may be used to describe those formats and aware users
    /// about the current configuration options.
    /// </summary>
    public class FormatInformation
    {
        /// <summary>
        /// Gets the description of this import format.
        /// If not specified, an unnamed description is used.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets a list of standard extensions used by this import format.
        /// </summary>
        public ReadOnlyList<string> StandardFileExtensions { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this is a legacy import format.
        /// </summary>
        public bool IsLegacyFormat { get; private set; }

        /// <summary>
        /// Gets an input filter specifically tailored for this kind of import format.
        /// This defaults to an <see cref="SingleInputFilter"/>.
        /// </summary>
        public IInputFilter InputFilter { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this legacy format is binary or textual.
        /// </summary>
        public bool IsBinaryFormat { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the preview of this format is incomplete.
        /// </summary>
        public bool HasIncompletePreview { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this import format is currently disabled.
        /// </summary>
        public bool IsDisabled { get; private set; }

        /// <summary>
        /// Constructs a new format information instance using the provided builder data.
        /// </summary>
        /// <param name="formatInformationBuilder">Information about the format to be built.</param>
        public FormatInformation( FormatInformationBuilder formatInformationBuilder )
        {
            // A null builder is rejected here; otherwise each value below is read from the builder
            // once, so later changes to the builder's fields do not reach this instance.
            if( null == formatInformationBuilder ) { throw new ArgumentNullException( "formatInformationBuilder" ); }

            // Only a null description falls back to the localized unnamed text; an empty string is
            // kept as given.
            Description = formatInformationBuilder.Description ?? ResourceHelper.Get<Resources>( "UnnamedFormatDescription" );
            // A null extension list becomes an empty list, so callers can always enumerate
            // StandardFileExtensions without a null check.
            StandardFileExtensions = formatInformationBuilder.StandardFileExtensions != null ? new ReadOnlyList<string>( formatInformationBuilder.StandardFileExtensions ) : new ReadOnlyList<string>();
            IsLegacyFormat = formatInformationBuilder.IsLegacyFormat;
            // The default filter is built from the already normalized extension list, so this must
            // stay after that assignment. For example, {".zwi"} gives a SingleInputFilter over
            // ".zwi".
            InputFilter = formatInformationBuilder.InputFilter ?? new SingleInputFilter( StandardFileExtensions );
            IsBinaryFormat = formatInformationBuilder.IsBinaryFormat;
            HasIncompletePreview = formatInformationBuilder.HasIncompletePreview;
            IsDisabled = formatInformationBuilder.IsDisabled;
        }


        /// <summary>
        /// Gets a string representation of this object.
        /// </summary>
        public override string ToString()
        {
            // For example, a description "X" with {".dmo", ".out"} yields "X (.dmo, .out)"; an
            // empty list yields "X ()".
            if( null != StandardFileExtensions )
                return Description + " (" + string.Join( ", ", StandardFileExtensions ) + ")";

            return Description;
        }
    }
}
