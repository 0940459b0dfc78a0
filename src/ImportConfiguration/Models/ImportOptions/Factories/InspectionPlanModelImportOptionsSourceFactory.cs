/*
 * Looks up import options stored as raw data on parts of an inspection plan, starting at a target
 * path and walking up toward the root. For each part it requests the raw-data entry named after
 * the format identifier plus .ImportOptions. It downloads that entry and reads its zipped
 * Options.json through the configuration framework with the upgrade handler. The options on the
 * part nearest the target win, and null is returned when no part on the way up yields any. Failed
 * service calls and configuration errors are logged and raised as ImportOptionsReadException.
 */
namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories
{
    #region using...

    using System;

    using log4net;

    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Api.RawDataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework;
    using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.ConfigurationLocations;
    using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.Exceptions;
    using Zenlelio.WELVIREL.PiWeb.ConfigurationFramework.StreamConverters;
    using Zenlelio.WELVIREL.PiWeb.InspectionPlan;
    using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Factories.Exceptions;
    using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ImportSettingsLocation;
    using Zenlelio.WELVIREL.Qdb.Import.ImportFormats;

    #endregion

    /// <summary>
    /// Creates an import options instance based on a model and target path.
    /// </summary>
    public class InspectionPlanModelImportOptionsSourceFactory : IImportOptionsSourceFactory
    {
        #region Fields

        private static readonly ILog _ApplicationLogger = LogManager.GetLogger("InspectionPlanModelImportOptionsSourceFactory");
        /// <summary>
        /// _TargetPath is where the upward search begins; _Model provides both the part lookup by
        /// path and the raw-data service used for each part.
        /// </summary>
        private readonly PathInformation _TargetPath;
        private readonly AbstractInspectionPlanModel _Model;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="InspectionPlanModelImportOptionsSourceFactory"/> class with a
        /// given targetpath and model.
        /// </summary>
        public InspectionPlanModelImportOptionsSourceFactory(PathInformation targetPath, AbstractInspectionPlanModel model)
        {
            if (targetPath == null)
            {
                throw new ArgumentNullException("targetPath");
            }

            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            this._TargetPath = targetPath;
            this._Model = model;
        }

        public ImportOptionsSource CreateImportOptionsSource(AbstractImportFormat importFormat)
        {
            if (importFormat == null)
            {
                throw new ArgumentNullException("importFormat");
            }

            ImportOptionsSource result = null;

            if (this._Model != null)
            {
                // If no part exists at the target path, the loop never runs and null is returned;
                // the search does not step upward from a missing path.
                var parent = this._Model[this._TargetPath];
                while (parent != null)
                {
                    // Each level of the hierarchy costs at least one service call. For example, a
                    // target at /a/b/c with no options anywhere makes up to four info requests: c,
                    // b, a and the root.
                    var rawDataInfoTask = this._Model.RawDataModel.GetRawDataInfoAsync(RawDataTargetEntity.CreateForPart(parent.Uuid), importFormat.FormatIdentifier + ".ImportOptions");

                    // Waiting on a continuation blocks until the call completes without throwing,
                    // so a faulted task is handled by the Exception check below.
                    rawDataInfoTask.ContinueWith(t => { }).Wait();
                    var location = new QdbImportSettingsLocation(parent.Path, importFormat.FormatIdentifier + ".ImportOptions");

                    // A faulted lookup aborts the whole search instead of moving on to the parent,
                    // so one failing call also prevents options stored higher up from being found.
                    if (rawDataInfoTask.Exception != null)
                    {
                        var message = string.Format("Unable to read parser options: {0}", location.GetLocationFileDescription());
                        _ApplicationLogger.Error(message, rawDataInfoTask.Exception);
                        throw new ImportOptionsReadException(message, location, rawDataInfoTask.Exception);
                    }

                    var rawDataInfo = rawDataInfoTask.Result;

                    // A null info means this part has no such entry, and the search continues with
                    // the parent.
                    if (rawDataInfo != null)
                    {
                        var rawDataTask = this._Model.RawDataModel.GetRawDataAsync(rawDataInfo);
                        rawDataTask.ContinueWith(t => { }).Wait();
                        if (rawDataTask.Exception != null)
                        {
                            var message = string.Format("Unable to read parser options: {0}", location.GetLocationFileDescription());
                            _ApplicationLogger.Error(message, rawDataTask.Exception);
                            throw new ImportOptionsReadException(message, location, rawDataTask.Exception);
                        }

                        var rawData = rawDataTask.Result;

                        try
                        {
                            var upgradeHandler = new ImportOptionsUpgradeHandler();

                            var streamConverter = new ZipStreamConverter("Options.json", new TextJsonStreamConverter());
                            // The downloaded bytes are parsed in memory using the same
                            // zip-with-Options.json layout that the file and folder factories read
                            // from disk.
                            var location2 = new BufferConfigurationLocation(rawData.Data, streamConverter);

                            var storage = new ConfigurationStorage(upgradeHandler);
                            storage.AddLocation(location2);

                            var model = storage.LoadConfigurationTree();

                            result = new ImportOptionsSource(location, model);

                            // Leaving the loop here keeps the options nearest to the target path;
                            // options on further ancestors are never read.
                            break;
                        }
                        catch (ConfigZipEntryException)
                        {
                            // entry does not exist, this is fine because we search import options
                        }
                        catch (ConfigException exception)
                        {
                            var message = string.Format("Unable to read parser options: {0}", location.GetLocationFileDescription());
                            _ApplicationLogger.Error(message, exception);
                            throw new ImportOptionsReadException(message, location, exception);
                        }
                    }

                    // The walk ends once the root has been checked. Otherwise the next part is
                    // looked up from the parent path, and a null lookup there also ends the loop
                    // with whatever result is set.
                    if (parent.Path.IsRoot)
                    {
                        break;
                    }

                    parent = this._Model[parent.Path.ParentPath];
                }
            }

            return result;
        }

        #region Instance Management

        public override string ToString()
        {
            return string.Format("InspectionPlanModelImportOptionsSourceFactory[{0}, {1}]", _TargetPath, _Model);
        }

        #endregion
    }
}
