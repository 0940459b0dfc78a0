/*
 * Defines the legacy PTX import format, marked legacy and binary, whose one instance is built by
 * the nested provider found through the reflection scan.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatLegacyPtx : AbstractImportFormat
    {

        private ImportFormatLegacyPtx()
            : base( "LegacyPtx", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "LegacyPtxDescription" );
            formatInformationBuilder.StandardFileExtensions = new string[] {".ptx"};
            // No input filter is set, so FormatInformation falls back to a SingleInputFilter over
            // .ptx; the two flags below are copied into it unchanged.
            formatInformationBuilder.IsLegacyFormat = true;
            formatInformationBuilder.IsBinaryFormat = true;
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatLegacyPtx>
        {
            /// <summary>
            /// Runs at most once per process under the base class lock; later calls return the
            /// stored instance.
            /// </summary>
            protected override ImportFormatLegacyPtx CreateFormat()
            {
                return new ImportFormatLegacyPtx();
            }
        }
    }
}
