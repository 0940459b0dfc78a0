namespace Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using Zenlelio.WELVIREL.Globals.SystemExpressions;
    using Zenlelio.WELVIREL.Globals.SystemExpressions.Exceptions;
    using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.Evaluation;
    using Zenlelio.WELVIREL.Globals.SystemExpressions.Semantics.SystemVariables;
    using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
    using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
    using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;

    /// <summary>
    /// The template attribute mapping class
    /// </summary>
    public class TemplateAttributeMapper
    {
        /// <summary>
        /// The system variable collection providing the variable and function for the translation engine to work
        /// </summary>
        public static readonly CompoundSystemVarCollection SysVars = new CompoundSystemVarCollection(SystemVarCollectionHelper.CreateStandardCollection(), new TemplateAttributeMappingSysVarCollection());

        /// <summary>
        /// The log to write errors to (if any)
        /// </summary>
        private readonly ImportLog _Log;

        /// <summary>
        /// Format provider used for text to number conversions
        /// </summary>
        private readonly IFormatProvider _FormatProvider;

        /// <summary>
        /// The mappings to apply to the tree
        /// </summary>
        private readonly ICollection<MappingEntry> _Mappings = new List<MappingEntry>();

        /// <summary>
        /// A dictionary of all mapped attribute keys and their target entity roles (with at least one active).
        /// </summary>
        private readonly Dictionary<ushort, HashSet<string>> _MappedAttributeKeys = new Dictionary<ushort, HashSet<string>>();

        /// <summary>
        /// The tree data image
        /// </summary>
        private readonly TreeDataImage _DataImage;

        /// <summary>
        /// The configuration to work on; it is the server's configuration
        /// or, if the -importref switch was given in the command line, a fictive
        /// configuration of  a reference database.
        /// </summary>
        private readonly Configuration _ReferenceConfiguration;

        /// <summary>
        /// The catalog collection
        /// </summary>
        private readonly CatalogCollection _ReferenceCatalogs;

        /// <summary>
        /// True, if the app special import mapping at config time is set to enabled. It enables the 
        /// auto mapping mode described below.
        /// </summary>
        private readonly bool _ApplyAutoMapping;

        /// <summary>
        /// A counter for how many failures occurred. If there are too many, the attribute will be deactivated 
        /// to avoid stupid log spam.
        /// </summary>
        private readonly Dictionary<MappingEntry, int> _FailureCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateAttributeMapper" /> class.
        /// </summary>
        /// <param name="dataImage">The data image to work on.</param>
        /// <param name="mappings">The mappings.</param>
        /// <param name="referenceReferenceConfiguration">The reference reference configuration.</param>
        /// <param name="catalogs">The catalogs.</param>
        /// <param name="applyAutoMapping">If set to <c>true</c>, attribute mapping will be applied automatically for
        /// all templates which are not otherwise handled. This is the case, if they have a K value and there is an attribute having this key in the target DB.</param>
        /// <param name="format">Format provider used for text to number conversions.</param>
        /// <param name="log">The log for writing possible errors to. A reference to the current import log is expected.</param>
        /// <exception cref="System.ArgumentNullException">dataImage
        /// or
        /// mappings
        /// or
        /// referenceReferenceConfiguration</exception>
        public TemplateAttributeMapper(TreeDataImage dataImage, IEnumerable<MappingEntry> mappings, Configuration referenceReferenceConfiguration, CatalogCollection catalogs, bool applyAutoMapping = false, IFormatProvider format = null, ImportLog log = null)
        {
            // Null catalogs are accepted here, yet a catalog lookup happens for catalog attributes
            // whose mapping type is neither Default nor Simple.
            if (dataImage == null)
            {
                throw new ArgumentNullException(nameof(dataImage));
            }

            if (mappings == null)
            {
                throw new ArgumentNullException(nameof(mappings));
            }

            if (referenceReferenceConfiguration == null)
            {
                throw new ArgumentNullException(nameof(referenceReferenceConfiguration));
            }

            this._DataImage = dataImage;
            this._ReferenceConfiguration = referenceReferenceConfiguration;
            this._ReferenceCatalogs = catalogs;
            this._Log = log ?? new ImportLog();

            // Definitions of measurements and measured values, keyed by attribute key, decide
            // whether a concatenation is allowed. ToDictionary throws if both entities define the
            // same key.
            var mappingAttributeDefinitions = new[] { Entity.Value, Entity.Measurement }
                .SelectMany(this._ReferenceConfiguration.GetDefinitions)
                .ToDictionary(def => def.Key);

            // deep copy of the mapping entries
            foreach (var entry in mappings)
            {
                // Each entry is stored as a new MappingEntry. Deactivation and failure counting
                // during the run therefore change only these stored entries, not the caller's
                // entries.
                this._Mappings.Add(new MappingEntry(entry));

                // Only entries active at construction count as mapped keys. An entry deactivated
                // later still blocks auto mapping for its key.
                if (entry.Active)
                {
                    if (this._MappedAttributeKeys.TryGetValue(entry.AttributeKey, out HashSet<string> tagSet))
                    {
                        tagSet.Add(entry.TargetTag);
                    }
                    else
                    {
                        this._MappedAttributeKeys.Add(entry.AttributeKey, new HashSet<string> { entry.TargetTag });
                    }

                    // The concatenation table on the data image is updated in mapping order. If
                    // several entries share a key, the last active entry wins, because an entry
                    // without concatenation removes the key again.
                    this.UpdateAttributeConcatenationDictionary(entry, mappingAttributeDefinitions);
                }
            }

            // A per-entry culture overrides this provider in TryCompileAttribute. Without either,
            // numbers are parsed with the culture of the current thread.
            this._FormatProvider = format ?? CultureInfo.CurrentCulture;
            this._ApplyAutoMapping = applyAutoMapping;
            this._FailureCount = new Dictionary<MappingEntry, int>();
        }

        /// <summary>
        /// Runs the mapper
        /// </summary>
        /// <param name="e">Cancel argument for running the mapper step-wise.</param>
        public void Run(CancelEventArgs e = null)
        {
            // Passing the same CancelEventArgs instance through the whole tree lets a handler that
            // sets Cancel stop the walk between items.
            this.MapTreeInternal(this._DataImage.InspectionPlanTreeRoot, e ?? new CancelEventArgs());
        }

        /// <summary>
        /// Maps the tree
        /// </summary>
        /// <param name="dataRoot">The data root to work on.</param>
        /// <param name="eventArgs">The cancel argument for stepwise execution</param>
        private void MapTreeInternal(InspectionPlanTreeItem dataRoot, CancelEventArgs eventArgs)
        {
            // The item's own attributes are mapped before its measurements and children. Cancel is
            // only checked between siblings, so a started item is always finished.
            this.MapAttributes(dataRoot, eventArgs);
            foreach (MeasurementTreeItem measurement in dataRoot.GetMeasurements())
            {
                if (eventArgs.Cancel)
                {
                    // user has canceled
                    break;
                }

                // Cancelling within measurements only ends that loop. The child check below then
                // returns at once, because Cancel stays set.
                this.MapTreeInternal(measurement, eventArgs);
            }

            foreach (InspectionPlanTreeItem childNode in dataRoot.GetChildren())
            {
                if (eventArgs.Cancel)
                {
                    // user has canceled
                    return;
                }

                this.MapTreeInternal(childNode, eventArgs);
            }
        }

        /// <summary>
        /// Maps the tree
        /// </summary>
        /// <param name="dataRoot">The data root to work on.</param>
        /// <param name="eventArgs">The event arguments.</param>
        private void MapTreeInternal(MeasurementTreeItem dataRoot, CancelEventArgs eventArgs)
        {
            this.MapAttributes(dataRoot, eventArgs);
            foreach (var measurementValue in dataRoot.MeasurementValues)
            {
                // Each measured value is wrapped with its key so it can be mapped like any other
                // tree item. Cancel is not checked between measured values.
                this.MapAttributes(new MeasurementValueBase(measurementValue.Value, measurementValue.Key), eventArgs);
            }
        }

        /// <summary>
        /// Maps the attributes of the measurement
        /// </summary>
        /// <param name="item">The tree item to map.</param>
        /// <param name="eventArgs">the cancel argument</param>
        private void MapAttributes(ITreeItem item, CancelEventArgs eventArgs)
        {
            if (item == null)
            {
                return;
            }

            // performance booster: re-using this collection instead of re-creating in every loop...
            var locationsUsed = new Dictionary<string, TemplateLocation>();

            // One dictionary is shared across all entries and cleared before each one. Locations
            // from a failed entry therefore never leak into the highlights of the next.
            foreach (var mappingEntry in this._Mappings)
            {
                locationsUsed.Clear();
                // A null result is skipped, so the attribute keeps its previous value instead of
                // being cleared.
                if (this.TryCompileAttribute(item, mappingEntry, locationsUsed, true, out object compiledValue)
                    && compiledValue != null)
                {
                    // Highlights are added before the attribute is set, and only for entries that
                    // produced a value.
                    this.AddHighlights(item, mappingEntry.AttributeKey, locationsUsed);
                    SetAttribute(item, mappingEntry.AttributeKey, compiledValue);
                }
            }

            if (this._ApplyAutoMapping)
            {
                // Auto mapping runs after the configured rules and only for keys no active rule
                // claimed. A template named for key K fills attribute K if that key exists for
                // this entity.
                foreach (var template in item.AttributeTemplates)
                {
                    locationsUsed.Clear();
                    if (KValueHelper.GetKValueKeyFromAttributeTemplateName(template.Key, out ushort kValue)
                        && this._ReferenceConfiguration.IsKeyOfType(item.Entity, kValue))
                    {
                        var value = template.Value;
                        if (!this._MappedAttributeKeys.ContainsKey(kValue))
                        {
                            // The template text is taken literally, not evaluated. Only a
                            // translation table and type conversion apply. With mapping type
                            // Default, a catalog attribute gets an integer index when the text
                            // parses.
                            var mappingEntry = new MappingEntry
                            {
                                Active = true,
                                AttributeKey = kValue,
                                TargetTag = item.GetEntityRoles().First(),
                                Value = new MappingValue(value.GetValue()),
                                ColumnKey = 0,
                                MappingType = "Default",
                                NewEntryStrategy = "Create"
                            };

                            if (this.TryCompileAttribute(item, mappingEntry, locationsUsed, false, out object compiledValue)
                                && compiledValue != null)
                            {
                                // The location is added only after success, because literal mode
                                // records no locations during compilation.
                                locationsUsed.Add(string.Intern($"$K{kValue.ToString(CultureInfo.InvariantCulture)}"), new TemplateLocation(item, value));
                                this.AddHighlights(item, mappingEntry.AttributeKey, locationsUsed);
                                SetAttribute(item, kValue, compiledValue);
                            }
                        }
                    }
                }
            }
        }

        private static void SetAttribute(ITreeItem item, ushort kvalue, object attributeValue)
        {
            // A ColumnEntry goes into a dictionary keyed by catalog column. This lets several
            // rules with the same attribute key fill different columns of one catalog value.
            if (!(attributeValue is ColumnEntry col))
            {
                item.Attributes[kvalue] = attributeValue;
                return;
            }

            // An existing non-dictionary value under this key is replaced by a new dictionary, so
            // the earlier value is lost.
            if (item.Attributes.TryGetValue(kvalue, out object currentValue)
                && currentValue is IDictionary<ushort, object> currentDictionary)
            {
                currentDictionary[col.ColumnKey] = col.Value;
            }
            else
            {
                var newDictionary = new Dictionary<ushort, object>
                {
                    { col.ColumnKey, col.Value }
                };
                item.Attributes[kvalue] = newDictionary;
            }
        }

        private void AddHighlights(ITreeItem item, ushort attributeKey, Dictionary<string, TemplateLocation> locationsUsed)
        {
            foreach (var loc in locationsUsed)
            {
                this._DataImage.AddKeywords(loc.Key, loc.Value.PositionalString.GetAbsoluteFilePositions());
                // Attribute key 1 on measurement-level items also adds the file positions to the
                // measured value itself, so reports can highlight them.
                if (item.Entity == Entity.Measurement && attributeKey == 1)
                {
                    // fix highlight of measurement value filename in qdb report XSLs
                    if (item is MeasurementValueBase measurementValue
                        && loc.Value.PositionalString.GetAbsoluteFilePositions() != null)
                    {
                        measurementValue.FilePositionInfos.AddRange(loc.Value.PositionalString.GetAbsoluteFilePositions());
                    }
                }
            }
        }

        /// <summary>
        /// Tries to compile a mapping entry value to the table entry target
        /// </summary>
        /// <param name="item">The tree item to map.</param>
        /// <param name="mappingEntry">The mapping entry to compile</param>
        /// <param name="locationsUsed">Dictionary containing the locations found yet</param>
        /// <param name="evalAsSysExpr">Decides if the given Expr is should be evaluated as sysExpr</param>
        /// <param name="result">The result after the compilation</param>
        /// <returns>
        ///   <c>true</c>, if the compilation succeeded, otherwise <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">locationsUsed is null</exception>
        private bool TryCompileAttribute(ITreeItem item, MappingEntry mappingEntry, Dictionary<string, TemplateLocation> locationsUsed, bool evalAsSysExpr, out object result)
        {
            result = null;
            if (locationsUsed == null)
            {
                throw new ArgumentNullException(nameof(locationsUsed));
            }

            // An inactive entry, or a target tag the item does not carry, yields false without a
            // log entry. This is the normal way to skip rules meant for other entities.
            if (!mappingEntry.Active || !item.HasEntityRole(mappingEntry.TargetTag))
            {
                return false;
            }

            // get expected target entity
            Entity targetEntity = item.Entity;

            // A null expression is skipped silently. An empty string is not caught here.
            if (mappingEntry.Value.Expr == null)
            {
                // cannot map empty string
                return false;
            }

            var provider = this._FormatProvider;
            if (mappingEntry.Value.CultureIdent != null && mappingEntry.Value.CultureIdent.CultureInfo != null)
            {
                provider = mappingEntry.Value.CultureIdent.CultureInfo;
            }

            /*
             * We will compute the target value into valueExpr here.
             * It will have to fit the attribute definition of the database,
             * which means that it has to be of a certain type and has to
             * fall into a value range for its type.
             */
            object valueExpr;
            if (evalAsSysExpr)
            {
                if (!this.TryComputeAttributeValue(item, mappingEntry, locationsUsed, provider, out valueExpr) || valueExpr == null)
                {
                    return false;
                }
            }
            else
            {
                valueExpr = mappingEntry.Value.Expr;
            }

            // Translation runs on the evaluated or literal value before type conversion, so table
            // results are converted like any other value.
            if (!this.TryTranslateAttribute(item, mappingEntry, valueExpr, out valueExpr) || valueExpr == null)
            {
                return false;
            }

            // now convert to target type
            return this.TryConvertAttribute(mappingEntry, targetEntity, valueExpr, provider, out result);
        }

        /// <summary>
        /// Computes the attribute value.
        /// </summary>
        /// <param name="item">The item to compute for.</param>
        /// <param name="mappingEntry">The mapping entry to compute.</param>
        /// <param name="locationsUsed">The locations used.</param>
        /// <param name="provider">The format provider to use.</param>
        /// <param name="result">The result.</param>
        /// <returns><c>true</c> if computation was successful, <c>false</c> otherwise.</returns>
        private bool TryComputeAttributeValue(ITreeItem item, MappingEntry mappingEntry, Dictionary<string, TemplateLocation> locationsUsed, IFormatProvider provider, out object result)
        {
            try
            {
                var udc = new MappingUserDataContainer
                {
                    TargetTreeItem = item,
                    DiscoveredLocations = locationsUsed
                };

                // ThreadInstance provides an engine per thread. The user data container lets the
                // Match variables read the item's templates and record the positions they used.
                result = SystemExpressionEngine.ThreadInstance.ParseAndEval(SysVars, udc, mappingEntry.Value.Expr, new FormatInformations(provider));
                return true;
            }
            catch (EvaluationException e)
            {
                this._Log.AppendLogItem(LogState.Warning, "Cannot evaluate mapping entry '" + mappingEntry.Value.Expr + "': " + e.Message);
                // Evaluation errors depend on the item's data, so an entry is disabled only on its
                // fifth failure. For example, four items without the template are tolerated and
                // the fifth turns the entry off.
                if (!this._FailureCount.TryGetValue(mappingEntry, out int failureCount))
                {
                    failureCount = 0;
                }

                this._FailureCount[mappingEntry] = ++failureCount;
                if (failureCount >= 5)
                {
                    mappingEntry.Active = false;
                    this._Log.AppendLogItem(LogState.Info, "Mapping entry '" + mappingEntry.Value.Expr + "' is causing to many failures and will be ignored from here");
                }

                result = null;
                return false;
            }
            catch (LanguageException le)
            {
                // A parse error does not depend on the item, so the entry is disabled on the first
                // failure.
                this._Log.AppendLogItem(LogState.Warning, "Cannot parse mapping entry '" + mappingEntry.Value.Expr + "': " + le.Message);
                mappingEntry.Active = false;
                this._Log.AppendLogItem(LogState.Info, "Mapping entry '" + mappingEntry.Value.Expr + "' will be ignored from here");
                // The result is false rather than null here, but the method returns false, so
                // callers never use it.
                result = false;
                return false;
            }
        }

        /// <summary>
        /// Translates the attribute
        /// </summary>
        /// <param name="item">The tree item to map.</param>
        /// <param name="mappingEntry">The mapping entry to work on.</param>
        /// <param name="value">The value to compute by the translation table.</param>
        /// <param name="result">The resulting value.</param>
        /// <returns>
        ///   <c>true</c>, if the translation succeeded, otherwise <c>false</c>.
        /// </returns>
        private bool TryTranslateAttribute(ITreeItem item, MappingEntry mappingEntry, object value, out object result)
        {
            result = value;
            if (mappingEntry.Value.TranslationTable != null && mappingEntry.Value.TranslationTable.Count > 0)
            {
                string transFormattedValue = null;

                // Every entry is tested and the last match wins, so table order sets priority
                // among overlapping patterns.
                foreach (var tableEntry in mappingEntry.Value.TranslationTable)
                {
                    if (tableEntry.IsMatch(value.ToString()))
                    {
                        transFormattedValue = tableEntry.Result;
                    }
                }

                if (transFormattedValue != null)
                {
                    // try to parse the string
                    try
                    {
                        var udc = new MappingUserDataContainer
                        {
                            TargetTreeItem = item
                        };
                        // The translated result is itself an expression and is evaluated without a
                        // format provider. Only parse errors are caught, so evaluation exceptions
                        // reach the caller.
                        result = SystemExpressionEngine.ThreadInstance.ParseAndEval(SysVars, udc, transFormattedValue);
                    }
                    catch (LanguageException le)
                    {
                        this._Log.AppendLogItem(LogState.Warning, "Cannot parse translated mapping entry '" + transFormattedValue + "': " + le.Message);
                        result = null;
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Converts the attribute to the target type
        /// </summary>
        /// <param name="mappingEntry">The mapping entry to work on.</param>
        /// <param name="targetEntity">The target entity the attribute refers to.</param>
        /// <param name="value">The value.</param>
        /// <param name="provider">The format provider for text to number conversion.</param>
        /// <param name="result">The result.</param>
        /// <returns>
        ///   <c>true</c>, if the conversion succeeded, otherwise <c>false</c>.
        /// </returns>
        private bool TryConvertAttribute(MappingEntry mappingEntry, Entity targetEntity, object value, IFormatProvider provider, out object result)
        {
            // A missing definition disables the entry for good, because the configuration does not
            // change during the run.
            var attributeDefinition = this._ReferenceConfiguration.GetDefinition(targetEntity, mappingEntry.AttributeKey);
            if (attributeDefinition == null)
            {
                this._Log.AppendLogItem(LogState.Info, $"Cannot apply mapping entry '{mappingEntry.Value.Expr}' because target {targetEntity} attribute {mappingEntry.AttributeKey} does not exist in database");
                mappingEntry.Active = false;
                result = null;
                return false;
            }

            if (attributeDefinition is AttributeDefinition ad)
            {
                if (TryTypeBasicAttributeValue(value, ad, provider, out result))
                {
                    return true;
                }

                this._Log.AppendLogItem(LogState.Info, "Cannot convert value '" + value + "' from mapping entry '" + mappingEntry.Value.Expr + "' to attribute type " + ad.Type + " for target '" + targetEntity + "' attribute '" + mappingEntry.AttributeKey + "'");
                return false;
            }

            if (attributeDefinition is CatalogAttributeDefinition catAd)
            {
                // With Default, a value that parses as an integer is taken as a catalog index. Any
                // other value passes through unchanged and is always accepted.
                if (string.Equals(mappingEntry.MappingType, "Default", StringComparison.OrdinalIgnoreCase))
                {
                    if (TypeTools.TryConvertValue(value, SystemVarDataType.Integer, new FormatInformations(provider), out var convertedValue))
                    {
                        result = convertedValue;
                    }
                    else
                    {
                        result = value;
                    }

                    return true;
                }

                if (string.Equals(mappingEntry.MappingType, "Simple", StringComparison.OrdinalIgnoreCase))
                {
                    result = value;
                    return true;
                }

                var catalog = this._ReferenceCatalogs[catAd.Catalog];
                if (catalog == null)
                {
                    this._Log.AppendLogItem(LogState.Warning, $"Cannot apply mapping entry '{mappingEntry.Value.Expr}' because the catalog definition (GUID {catAd.Catalog}) for target {targetEntity} attribute {mappingEntry.AttributeKey} cannot be found");
                    mappingEntry.Active = false;
                    result = null;
                    return false;
                }

                if (string.Equals(mappingEntry.MappingType, "Index", StringComparison.OrdinalIgnoreCase))
                {
                    if (!TypeTools.TryConvertValue(value, SystemVarDataType.Integer, new FormatInformations(provider), out object catalogIndex))
                    {
                        this._Log.AppendLogItem(LogState.Warning, "Cannot apply mapping entry '" + mappingEntry.Value.Expr + "' because the entry value is no index number.");
                        mappingEntry.Active = false;
                        result = null;
                        return false;
                    }

                    // A non-integer or unknown index disables the whole entry, even though another
                    // item might carry a valid one.
                    if (!catalog.CatalogEntries.ToList().Exists(entry => entry.Key == (int)catalogIndex))
                    {
                        this._Log.AppendLogItem(LogState.Warning, "Cannot apply mapping entry '" + mappingEntry.Value.Expr + "' because there is no catalog entry with this index in the catalog " + catalog.Name + ".");
                        mappingEntry.Active = false;
                        result = null;
                        return false;
                    }

                    result = catalogIndex;
                    return true;
                }

                // Any other mapping type sets a catalog column. The column must be both allowed by
                // the catalog and defined as a basic attribute of catalogs.
                if (!catalog.ValidAttributes.Contains(mappingEntry.ColumnKey))
                {
                    this._Log.AppendLogItem(LogState.Warning, $"Cannot apply mapping entry '{mappingEntry.Value.Expr}' because catalog {catalog.Name} for target {targetEntity} attribute {mappingEntry.AttributeKey} has no column {mappingEntry.ColumnKey}");
                    mappingEntry.Active = false;
                    result = null;
                    return false;
                }

                var colAttD = this._ReferenceConfiguration.GetDefinition(Entity.Catalog, mappingEntry.ColumnKey);
                if (colAttD == null)
                {
                    this._Log.AppendLogItem(LogState.Warning, $"Cannot apply mapping entry '{mappingEntry.Value.Expr}' because target catalog attribute {mappingEntry.AttributeKey} does not exist in database");
                    mappingEntry.Active = false;
                    result = null;
                    return false;
                }

                if (!(colAttD is AttributeDefinition colAtt))
                {
                    this._Log.AppendLogItem(LogState.Warning, $"Cannot apply mapping entry '{mappingEntry.Value.Expr}' because target catalog attribute {mappingEntry.AttributeKey} is not defined as catalog attribute in database");
                    mappingEntry.Active = false;
                    result = null;
                    return false;
                }

                if (TryTypeBasicAttributeValue(value, colAtt, provider, out var colResult))
                {
                    result = new ColumnEntry(mappingEntry.ColumnKey, colResult);
                    return true;
                }

                this._Log.AppendLogItem(LogState.Info, "Cannot convert value '" + value + "' from mapping entry '" + mappingEntry.Value.Expr + "' to attribute type " + colAtt.Type);
                result = null;
                return false;
            }

            // Definitions that are neither basic nor catalog are rejected without a log entry.
            result = null;
            return false;
        }

        private void UpdateAttributeConcatenationDictionary(MappingEntry entry, Dictionary<ushort, AbstractAttributeDefinition> attributeDefinitionsForConcatenation)
        {
            // Concatenation is possible only for alphanumeric attributes of measurements or
            // measured values. Otherwise a warning is logged and the table is left unchanged.
            if (entry.IsAttributeConcatenationApplied)
            {
                if (attributeDefinitionsForConcatenation.TryGetValue(entry.AttributeKey, out AbstractAttributeDefinition attributeDefinition))
                {
                    if (attributeDefinition is AttributeDefinition attDef && attDef.Type == AttributeType.AlphaNumeric)
                    {
                        this._DataImage.AttributesToBeConcatenated[entry.AttributeKey] = entry.AttributeConcatenationSeparator;
                    }
                    else
                    {
                        this._Log.AppendLogItem(LogState.Warning, $"Attribute chaining for mapping entry '{entry.Value.Expr}' is not possible because the data type of the attribute with key {entry.AttributeKey} is not string.");
                    }
                }
                else
                {
                    this._Log.AppendLogItem(LogState.Warning, $"Attribute chaining for mapping entry '{entry.Value.Expr}' is not possible because the attribute with key {entry.AttributeKey} is no attribute of a measurement or measurement value.");
                }
            }
            else if (this._DataImage.AttributesToBeConcatenated.ContainsKey(entry.AttributeKey))
            {
                this._DataImage.AttributesToBeConcatenated.Remove(entry.AttributeKey);
            }
        }

        /// <summary>
        /// Tries to convert the value basic typed
        /// </summary>
        /// <param name="value">The value to work on</param>
        /// <param name="basicRefDef">The definition to apply</param>
        /// <param name="provider">The format provider for text to number conversion.</param>
        /// <param name="result">The result object</param>
        /// <returns>
        ///   <c>true</c>, if the convertion succeeded, otherwise <c>false</c>.
        /// </returns>
        public static bool TryTypeBasicAttributeValue(object value, AttributeDefinition basicRefDef, IFormatProvider provider, out object result)
        {
            SystemVarDataType attType;

            // Attribute types other than DateTime, Float and Integer are converted to string.
            switch (basicRefDef.Type)
            {
                case AttributeType.DateTime:
                    attType = SystemVarDataType.DateTime;
                    break;

                case AttributeType.Float:
                    attType = SystemVarDataType.Double;
                    break;

                case AttributeType.Integer:
                    attType = SystemVarDataType.Integer;
                    break;

                default:
                    attType = SystemVarDataType.String;
                    break;
            }

            return TypeTools.TryConvertValue(value, attType, new FormatInformations(provider), out result);
        }
    }
}
