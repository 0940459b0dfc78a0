using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatValviviaZwi : AbstractImportFormat
    {

        /// <summary>
        /// The constructor is private, so the nested provider is the only way to create this
        /// format. "ValviviaZwi" is the register key and must be unique when case is ignored.
        /// </summary>
        private ImportFormatValviviaZwi()
            : base( "ValviviaZwi", GetFormatInformation(), 0 )
        {
        }

        /// <summary>
        /// No input filter is set, so a SingleInputFilter over ".zwi" is used by default.
        /// </summary>
        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "ValviviaZwiDescription" );
            formatInformationBuilder.StandardFileExtensions = new string[] {".zwi"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            // The call resolves to the target overload for this concrete type.
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatValviviaZwi>
        {
            protected override ImportFormatValviviaZwi CreateFormat()
            {
                return new ImportFormatValviviaZwi();
            }
        }
    }
}
