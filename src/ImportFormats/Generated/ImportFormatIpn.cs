/*
 * Defines the Ipn import format, which claims three extensions and uses the default input filter;
 * its nested provider yields the single registered instance.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatIpn : AbstractImportFormat
    {

        private ImportFormatIpn()
            : base( "Ipn", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "IpnDescription" );
            // All three extensions map to this one format's dialog filter entry and each is added
            // to the all-supported list.
            formatInformationBuilder.StandardFileExtensions = new string[] {".ipn", ".pcn", ".pcv"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            // Overload resolution on the concrete type picks the target's handler for this format.
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatIpn>
        {
            protected override ImportFormatIpn CreateFormat()
            {
                return new ImportFormatIpn();
            }
        }
    }
}
