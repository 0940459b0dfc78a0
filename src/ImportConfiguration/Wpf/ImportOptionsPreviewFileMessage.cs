namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf {

    using Zenlelio.WELVIREL.PiWeb.UI.Messaging;

    /// <summary>
    /// Message to display the loaded file
    /// </summary>
    public class ImportOptionsPreviewFileMessage : IMessage {

        /// <summary>
        /// The path is stored as given; null or empty is not rejected here.
        /// </summary>
        public ImportOptionsPreviewFileMessage(string filePath) {
            this.FilePath = filePath;
        }

        public string FilePath { get; }
    }
}
