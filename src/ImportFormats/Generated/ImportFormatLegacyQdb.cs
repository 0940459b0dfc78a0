/*
 * Defines the legacy QDB import format, flagged as legacy, binary and with an incomplete preview,
 * and registered once through its nested provider.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatLegacyQdb : AbstractImportFormat
    {

        private ImportFormatLegacyQdb()
            : base( "LegacyQdb", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "LegacyQdbDescription" );
            formatInformationBuilder.StandardFileExtensions = new string[] {".qdb"};
            formatInformationBuilder.IsLegacyFormat = true;
            formatInformationBuilder.IsBinaryFormat = true;
            // Besides the legacy and binary flags, this format marks its preview as incomplete;
            // FormatInformation keeps the value as given.
            formatInformationBuilder.HasIncompletePreview = true;
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatLegacyQdb>
        {
            protected override ImportFormatLegacyQdb CreateFormat()
            {
                // The base class calls this only while no instance is stored, then returns that
                // instance on every later request.
                return new ImportFormatLegacyQdb();
            }
        }
    }
}
