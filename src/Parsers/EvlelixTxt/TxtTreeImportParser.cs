using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.PositionalString;
using Zenlelio.WELVIREL.PiWeb.Common.Parsing.Readers;
using System.IO;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using log4net;
using log4net.Config;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.TemplateAttributeMapping;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.MandatoryFields;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using static Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments.ExternalToolsFragment;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using System.Globalization;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.EvlelixTxt
{
    /// <summary>
    /// Implements the Flexible Techniques to Txt Import Parser.
    /// </summary>
    public class TxtTreeImportParser : TreeImportParserBase
    {
        private static readonly ILog _Log = LogManager.GetLogger("TxtTreeImportParser");

        #region constructor and properties

        /// <summary>
        /// Initializes a new instance of the <see cref="TxtTreeImportParser" /> class.
        /// </summary>
        /// <param name="inputSource">The input source.</param>
        /// <param name="referenceConfiguration">The reference configuration.</param>
        /// <param name="referenceCatalogs">The reference catalogs.</param>
        /// <param name="options">The parser options.</param>
        public TxtTreeImportParser( IInputSource inputSource, Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest.Configuration referenceConfiguration, CatalogCollection referenceCatalogs, TxtParserOptions options = null )
            : base( inputSource, referenceConfiguration, referenceCatalogs )
        {
            // Missing options fall back to a default instance, so option fragments are read
            // without null checks.
            this.TxtParserOptions = options ?? new TxtParserOptions();
        }

        /// <summary>
        /// Gets the txt parser options.
        /// </summary>
        private TxtParserOptions TxtParserOptions { get; }

        /// <summary>
        /// Gets the supported entity roles.
        /// </summary>
        public static readonly string[] SupportedEntityRoles = { "Feature", "FeatureCharacteristic"};

        /// <summary>
        /// Gets a <see cref="HashSet{T}"/> of suggested mapping values.
        /// </summary>
        public static HashSet<string> SuggestedMappingValues
        {
            get
            {
                var suggestedValues = new HashSet<string>();
                foreach (var identifier in SupportedTemplateAttributeIdentifiers)
                {
                    suggestedValues.Add( ImportParserHelper.SysExp( identifier ) );
                }
                foreach (var fileProperty in AttributeTemplateHelper.FileProperties)
                {
                    suggestedValues.Add( ImportParserHelper.SysExp( fileProperty ) );
                }

                // These combine the header date and time fields into one timestamp for mapping
                // suggestions.
                suggestedValues.Add( "${ Combine( DateTime(DATE), DateTime(TIME) ) }" );
                suggestedValues.Add( "${ Combine( DateTime(PRODDATE), DateTime(PRODTIME) ) }" );

                return suggestedValues;
            }
        }

        /// <summary>
        /// The templateAttributeIdentifiers (template inputInfo) that are supported
        /// </summary>
        public static readonly string[] SupportedTemplateAttributeIdentifiers =
        {
            "POINT", "Extension", "VARIANT", "PARTNUM", "MODEL", "PRODNUM", "JOBNUM", "PRODTIME", "PRODDATE",
            "TOOL", "EQUIP", "OPERATOR", "INSPTYPE", "TEXT", "DATE", "TIME", "TYPE", "SECTION", "BLDLEVEL", "ALIGNMENT", "PARTDESCR", "MeasurementValue"
        };

        #endregion

        /// <summary>
        /// Implement in derived classes
        /// </summary>
        /// <param name="context">The import context.</param>
        /// <param name="sources">The sources.</param>
        /// <param name="importLog">The import log.</param>
        /// <param name="e">The cancel event args.</param>
        /// <param name="generateHighlightInformation">Value indicating if the highlight information should be generated. (Default = false)</param>
        /// <param name="notifier">The notifier for progress notification. (Default = null)</param>
        /// <returns>The result of the parsing.</returns>
        protected override TreeDataImage DoParse( IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false, INotifier notifier = null )
        {
            // The parser reads exactly one file; a converter may replace it below, but the caller
            // must still pass a single source.
            if (sources.Count != 1)
            {
                throw new ArgumentException( "there must be exactly one source!", "sources" );
            }
            var source = sources.First();

            List<ExternalToolConfiguration> toolConfigurations = this.TxtParserOptions.ExternalToolsFragment.ExternalToolConfigurations;
            List<IInputSource> temporaryInputSources = null;
            if (!toolConfigurations.IsNullOrEmpty())
            {
                var inputConverter = new InputSourceConverter();
                // When external tools are configured, the file is first converted and the first
                // converted file is read instead of the original.
                bool success = inputConverter.ConvertInputSource( source, toolConfigurations, importLog, out temporaryInputSources );
                if (!success)
                {
                    importLog.AppendStandardFormatedLogItem( LogState.Error, "The conversion of the input source into the FlexTxt format failed. Therefore the import of the following file was cancelledd: " + source.GetSourceFullName() );
                    _Log.ErrorFormat( "The conversion of the input source into the FlexTxt format failed. Therefore the import of the following file was cancelled: {0}", source.GetSourceFullName() );
                    // A failed conversion ends the import with no tree; the caller gets null
                    // rather than an empty image.
                    return null;
                }

                if (!temporaryInputSources.IsNullOrEmpty())
                {
                    source = temporaryInputSources[0];
                    importLog.AppendStandardFormatedLogItem( LogState.Info, "The input source was converted to FlexTxt format." );
                    // Highlight positions would point into the converted file rather than the one
                    // the user opened, so highlighting is turned off for converted input.
                    generateHighlightInformation = false;
                }
            }

            // The part is named after the file without its extension, e.g. "C:\\data\\A17.txt"
            // gives "A17".
            var inspectionPlanItem = new InspectionPlanTreeItem( InspectionPlanItemType.Part, Path.GetFileNameWithoutExtension( source.GetSourceFullName() ) );
            var measurementItem = new MeasurementTreeItem();
            inspectionPlanItem.AddMeasurement( measurementItem );
            var tmpAttrsList = new List<IPositionalString>();
            var parentHash = new Dictionary<string, Dictionary<string, string>>();
            var mangledTmplAttr = new List<string>();

            // The default field separator for characteristic rows is ':'. A "Delimiter" header
            // line before the POINT line can change it, and only its first character is used.
            char delimiter = ':';

            // The highlight flag decides what kind of token provider is made; its string cache is
            // cleared once reading is done.
            var tokenProvider = CreateTokenProvider( generateHighlightInformation );
            var encoding = EncodingFragmentExtension.GetEncodingOrDefault( this.TxtParserOptions.EncodingFragment, importLog );

            using (var stream = source.GetInputAsStream())
            using (var reader = new LineCountingReader( new StreamReader( stream, encoding ), tokenProvider ))
            {
                // 1) POINT / Extension / other TemplateInputInfo names
                int idxOfExtension = -1;
                string line;
                FilePositionInfo partDescrPositionInfo = null;
                string partDescription = "";
                while (( line = reader.ReadLine() ) != null)
                {
                    // In the header, blank lines and lines starting with ';' are skipped.
                    if (string.IsNullOrEmpty( line ) || line.StartsWith( ";" )) { continue; }

                    var indexOfFirstColon = line.IndexOf( ':' );
                    // The first line starting with "$POINT" or "#POINT" (any case) holds the
                    // column names and ends the header. Every later line is data.
                    if (line.StartsWith( "$" + CharPoint, StringComparison.OrdinalIgnoreCase ) || line.StartsWith( "#" + CharPoint, StringComparison.OrdinalIgnoreCase ))
                    {
                        // Separator tokens and "DEV" tokens are not kept as columns.
                        var filterOut = new HashSet<string>( StringComparer.OrdinalIgnoreCase ) { delimiter.ToString(), ":", "DEV" };

                        // The header line is split on the delimiter, ':', space and tab, so
                        // "$POINT : X Extension" yields the tokens "$POINT", "X" and "Extension".
                        var pointItems = line.Split( new[] {delimiter, ':', ' ', '\t'}, StringSplitOptions.RemoveEmptyEntries );
                        int counter = 0;
                        foreach (var pointItem in pointItems)
                        {
                            // The counter also counts tokens that are filtered out. The index kept
                            // for the Extension column therefore counts every token, while
                            // tmpAttrsList holds only the tokens that were kept.
                            if (!filterOut.Contains( pointItem ))
                            {
                                if (string.Equals( pointItem, CharExtension, StringComparison.OrdinalIgnoreCase ))
                                {
                                    idxOfExtension = counter;
                                }
                                // This finds the token's column as a whole word. A repeated token
                                // gets the offset of its first match, and a token with no match
                                // gets offset 0.
                                var regex = new Regex( "(?<=^|\\s)" + Regex.Escape( pointItem ) + "(?=\\s|$)" );
                                var index = regex.Match( line ).Index;
                                var v = new BasicPositionalString( pointItem, new FilePositionInfo( reader.PreviousCharacterCount + index, pointItem.Length, reader.PreviousLineCount + 1 ) );
                                tmpAttrsList.Add( v );
                            }
                            counter++;

                            // Names from '%' columns are gathered here so they can be blanked
                            // later on every top-level characteristic.
                            if (pointItem.StartsWith( "%" ))
                            {
                                ushort? tmpKvalue;
                                foreach (var mangledName in MangleAttributeTemplateNames( pointItem, out tmpKvalue ))
                                {
                                    mangledTmplAttr.Add( mangledName );
                                }
                            }
                        }

                        // Break, stop at the first line that starts with '$POINT' or '#POINT'
                        break;
                    }
                    else if (indexOfFirstColon > 0)
                    {
                        // The AttributeTemplate declaration has a non-empty name part and a value
                        // Note: Global & value-less declarations are silently ignored here.
                        string name = line.Substring( 0, indexOfFirstColon ).Trim();
                        // Only the first ':' splits name from value, so "TIME: 12:30" gives the
                        // name "TIME" and the value "12:30".
                        string value = line.Substring( indexOfFirstColon + 1 ).Trim();
                        // The Delimiter line only sets the separator and is never stored as an
                        // attribute.
                        if (!string.Equals( name, "Delimiter", StringComparison.OrdinalIgnoreCase ))
                        {
                            ushort? kvalue;
                            HashSet<string> mangledNames = MangleAttributeTemplateNames( name, out kvalue );

                            if (!string.IsNullOrEmpty( name ))
                            {
                                // Property is not 'empty'. Properties with empty names are allowed for parsing, but they are ignored.
                                var valueInfo = new FilePositionInfo( reader.PreviousCharacterCount + line.IndexOf( value, indexOfFirstColon, StringComparison.Ordinal ), value.Length, reader.PreviousLineCount + 1 );
                                // A header line with an empty value sets no attribute, but a
                                // PARTDESCR line with an empty value still records its position.
                                if (!string.IsNullOrEmpty( value ))
                                {
                                    foreach (var mangledName in mangledNames)
                                    {
                                        // Replace is used, so when the same header name appears
                                        // twice, the later value wins.
                                        measurementItem.AttributeTemplates.Replace( mangledName, new BasicPositionalString( value, valueInfo ) );
                                    }
                                }
                                if (string.Equals( name, PartDescription, StringComparison.OrdinalIgnoreCase ))
                                {
                                    partDescription = value;
                                    // This position covers the start of the line with the length
                                    // of the name, so highlighting marks the PARTDESCR name and
                                    // not its value.
                                    partDescrPositionInfo = new FilePositionInfo( reader.PreviousCharacterCount, name.Length, reader.PreviousLineCount + 1 );
                                }
                            }
                        }
                        else if (value.Length > 0) {
                          delimiter = value[0];
                        }
                    }
                }

                // The cache is keyed by characteristic name. Rows with the same first field are
                // merged into one characteristic, which keeps every row's position.
                var parentTreeNodeCache = new Dictionary<string, InspectionPlanTreeItem>();

                // 2) Characteristic rows and measured measurement rows
                while (( line = reader.ReadLine() ) != null)
                {
                    // In the data section only ';' lines are skipped here. Blank lines give an
                    // empty name and are skipped a few lines below.
                    if (line.StartsWith( ";" )) { continue; }
                    // The data layout depends on whether the header had an Extension column: with
                    // one, a row is a characteristic row split on the chosen delimiter; without
                    // one, it is a measurement row split on ':'.
                    if (idxOfExtension >= 0) // Char row
                    {
                        string[] measstring = line.Split( new[] { delimiter } );
                        string charName = measstring[0].Trim();
                        if (charName.Length <= 0) { continue; }  // Completely empty row, no characteristic name
                        var position = line.IndexOf( charName, StringComparison.Ordinal );
                        var positionInfo = new FilePositionInfo( reader.PreviousCharacterCount + position, charName.Length, reader.PreviousLineCount + 1 );

                        InspectionPlanTreeItem parentCharTreeItem;
                        // Try to find the base char element (the element which has the extension in its path)
                        if (!parentTreeNodeCache.TryGetValue( charName, out parentCharTreeItem ))
                        {
                            // There is no parent char for this extension char, so create one
                            parentTreeNodeCache[charName] = parentCharTreeItem = new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, charName, positionInfo );
                            parentCharTreeItem.AddEntityRole( "Feature" );
                        }
                        else
                        {
                            // The parent char already exists, so only add the position of this row
                            parentTreeNodeCache[charName].FilePositionInfos.Add( positionInfo );
                        }

                        // A non-empty Extension field adds a child under the named characteristic,
                        // and that child then receives this row's attributes.
                        string itemName = idxOfExtension < measstring.Length ? measstring[idxOfExtension].Trim() : "";
                        if (itemName.Length > 0)
                        {
                            // This current item is really an extended item, so...
                            string childName = this.TxtParserOptions.ExtendedFragment.PrependParentCharacteristicNameOnChildren ? charName + "." + itemName : itemName;
                            InspectionPlanTreeItem extensionCharTreeItem;
                            // ...check if this extended item has been seen before, and..
                            if (!parentCharTreeItem.TryGetChild( childName, out extensionCharTreeItem ))
                            {
                                // ...if it hasn't, create it (This is how the tree is built up).
                                extensionCharTreeItem = new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, childName, positionInfo );
                                extensionCharTreeItem.AddEntityRole( "FeatureCharacteristic" );
                                parentCharTreeItem.AddChild( extensionCharTreeItem );
                            }
                            //... and set the 'current' item as the extension.
                            parentCharTreeItem = extensionCharTreeItem;
                        }

                        var parentMeasurementValueItem = new MeasurementValueTreeItem();
                        for (int measstringIndex = 0; measstringIndex < measstring.Length; measstringIndex++)
                        {
                            string rawString = measstring[measstringIndex].Trim();
                            // Numeric fields with a decimal comma are stored with a point; other
                            // text is kept as it is.
                            string rowString = ReplaceCommasWithPointsInNumericValue( rawString );

                            if (!string.IsNullOrEmpty( rowString ))
                            {
                                // A non-empty field beyond the last header column logs a warning
                                // and drops the rest of the row. Empty extra fields pass without a
                                // warning.
                                if (measstringIndex >= tmpAttrsList.Count)
                                {
                                    if (measstringIndex > 0)
                                    {
                                        importLog.AppendStandardFormatedLogItem( LogState.Warning, "There are too many attribute definitions in this line (max: " + measstringIndex + "); ignored everything after '" + measstring[measstringIndex - 1] + "'", reader.PreviousLineCount + 1 );
                                        break;
                                    }
                                    else
                                    {
                                        importLog.AppendStandardFormatedLogItem( LogState.Warning, "There are too many attribute definitions in this line (max: " + 0 + "); ignored everything", reader.PreviousLineCount + 1 );
                                        break;
                                    }
                                }

                                // position holds the offset of the current field within the line.
                                // Adding the field's leading whitespace gives the exact start of
                                // the trimmed text.
                                positionInfo = new FilePositionInfo( reader.PreviousCharacterCount + position + measstring[measstringIndex].IndexOf( rawString, StringComparison.Ordinal ), rawString.Length, reader.PreviousLineCount + 1 );

                                // This is another special character case: If this 'character' is an extended item, add its position to the character itself
                                // This makes it possible to highlight the whole character (parent + child)
                                IPositionalString v = new BasicPositionalString( rowString, positionInfo );
                                var tmplAttr = tmpAttrsList[measstringIndex];
                                // The Extension column's position is also added to the
                                // characteristic, so highlighting covers both the parent and the
                                // child name.
                                if (tmplAttr.GetValue().Equals( CharExtension, StringComparison.OrdinalIgnoreCase ))
                                {
                                    parentCharTreeItem.FilePositionInfos.Add( positionInfo );
                                }
                                ushort? kvalue;
                                HashSet<string> mangledNames = MangleAttributeTemplateNames( tmplAttr.GetValue(), out kvalue );

                                // Mangling template attribute names
                                var targetTmplAttrs = kvalue == 1 ? parentMeasurementValueItem.AttributeTemplates : parentCharTreeItem.AttributeTemplates;
                                foreach (var mangledTemplAttr in mangledNames)
                                {
                                    targetTmplAttrs.Replace( mangledTemplAttr, v );
                                    // A '$' column on a child is gathered per parent name, so that
                                    // after all rows a value shared by every child can be lifted
                                    // onto the parent; the measured value ($1) stays with its own row.
                                    if (tmplAttr.GetValue().StartsWith( "$" ) && kvalue != 1 && parentCharTreeItem.Parent != null)
                                    {
                                        Dictionary<string, string> pdict;
                                        parentHash.TryGetValue( parentCharTreeItem.Parent.Name, out pdict );
                                        if (!pdict.IsNullOrEmpty())
                                        {
                                            string pval;
                                            if (!pdict.TryGetValue( mangledTemplAttr, out pval ))
                                            {
                                                // Parent doesn't have this property, so add it
                                                parentHash[parentCharTreeItem.Parent.Name].Add( mangledTemplAttr, rowString );
                                            }
                                            else if (pval != null && pval != rowString)
                                            {
                                                // Parent has it, but it's different from the current value of the child, so mark it as null because it means different values over the children
                                                parentHash[parentCharTreeItem.Parent.Name][mangledTemplAttr] = null;
                                            }
                                            //If the name is the same, and the value is the same there is nothing to do.
                                        }
                                        else
                                        {
                                            parentHash.Add( parentCharTreeItem.Parent.Name, new Dictionary<string, string> { { mangledTemplAttr, rowString } } );
                                        }
                                    }
                                }
                            }
                            // The +1 steps over the one-character delimiter, e.g. fields "A" and
                            // "12" in "A;12" start at offsets 0 and 2.
                            position += measstring[measstringIndex].Length + 1;
                        }
                        // The indexer overwrites, so when several rows end on the same
                        // characteristic, the last row's value item is kept.
                        measurementItem.MeasurementValues[parentCharTreeItem] = parentMeasurementValueItem;
                    }
                    else // Measurement row
                    {
                        // Measurement rows always split on ':', whatever delimiter the header set.
                        string[] measurement = line.Split( ':' );
                        string charName = measurement[0].Trim();
                        if (charName.Length <= 0) { continue; } // Completely empty row, no characteristic name
                        var position = line.IndexOf( charName, StringComparison.Ordinal );
                        var positionInfo = new FilePositionInfo( reader.PreviousCharacterCount + position, charName.Length, reader.PreviousLineCount + 1 );

                        bool charFresh = false;
                        InspectionPlanTreeItem parentCharTreeItem;
                        // Try to find the base char element (the element which has the extension in its path)
                        if (!parentTreeNodeCache.TryGetValue( charName, out parentCharTreeItem ))
                        {
                            // There is no parent char for this extension char, so create one
                            parentCharTreeItem = new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, charName, positionInfo );
                            parentCharTreeItem.AddEntityRole( "Feature" );
                            charFresh = true;
                        }
                        // From here on, position is the start of the next field, measured from the
                        // line start: for "L1:5.2", field 1 starts at offset 3.
                        position = measurement[0].Length + 1;

                        for (int measurementIndex = 1; measurementIndex < measurement.Length; measurementIndex++)
                        {
                            string rawString = measurement[measurementIndex].Trim();
                            string rowString = ReplaceCommasWithPointsInNumericValue( rawString );

                            // Fields beyond the header columns get an empty name and are skipped.
                            IPositionalString tmplAttr = ( measurementIndex < tmpAttrsList.Count ) ? tmpAttrsList[measurementIndex] : new BasicPositionalString( "" );
                            if (tmplAttr.GetValue().Length > 0)
                            {
                                // An empty field creates a child only when missing characteristics
                                // are to be created.
                                if (!string.IsNullOrEmpty( rowString ) || this.TxtParserOptions.ExtendedFragment.CreateMissingCharacteristics)
                                {
                                    // Each column becomes a child whose name is the header name,
                                    // prefixed with the characteristic name when that option is
                                    // set, e.g. "L1.X".
                                    string itemName = this.TxtParserOptions.ExtendedFragment.PrependParentCharacteristicNameOnChildren ? charName + "." + tmplAttr.GetValue() : tmplAttr.GetValue();
                                    var charTreeItem = new InspectionPlanTreeItem( InspectionPlanItemType.Characteristic, itemName, positionInfo );
                                    charTreeItem.AddEntityRole( "FeatureCharacteristic" );

                                    if (!string.IsNullOrEmpty( rowString ))
                                    {
                                        var positionInfo2 = new FilePositionInfo( reader.PreviousCharacterCount + position + measurement[measurementIndex].IndexOf( rawString, StringComparison.Ordinal ), rawString.Length, reader.PreviousLineCount + 1 );

                                        var value = new MeasurementValueTreeItem();
                                        // The field's text becomes the child's MeasurementValue
                                        // attribute.
                                        value.AttributeTemplates.Initialize( ValueMeasurementValue, new BasicPositionalString( rowString, positionInfo2 ) );

                                        measurementItem.MeasurementValues.Add( charTreeItem, value );

                                        parentCharTreeItem.AddChild( charTreeItem );
                                    }
                                    else
                                    {
                                        // Add the empty characteristic
                                        // unless its name already exists
                                        // This can lead to usage of values of earlier characteristics
                                        // i.e. "length", "length", "length" will result in importing the items
                                        // "length", "length.1", "length.2",  interpreting the next two measurement values
                                        // as the subsequent measured values of "length.1" and "length.2"
                                        InspectionPlanTreeItem duplicate;
                                        if (this.TxtParserOptions.ExtendedFragment.CreateMissingCharacteristics && !parentCharTreeItem.TryGetChild( charTreeItem.Name, out duplicate ))
                                        {
                                            parentCharTreeItem.AddChild( charTreeItem );
                                        }
                                    }
                                }
                            }
                            position += measurement[measurementIndex].Length + 1;
                        }
                        // A new characteristic is kept only if it got a child or missing
                        // characteristics are to be created. A row whose fields are all empty
                        // otherwise leaves no trace, and a later row with the same name starts
                        // fresh.
                        if (charFresh && ( this.TxtParserOptions.ExtendedFragment.CreateMissingCharacteristics || parentCharTreeItem.ChildCount > 0 ))
                        {
                            // Store parent-char for execution later
                            parentTreeNodeCache[charName] = parentCharTreeItem;
                        }
                    }
                }

                // Without a PARTDESCR value the part keeps the file name, and the position of an
                // empty PARTDESCR line is kept for highlighting.
                if (string.IsNullOrEmpty( partDescription ))
                {
                    inspectionPlanItem.Name = Path.GetFileNameWithoutExtension( source.GetSourceFullName() );
                    if (partDescrPositionInfo != null)
                    {
                        inspectionPlanItem.FilePositionInfos.Add( partDescrPositionInfo );
                    }
                }

                // Top-level characteristics are added in the cache's enumeration order.
                inspectionPlanItem.AddChildren( parentTreeNodeCache.Values );
                if (idxOfExtension >= 0)
                {
                    foreach (var child in inspectionPlanItem.GetChildren())
                    {
                        Dictionary<string, string> extValues;
                        if (parentHash.TryGetValue( child.Name, out extValues ))
                        {
                            foreach (var kvp in extValues)
                            {
                                // A null entry means the children disagreed, so the parent's
                                // attribute is blanked.
                                if (kvp.Value == null)
                                {
                                    // Value of more than one child -> remove from parent
                                    // When QDB supports empty string, null can be replaced by empty string
                                    child.AttributeTemplates.Replace( kvp.Key, new BasicPositionalString() );
                                }
                                else
                                {
                                    // Assign value to all children that doesn't have own value
                                    child.AttributeTemplates.Replace( kvp.Key, new BasicPositionalString( kvp.Value ) );
                                    // An agreed value is set on the parent and copied only to
                                    // children that have no value of their own.
                                    foreach (var grandChild in child.GetChildren())
                                    {
                                        IList<IPositionalString> outVal;
                                        if (!grandChild.AttributeTemplates.GetValue( kvp.Key, out outVal ))
                                        {
                                            grandChild.AttributeTemplates.Replace( kvp.Key, new BasicPositionalString( kvp.Value ) );
                                        }
                                    }
                                }
                            }
                        }
                        // Names from '%' columns are blanked on every top-level characteristic,
                        // including ones taken from the header.
                        foreach (var tmplAttr in mangledTmplAttr)
                        {
                            // Must clear any "Ln" or similar added. Their values only apply for the characteristic name not children.
                            child.AttributeTemplates.Replace( tmplAttr, new BasicPositionalString() );
                        }
                    }
                }
            }
            // The token provider's string cache is cleared once the file has been read.
            tokenProvider.ClearInternStringCache();

            // Converted files are deleted only after the reader that used them has been disposed.
            if (temporaryInputSources != null)
            {
                // Delete imported files that were converted in memory
                foreach (var temporarySource in temporaryInputSources)
                {
                    File.Delete( temporarySource.GetSourceFullName() );
                }
            }

            // File properties and global variables are added before attribute mapping, so mappings
            // can refer to them.
            AttributeTemplateHelper.AddFileProperties( inspectionPlanItem, source );
            AttributeTemplateHelper.AddGlobalVariables( inspectionPlanItem, context.GetGlobalVariables() );

            var importResults = new TreeDataImage { InspectionPlanTreeRoot = inspectionPlanItem };
            var attrMapper = new TemplateAttributeMapper( importResults, this.TxtParserOptions.MappingFragment.Mappings, ReferenceConfiguration, ReferenceCatalogs, this.TxtParserOptions.MappingFragment.Automap, CultureInfo.InvariantCulture, importLog );
            attrMapper.Run();

            // Empty measured values are removed after mapping, so values that mapping filled in
            // are kept.
            TreeCleaner.RemoveEmptyMeasurementValues( inspectionPlanItem, false );

            var mandatoryFieldsHandler = new MandatoryFieldsHandler( this.TxtParserOptions.MandatoryFieldFragment.MandatoryFields, importResults.InspectionPlanTreeRoot, CultureInfo.InvariantCulture, importLog );
            mandatoryFieldsHandler.CheckMandatoryFields();

            // Path rules come last because they may move the root characteristics and return a
            // different root, which replaces the one in the image.
            var currentParentPartPolicy = PathRuleFragmentHelper.GetParentPartPolicy( this.TxtParserOptions.PathRuleFragment );
            var pathRuleHandler = new PathRuleHandler( context.GetTargetPath(), currentParentPartPolicy, this.TxtParserOptions.PathRuleFragment.Rules, this.TxtParserOptions.PathRuleFragment.MoveRootCharacteristics, CultureInfo.InvariantCulture, importLog );
            importResults.InspectionPlanTreeRoot = pathRuleHandler.ApplyPathRules( importResults.InspectionPlanTreeRoot );

            return importResults;
        }

        /// <summary>
        /// Mangles the template inputInfo name from templateAttr based on the specification.
        /// For specification see touchance helper forum, thread: 'Generisches ASCII Format Version 1.1'
        /// </summary>
        /// <param name="rawName">The raw template inputInfo name.</param>
        /// <param name="kvalue">The K-value index recognized, starting from 1 for 'K1'</param>
        /// <returns>The required set of names in QDB</returns>
        private static HashSet<string> MangleAttributeTemplateNames( string rawName, out ushort? kvalue )
        {
            // Names with a '$', '#' or '%' prefix lose the prefix. A digits-only rest also yields
            // a K name and a K-value.
            HashSet<string> result = new HashSet<string>();
            kvalue = null;

            if (rawName == null || !( rawName.StartsWith( "$" ) || rawName.StartsWith( "#" ) || rawName.StartsWith( "%" ) ))
            {
                // A null or unprefixed name is returned as the only entry, and kvalue stays null.
                result.Add( rawName ); // no tricks, not a KN
            }
            else
            {
                string unprefixedName = rawName.Substring( 1 );
                ushort attrIndex;
                // "$12" gives {"K12"} with kvalue 12, and "$1" gives {"K1", "MeasurementValue"}
                // with kvalue 1. "$K1" gives {"K1"} with kvalue null. "$99999" has five digits but
                // exceeds the ushort range, so it gives {"99999"} with kvalue null.
                if (TestKvalueOrdinal( unprefixedName ) && ushort.TryParse( unprefixedName, out attrIndex ))
                {
                    // rawName == "$K<N>" (or its variants) => "K<N>" := "LN" or rawName == "$<number>" => "K<number>" := "LN", "K<number>"
                    result.Add( "K" + attrIndex.ToString( CultureInfo.InvariantCulture ) );
                    kvalue = attrIndex;
                    // The set removes the duplicate "K<N>", so a numeric name yields one K entry.
                    unprefixedName = "K" + unprefixedName;

                    // rawName == "$1" => "K1" := "MeasurementValue", "LN", "K1"
                    if (attrIndex == 1)
                    {
                        result.Add( ValueMeasurementValue );
                    }
                }
                // rawName == "$K<somename>" (or its variants) => "K<somename>" := "L<somename>", "K<somename>"
                // rawName == "$<somename>" => "K<somename>" := "L<somename>", "K<somename>"
                result.Add( unprefixedName );
            }

            return result;
        }

        /// <summary>
        /// Tests whether the rawName is a K-value: Up to five ASCII chars, all of which are digits
        /// Empty names are not K-values
        /// </summary>
        /// <param name="unprefixedName">Name to be tested</param>
        /// <returns>True if its a K-value</returns>
        private static bool TestKvalueOrdinal( string unprefixedName )
        {
            // Max 5 digits permitted
            if (unprefixedName.Length > 5) { return false; }

            for (var index = 0; index < unprefixedName.Length; index++)
            {
                // char.IsDigit also accepts non-ASCII Unicode digits, and ushort.TryParse then
                // decides whether the name gets a K-value.
                if (!char.IsDigit( unprefixedName, index ))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the converted numeric value, if oldValue was numeric. Otherwise oldValue is returned
        /// Converted numeric values use points as decimal separator, not commas
        /// </summary>
        /// <param name="oldValue">The converted numeric value if numeric, else oldValue</param>
        /// <returns>The converted numeric value if numeric, else oldValue</returns>
        private static string ReplaceCommasWithPointsInNumericValue( string oldValue )
        {
            // A value with both separators, e.g. "1.234,5", is returned unchanged.
            if (oldValue.Contains( "." ) && oldValue.Contains( "," ))
            {
                return oldValue;
            }

            // "12,5" becomes "12.5" if that parses as a double. "a,b" fails to parse and is
            // returned as it was.
            var newValue = oldValue.Replace( ',', '.' );

            double convert;
            // TryParse uses the current culture, so whether a converted value counts as numeric
            // depends on it.
            if (!double.TryParse( newValue, out convert )) { return oldValue; }

            return newValue;
        }

        #region attribute template names

        /// <summary>
        /// The attribute template name ('IsExtension') that is used for OEM templates
        /// </summary>
        public const string CharPoint = "POINT";

        /// <summary>
        /// The attribute template name ('Extension') that is used for all other templates
        /// </summary>
        public const string CharExtension = "Extension";

        /// <summary>
        /// The variant
        /// </summary>
        public const string MeasVariant = "VARIANT";

        /// <summary>
        /// The part number
        /// </summary>
        public const string MeasPartNum = "PARTNUM";

        /// <summary>
        /// The model
        /// </summary>
        public const string MeasModel = "MODEL";

        /// <summary>
        /// The produced number
        /// </summary>
        public const string MeasProdNum = "PRODNUM";

        /// <summary>
        /// The job number
        /// </summary>
        public const string MeasJobNum = "JOBNUM";

        /// <summary>
        /// The produced time
        /// </summary>
        public const string MeasProdTime = "PRODTIME";

        /// <summary>
        /// The produced date
        /// </summary>
        public const string MeasProdDate = "PRODDATE";

        /// <summary>
        /// The tool
        /// </summary>
        public const string MeasTool = "TOOL";

        /// <summary>
        /// The equipment
        /// </summary>
        public const string MeasEquip = "EQUIP";

        /// <summary>
        /// The operator
        /// </summary>
        public const string MeasOperator = "OPERATOR";

        /// <summary>
        /// Type of the insp
        /// </summary>
        public const string MeasInspType = "INSPTYPE";

        /// <summary>
        /// The text
        /// </summary>
        public const string MeasText = "TEXT";

        /// <summary>
        /// The date
        /// </summary>
        public const string MeasDate = "DATE";

        /// <summary>
        /// The time
        /// </summary>
        public const string MeasTime = "TIME";

        /// <summary>
        /// The attribute template name ('Type') that is used for all other templates
        /// </summary>
        public const string CharType = "TYPE";

        /// <summary>
        /// The section
        /// </summary>
        public const string MeasSection = "SECTION";

        /// <summary>
        /// The build level
        /// </summary>
        public const string MeasBuildLevel = "BLDLEVEL";

        /// <summary>
        /// The alignment
        /// </summary>
        public const string MeasAlignment = "ALIGNMENT";

        /// <summary>
        /// The part description
        /// </summary>
        public const string PartDescription = "PARTDESCR";

        /// <summary>
        /// The attribute template name of the numeric value of a characteristic. 
        /// </summary>
        public const string ValueMeasurementValue = "MeasurementValue";

        #endregion
    }
}
