using Zenlelio.WELVIREL.PiWeb.Common.Localization;
using Zenlelio.WELVIREL.Qdb.Import.Common.InputFilters;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatWeldetroTransfer : AbstractImportFormat
    {

        /// <summary>
        /// "WeldetroTransfer" is the register key and must be unique when case is ignored. The private
        /// constructor is reachable only through the nested provider.
        /// </summary>
        private ImportFormatWeldetroTransfer()
            : base( "WeldetroTransfer", GetFormatInformation(), 0 )
        {
        }

        /// <summary>
        /// A custom WeldetroTransferInputFilter replaces the default filter over ".dfd", ".dfx" and
        /// ".dfq".
        /// </summary>
        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "WeldetroDescription" );
            formatInformationBuilder.InputFilter = new WeldetroTransferInputFilter();
            formatInformationBuilder.StandardFileExtensions = new string[] {".dfd", ".dfx", ".dfq"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            // The call resolves to the target overload for this concrete type.
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatWeldetroTransfer>
        {
            protected override ImportFormatWeldetroTransfer CreateFormat()
            {
                return new ImportFormatWeldetroTransfer();
            }
        }
    }
}
