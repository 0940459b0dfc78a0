/*
 * Turns sealed input groups into import descriptions. For each group it asks a factory for an
 * options source matching the group's import format, checks that source, and pairs it with the
 * group. Each failed check is logged and reported to the error handler instead of thrown, and that
 * group yields null. BuildDescriptions drops those nulls and then flushes the handler's pending
 * verifications once, after every group has been processed. When no handler is passed, a default
 * ImportSettingsErrorHandlerBase collects the reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using log4net;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories.Exceptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels.Strategies;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportModels
{
    public static class ImportDescriptionHelper
    {
        /// <summary>
        /// Both methods log under this name, so a single logger serves the whole static class.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger("ImportDescriptionBuilder");

        /// <summary>
        /// Returns a description only when all three checks pass: a source exists, its
        /// configuration is valid, and its format is the group's format. Otherwise it returns null
        /// after one log entry and one handler call. Only ImportOptionsReadException is caught
        /// here, so any other exception from the factory or source reaches the caller.
        /// </summary>
        private static ImportDescription BuildDescription([NotNull] SealedInputGroup group, [NotNull] IImportOptionsSourceFactory factory, IImportSettingsErrorHandler errorHandler = null)
        {
            if (errorHandler == null)
            {
                errorHandler = new ImportSettingsErrorHandlerBase();
            }

            try
            {
                // The factory may return null rather than throw when it has no settings for this
                // format, which is handled just below.
                ImportOptionsSource optionsSource = factory.CreateImportOptionsSource(group.ImportFormat);

                if (optionsSource == null)
                {
                    // Every message lists the group's input files joined with "; " so the failing
                    // files can be identified from the log alone.
                    string locationsMessage = string.Format("No suitable import settings found for import of {0} with format {1}, using factory {2}",
                                                            group.InputSources.ListInputFiles("; "), group.ImportFormat, factory);
                    _Log.Error(locationsMessage);
                    errorHandler.HandleImportSettingsUnavailable(group, locationsMessage);

                    return null;
                }

                // An invalid configuration is told apart by its cause: a wrong version reports the
                // version exception, otherwise the deserialization exception is reported.
                if (!optionsSource.IsValidConfiguration())
                {
                    if (!optionsSource.HasValidVersion())
                    {
                        string translatingMessage = string.Format("Invalid version of import settings for import of {0}", group.InputSources.ListInputFiles("; "));
                        _Log.Error(translatingMessage, optionsSource.GetVersionException());
                        errorHandler.HandleImportSettingsUnreadableError(group, translatingMessage, optionsSource.GetSettingsLocation(), optionsSource.GetVersionException());
                    }
                    else
                    {
                        string translatingMessage = string.Format("Cannot read import options for import of {0}", group.InputSources.ListInputFiles("; "));
                        _Log.Error(translatingMessage, optionsSource.GetDeserializationException());
                        errorHandler.HandleImportSettingsUnreadableError(group, translatingMessage, optionsSource.GetSettingsLocation(), optionsSource.GetDeserializationException());
                    }

                    return null;
                }

                // Formats are compared by instance identity. A source whose format is an
                // equal-looking but distinct object is rejected as unexpected.
                if (!ReferenceEquals(optionsSource.GetConfigurationFormat(), group.ImportFormat))
                {
                    string errorMessage = string.Format("Unexpected format {0} for import of {1}", optionsSource.GetConfigurationFormat(), group.InputSources.ListInputFiles("; "));
                    _Log.Error(errorMessage);
                    // No exception caused this case, so the handler receives null in place of one.
                    errorHandler.HandleImportSettingsUnreadableError(group, errorMessage, optionsSource.GetSettingsLocation(), null);

                    return null;
                }

                return new ImportDescription(group, optionsSource);
            }
            catch (ImportOptionsReadException ex)
            {
                string translatingMessage = string.Format("Could not load import options for import of {0}", group.InputSources.ListInputFiles("; "));
                _Log.Error(translatingMessage, ex);
                // The location comes from the exception, because no options source may exist when
                // reading fails.
                errorHandler.HandleImportSettingsUnreadableError(group, translatingMessage, ex.Location, ex);

                return null;
            }
        }

        public static List<ImportDescription> BuildDescriptions([NotNull] IEnumerable<SealedInputGroup> groups,
                                                                [NotNull] IImportOptionsSourceFactory factory, IImportSettingsErrorHandler errorHandler = null)
        {
            if (errorHandler == null)
            {
                errorHandler = new ImportSettingsErrorHandlerBase();
            }

            // Throws for null groups only after the default handler has been created.
            if (groups == null) { throw new ArgumentNullException("groups"); }

            // ToList forces every group through BuildDescription before the flush below. A lazy
            // Select would run the reports after FlushImportSettingsVerifications had already
            // happened.
            List<ImportDescription> descriptions = groups.Select(g => BuildDescription(g, factory, errorHandler))
                                                         .FilterNull()
                                                         .ToList();

            errorHandler.FlushImportSettingsVerifications();

            return descriptions;
        }
    }
}
