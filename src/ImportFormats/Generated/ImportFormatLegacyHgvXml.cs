/*
 * Defines the legacy HGV XML import format for .xml files, created once by its nested provider and
 * registered under the key "LegacyHgvXml".
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatLegacyHgvXml : AbstractImportFormat
    {

        private ImportFormatLegacyHgvXml()
            : base( "LegacyHgvXml", GetFormatInformation(), 1 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "LegacyHgvXmlDescription" );
            // MDM also claims .xml, so .xml is added to the all-supported filter once per format,
            // and each of the two formats gets its own dialog filter entry.
            formatInformationBuilder.StandardFileExtensions = new string[] {".xml"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatLegacyHgvXml>
        {
            protected override ImportFormatLegacyHgvXml CreateFormat()
            {
                return new ImportFormatLegacyHgvXml();
            }
        }
    }
}
