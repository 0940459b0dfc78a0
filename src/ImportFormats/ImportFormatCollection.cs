using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Zenlelio.WELVIREL.PiWeb.Common.IO;
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats
{
    /// <summary>
    /// Base class for import format collections. An import format collection explicitly references all
    /// available import formats.
    /// </summary>
    public abstract class ImportFormatCollection
    {
        #region Members

        /// <summary>
        /// PublicationOnly allows concurrent first readers to each run BuildFormatRegister, but
        /// only one resulting dictionary is published and then used by every reader.
        /// </summary>
        private static readonly Lazy<Dictionary<string, AbstractImportFormat>> FormatRegister = new Lazy<Dictionary<string, AbstractImportFormat>>( BuildFormatRegister, LazyThreadSafetyMode.PublicationOnly );

        #endregion

        #region Properties

        /// <summary>
        /// Gets a dictionary of available import formats.
        /// Known import formats provide a list of file extensions they use.
        /// Other import formats with unknown extensions are available either
        /// through the 'All available files' extension or by selecting a specific extension.
        /// Such specific extensions have to be opened using a specific import format.
        /// See: <see cref="GetFormat"/> and <see cref="ImportFormatProviderAttribute"/> for more details.
        /// </summary>
        public static Dictionary<FileExtensionFilter, AbstractImportFormat> AllFormatExtensionFilters => GetAllFormatExtensionFilters();

        /// <summary>
        /// Gets a collection of know import formats including all available ones.
        /// Known formats are those import formats which can claim a set of file extensions.
        /// These extensions are usually defined in the import formats description file.
        /// The imports may be used without explicitly identifying the desired import format.
        /// See: <see cref="GetFormat"/> and <see cref="ImportFormatProviderAttribute"/> for more details.
        /// </summary>
        public static IEnumerable<AbstractImportFormat> KnownFormats => FormatRegister.Value.Values.OrderBy( format => format.Priority );

        #endregion

        #region Methods

        /// <summary>
        /// Gets a list of import formats which are no longer supported.
        /// </summary>
        /// <returns>List of unsupported formats identifiers.</returns>
        public static List<string> GetNoLongerSupportedFormatIds()
        {
            // This is a fixed list; it is not derived from the register.
            return new List<string>{ "LegacyServiceImport" };
        }

        /// <summary>
        /// Build format register using lazy SI for import formats.
        /// </summary>
        static Dictionary<string, AbstractImportFormat> BuildFormatRegister()
        {
            // Identifiers are compared ignoring case, so "dmo" finds "Dmo", and two formats that
            // differ only in case cannot both be registered.
            var formatRegister = new Dictionary<string, AbstractImportFormat>( StringComparer.OrdinalIgnoreCase );

            // Only this assembly is scanned. A type qualifies only if it is concrete, implements
            // IImportFormatProvider and carries the attribute, which is why the nested
            // FormatProvider classes are found.
            // Where the WPF assemblies are missing (Mono), the types that need them don't load:
            // the scan takes the types that load and skips those that fail.
            Type[] types;
            try { types = typeof( ImportFormatCollection ).Assembly.GetTypes(); }
            catch( ReflectionTypeLoadException ex ) { types = ex.Types.Where( type => type != null ).ToArray(); }
            var validTypes = types
                .Where(
                    type =>
                    {
                        try { return typeof( IImportFormatProvider ).IsAssignableFrom( type ); }
                        catch( Exception ex ) when( ex is TypeLoadException || ex is System.IO.FileNotFoundException ) { return false; }
                    } )
                .Where(
                    type =>
                        !type.IsAbstract &&
                        Attribute.IsDefined( type, typeof( ImportFormatProviderAttribute ) ) );

            foreach( var type in validTypes )
            {
                // Activator.CreateInstance needs a public parameterless constructor on each
                // provider type.
                var format = ( (IImportFormatProvider) Activator.CreateInstance( type ) ).GetFormat();
                // Dictionary.Add throws on a duplicate identifier, which makes the whole register
                // build fail.
                formatRegister.Add( format.FormatIdentifier, format );
            }

            return formatRegister;
        }

        /// <summary>
        /// Gets an import format from the import format collection using it's unique identifier.
        /// </summary>
        /// <param name="identifier">Format identifier which is a unique name of an import format.</param>
        /// <param name="onlyEnabled">(optional) When an import format already exists, it may be disabled.
        /// By not specifying the onlyEnabled parameter you may receive a disabled one.</param>
        public static AbstractImportFormat GetFormat( string identifier, bool onlyEnabled = false )
        {
            if( null == identifier ) { throw new ArgumentNullException( "identifier" ); }

            AbstractImportFormat importFormat;
            // An unknown identifier gives null rather than an exception.
            if( FormatRegister.Value.TryGetValue( identifier, out importFormat ) )
            {
                // A disabled format is returned only when onlyEnabled is false.
                if( !onlyEnabled || !importFormat.FormatInformation.IsDisabled ) { return importFormat; }
            }

            return null;
        }

        /// <summary>
        /// Builds a dictionary of all known extensions mapping to the corresponding import format.
        /// The dummy item for this collection uses a 'null' mapping.
        /// The last batch of collection entries are built from all known file extensions grouped
        /// by their import formats.
        /// </summary>
        static Dictionary<FileExtensionFilter, AbstractImportFormat> GetAllFormatExtensionFilters()
        {
            var filters = new Dictionary<FileExtensionFilter, AbstractImportFormat>();

            {
                var allFileExtensions = new List<string>();

                // Disabled formats are left out. Extensions shared by several formats, such as
                // ".txt", appear more than once in the combined list.
                foreach( var importFormat in KnownFormats.Where( format => !format.FormatInformation.IsDisabled ).OrderBy( format => format.FormatInformation.Description ) )
                {
                    allFileExtensions.AddRange( importFormat.FormatInformation.StandardFileExtensions );
                }

                // ".ctl" is offered in addition to the extensions of every format.
                allFileExtensions.Add( ".ctl" );

                // A null value marks filters that do not pick a specific format. The combined
                // filter and the all-files filter are added before the per-format filters.
                filters.Add(
                    new FileExtensionFilter(
                        ResourceHelper.Get<Resources>( "AllSupportedFiles" ),
                        allFileExtensions.ToArray(), true ), null );

                filters.Add( FileExtensionFilter.Create( FileExtensionFilter.CommonFilter.AllFiles ), null );
            }

            // Each enabled format gets one filter, added in order of its description.
            foreach( var importFormat in KnownFormats.Where( format => !format.FormatInformation.IsDisabled ).OrderBy( format => format.FormatInformation.Description ) )
            {
                filters.Add(
                    new FileExtensionFilter(
                        ResourceHelper.Format<Resources>( "SpecificFiles", importFormat.FormatInformation.Description ),
                        importFormat.FormatInformation.StandardFileExtensions.ToArray(), true ),
                    importFormat );
            }

            return filters;
        }

        #endregion
    }
}
