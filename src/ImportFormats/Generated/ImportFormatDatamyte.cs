/*
 * Registers the Datamyte import format: a builder supplies its localized description and the .doa
 * extension, and the nested provider creates the one instance that the reflection scan in
 * ImportFormatCollection stores in the format register.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatDatamyte : AbstractImportFormat
    {

        private ImportFormatDatamyte()
            : base( "Datamyte", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "DatamyteDescription" );
            // No InputFilter is set, so FormatInformation builds a default SingleInputFilter over
            // these extensions.
            formatInformationBuilder.StandardFileExtensions = new string[] {".doa"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            // Passing this with its concrete static type lets overload resolution pick the
            // target's Call for this exact format.
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatDatamyte>
        {
            protected override ImportFormatDatamyte CreateFormat()
            {
                return new ImportFormatDatamyte();
            }
        }
    }
}
