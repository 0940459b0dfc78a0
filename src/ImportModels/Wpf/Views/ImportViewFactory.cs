/*
 * Builds the import window for a set of upload log entries. It resolves the single import path
 * those entries share and creates an ImportViewModel over the target model, with versioning and
 * Valvivia mode applied. It then feeds the model the logged file data as in-memory sources and
 * returns a new ImportView bound to it. The three values checked in the constructor are reused for
 * every view it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.ViewModels;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv;
using Zenlelio.WELVIREL.NGPS.Data.Qdb;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels.Wpf.Views
{
    /// <summary>
    ///   Provides view creation.
    /// </summary>
    public class ImportViewFactory : IImportViewFactory
    {
        private readonly PiWeb.InspectionPlan.WritableInspectionPlanModel targetModel;
        private readonly CsvSettings csvSettings;
        private readonly PiWeb.InspectionPlan.Configuration.PiWebSettings settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportViewFactory"/> class.
        /// </summary>
        /// <param name="targetModel">The target model.</param>
        /// <param name="csvSettings">The CSV settings.</param>
        /// <param name="settings">The settings.</param>
        public ImportViewFactory(PiWeb.InspectionPlan.WritableInspectionPlanModel targetModel, CsvSettings csvSettings, PiWeb.InspectionPlan.Configuration.PiWebSettings settings)
        {
            this.targetModel = targetModel ?? throw new ArgumentNullException(nameof(targetModel));
            this.csvSettings = csvSettings ?? throw new ArgumentNullException(nameof(csvSettings));
            this.settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        /// <summary>
        ///   Creates the import dialog.
        /// </summary>
        /// <param name="uploadLogEntries">The upload log entries.</param>
        /// <returns>The created dialog.</returns>
        public Window CreateImportView(IEnumerable<PiWeb.Common.Logging.Import.UploadLogEntry> uploadLogEntries)
        {
            if (uploadLogEntries == null) throw new ArgumentNullException(nameof(uploadLogEntries));
            var logEntries = uploadLogEntries.ToList();
            // Single throws InvalidOperationException unless all entries carry the same import
            // path, so an empty list or two entries with different paths both fail here.
            var importPath = logEntries
                .Select(entry => entry.ImportPath)
                .Distinct()
                .Single();
            // A datum path is replaced by its parent part path, so the import context always
            // starts at a part.
            if (importPath.Type == PiWeb.Api.DataService.Rest.InspectionPlanEntity.Datum)
            {
                importPath = importPath.ParentPartPath;
            }

            var valviviaMode = QdbConfiguration.Configuration.PiWebMode == PiWebMode.Valvivia;
            // Stays null unless the target configuration uses full versioning; then it carries the
            // model's current Versioning value.
            bool? versioning = null;
            if (this.targetModel.Configuration.VersioningType == PiWeb.Api.DataService.Rest.VersioningType.Full)
            {
                versioning = this.targetModel.Versioning;
            }

            var viewModel = new ImportViewModel(this.targetModel, this.settings, new ImportContext(importPath), versioning, this.csvSettings)
            {
                MarkUnmeasuredAttributes = valviviaMode,
                ValviviaMode = valviviaMode
            };

            // One shared virtual volume backs all sources, and each ImportData item of each log
            // entry becomes one memory source named by its file name.
            var volume = new VirtualInputVolume<MemoryInputSource>();
            var importSources = logEntries
                .SelectMany(entry => entry.ImportData)
                .Select(entry => new MemoryInputSource(entry.Filename, entry.Data, null, null, volume));
            viewModel.SetImportSources(importSources, null);
            viewModel.SetImportMode(ImportMode.Preselected);
            // Setting DataContext after construction raises the view's DataContextChanged, which
            // registers the handlers for this view model's messenger requests.
            return new ImportView
            {
                DataContext = viewModel
            };
        }
    }
}
