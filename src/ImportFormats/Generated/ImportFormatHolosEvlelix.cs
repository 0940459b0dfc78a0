/*
 * Defines the HolosEvlelix import format: a builder supplies a localized description and the .hol
 * extension, Dispatch hands the instance to a target by its concrete type, and the nested provider
 * creates the one shared instance.
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatHolosEvlelix : AbstractImportFormat
    {

        /// <summary>
        /// "HolosEvlelix" is the register key and must be unique when case is ignored. The private
        /// constructor is reachable only through the nested provider.
        /// </summary>
        private ImportFormatHolosEvlelix()
            : base( "HolosEvlelix", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "HolosEvlelixDescription" );
            formatInformationBuilder.StandardFileExtensions = new string[] {".hol"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            importFormatDispatchTarget.Call( this );
        }

        /// <summary>
        /// The attribute together with the IImportFormatProvider base lets the reflection scan find
        /// this class and build it through Activator.CreateInstance with its implicit public
        /// parameterless constructor.
        /// </summary>
        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatHolosEvlelix>
        {
            protected override ImportFormatHolosEvlelix CreateFormat()
            {
                return new ImportFormatHolosEvlelix();
            }
        }
    }
}
