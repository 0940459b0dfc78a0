/*
 * Defines the Dmo import format, whose single instance comes from the nested provider that the
 * assembly scan finds by its attribute and registers under the key "Dmo".
 */
using Zenlelio.WELVIREL.PiWeb.Common.Localization;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportFormats.Generated
{

    public sealed class ImportFormatDmo : AbstractImportFormat
    {

        /// <summary>
        /// The key must differ, ignoring case, from every other format's key, because the
        /// register's Add throws on a duplicate.
        /// </summary>
        private ImportFormatDmo()
            : base( "Dmo", GetFormatInformation(), 0 )
        {
        }

        static FormatInformation GetFormatInformation()
        {
            var formatInformationBuilder = new FormatInformationBuilder();
            formatInformationBuilder.Description = ResourceHelper.Get<Resources>( "DmoDescription" );
            // Both extensions join the all-supported dialog filter and this format's own filter,
            // and feed the default SingleInputFilter.
            formatInformationBuilder.StandardFileExtensions = new string[] {".dmo", ".out"};
            return formatInformationBuilder.BuildFormatInformation();
        }

        public override void Dispatch( IImportFormatDispatchTarget importFormatDispatchTarget )
        {
            importFormatDispatchTarget.Call( this );
        }

        [ImportFormatProvider]
        public sealed class FormatProvider : SingletonImportFormatProvider<ImportFormatDmo>
        {
            protected override ImportFormatDmo CreateFormat()
            {
                return new ImportFormatDmo();
            }
        }
    }
}
