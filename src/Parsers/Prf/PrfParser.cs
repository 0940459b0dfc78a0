using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using Zenlelio.WELVIREL.PiWeb.Api.Common.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;
using Zenlelio.WELVIREL.PiWeb.Common.Collections;
using Zenlelio.WELVIREL.PiWeb.Common.IO.Interop;
using Zenlelio.WELVIREL.PiWeb.Common.Logging.Import;
using Zenlelio.WELVIREL.PiWeb.Common.ProgressNotification;
using Zenlelio.WELVIREL.PiWeb.Common.Strings;
using Zenlelio.WELVIREL.PiWeb.Meshmodels;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportData;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportPostProcessing.PathRules;
using Zenlelio.WELVIREL.Qdb.Import.Common.ImportSources;
using Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.ParserOptions;
using Zenlelio.WELVIREL.Qdb.Import.ImportModels;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.Prf
{
    /// <summary>
    ///  Parser for .prf files
    /// </summary>
    public class PrfParser : TreeImportParserBase
    {
        public PrfParser(IReadOnlyList<IInputSource> inputSources, Configuration referenceConfiguration, CatalogCollection referenceCatalogs, PrfParserOptions options = null)
            : base(inputSources, referenceConfiguration, referenceCatalogs)
        {
            PrfParserOptions = options ?? new PrfParserOptions();
        }

        /// <summary>
        /// Parser options
        /// </summary>
        private PrfParserOptions PrfParserOptions { get; }

        /// <inheritdoc />
        protected override TreeDataImage DoParse(IImportContext context, IReadOnlyCollection<IInputSource> sources, ImportLog importLog, CancelEventArgs e = null, bool generateHighlightInformation = false, INotifier notifier = null)
        {
            importLog = importLog ?? new ImportLog(ImportLogType.Import);

            IInputSource prfSource = null;
            IInputSource iamgeSource = null;

            //do not loop over every array index
            var sourcesList = new List<IInputSource>(sources.Take(2));

            //warn if more sources are given
            if (sources.Count > 2)
            {
                // At most two sources are considered, so any third or later source is dropped
                // after this warning rather than rejected. The name logged is the second source,
                // which may itself be the .prf if the image came first.
                importLog.AppendLogItem(LogState.Warning, "Attempt to import multiple image files for one .prf file. Only '" + sourcesList[1].GetSourceName() + "' will be used!");
            }

            // get files for different types
            foreach (var source in sourcesList)
            {
                var extension = Path.GetExtension(source.GetSourceName());
                // The first ".prf" source wins; a second ".prf" or any other extension falls to
                // the else branch and aborts the whole import with ArgumentException, so a .prf
                // plus an image is the only accepted combination besides a lone .prf.
                if (extension != null && extension.Equals(".prf", StringComparison.OrdinalIgnoreCase) && prfSource == null)
                {
                    prfSource = source;
                }
                else if (extension != null && ((extension.Equals(".png", StringComparison.OrdinalIgnoreCase) || extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase)) && iamgeSource == null))
                {
                    iamgeSource = source;
                }
                else
                {
                    throw new ArgumentException("File extension must be either \".prf\", \".png\" or \".jpg\" and there must be one of either \".png\" or \".jpg\"");
                }
            }

            if (prfSource == null)
            {
                throw new ArgumentException("A \".prf\" file is required");
            }

            // creating result structure
            // take the name of the first source file as name of the root part
            var ipRoot = new InspectionPlanTreeItem(InspectionPlanItemType.Part, Path.GetFileNameWithoutExtension(sources.First().GetSourceFullName()));

            // if it has only a prf file without a mibaDrawing, use default size values, otherwise import the image data
            var imageSize = new Size(100, 100);
            // Without an image the drawing size stays 100 x 100, so symbol and text positions
            // below are divided by 100 instead of by real pixel dimensions. For example, an X of
            // 250 becomes 2.5.
            if (iamgeSource != null)
            {
                imageSize = ImportImage(ipRoot, iamgeSource);
            }
            // The image must be imported first because its returned size is needed to scale the
            // drawing positions of every characteristic.
            ImportPrf(ipRoot, prfSource, imageSize, importLog);

            // No rules are passed, so this only places the tree under the target path, building
            // parent parts on the import root.
            var refhandler = new PathRuleHandler(context.GetTargetPath(), CreateParentPartPolicy.BuildHierarchyOnImportRoot, new PathRule[] { }, false, CultureInfo.CurrentCulture, importLog);

            var result = new TreeDataImage
            {
                InspectionPlanTreeRoot = refhandler.ApplyPathRules(ipRoot)
            };

            return result;
        }



        /// <summary>
        /// Imports the drawing image from either a jpg or png file
        /// </summary>
        /// <param name="parent">Inspection plan root</param>
        /// <param name="source">Drawing image source file</param>
        /// <returns>Image size</returns>
        private static Size ImportImage(ITreeItem parent, IInputSource source)
        {
            var sourcename = source.GetSourceFullName(); // full file name
            var extension = Path.GetExtension(sourcename); // file extension
            var filename = Path.GetFileName(sourcename);

            if (extension == null)
            {
                throw new ArgumentException("Unable to process image file", sourcename);
            }

            using (var stream = source.GetInputAsStream())
            {
                // OnLoad caching reads the whole image before the stream is disposed at the end of
                // the using block, and Freeze makes the bitmap immutable.
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = stream;
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                bitmap.Freeze();

                using (var result = new MemoryStream())
                {
                    //png file is created in 32 bit surEndian-format and does not work with miba, 
                    //so use custom methods to modify its format
                    if (extension.Equals(".png", StringComparison.OrdinalIgnoreCase))
                    {
                        MibaTools.CreatePngMibaDrawing(bitmap, result);
                    }
                    else
                    {
                        // The JPEG drawing is written with the value 100 passed to
                        // CreateJpgMibaDrawing.
                        MibaTools.CreateJpgMibaDrawing(100, bitmap, result);
                    }

                    parent.RawData.Add(new RawDataTreeItem
                    {
                        Data = result.ToArray(),
                        MimeType = MimeTypeHelper.GetMimeTypeFromExtension(extension),
                        Name = filename
                    });

                    // import image size
                    return new Size(bitmap.PixelWidth, bitmap.PixelHeight);
                }
            }
        }

        /// <summary>
        /// Imports the characteristics from a prf file and inserts them into the root element
        /// </summary>
        /// <param name="parent">Root element</param>
        /// <param name="source">PRF source file</param>
        /// <param name="drawingSize">Size of the drawing</param>
        /// <param name="importLog">The import log</param>
        private void ImportPrf(InspectionPlanTreeItem parent, IInputSource source, Size drawingSize, ImportLog importLog)
        {
            var currentLine = 0;
            using (var sr = new StreamReader(source.GetInputAsStream(), Encoding.GetEncoding(1252)))
            {
                var line = sr.ReadLine();
                // Reading stops at the first empty line, not only at end of file, so
                // characteristics after a blank line are never imported.
                while (!string.IsNullOrEmpty(line))
                {
                    currentLine++;
                    var fields = line.Split('\t');
                    
                    // continue with the next line if characteristic is not valid, i.e. the name is empty or element 10 does not exist
                    if (fields.Length < 10 || string.IsNullOrEmpty(fields[0]) || string.IsNullOrEmpty(fields[9]) || string.IsNullOrEmpty(fields[3]))
                    {
                        line = sr.ReadLine(); 
                        continue;
                    }

                    var prfIndex = fields[0].ParseInt();
                    var prfFeatureName = fields[9];
                    var prfCharacteristicName = fields[3];

                    // get name of characteristic
                    if (PrfParserOptions.ConcatenationFragment.PrependID)
                    {
                        // With PrependID the feature name becomes a prefix, so feature "F1" and
                        // characteristic "Dia" become "F1_Dia"; this combined name is what
                        // duplicate detection uses.
                        prfCharacteristicName = prfFeatureName + "_" + prfCharacteristicName;
                    }

                    // A characteristic with an existing name is only logged here. Whether AddChild
                    // then replaces the earlier child depends on AddChild; the warning text calls
                    // it a replacement.
                    if (parent.TryGetChild(prfCharacteristicName, out InspectionPlanTreeItem duplicate))
                    {
                        importLog.AppendStandardFormatedLogItem(LogState.Warning, Zenlelio.WELVIREL.PiWeb.Common.Localization.ResourceHelper.Format<PrfParser>("ElementReplacedWarning", prfCharacteristicName), currentLine);
                    }

                    // create inspection plan characteristic element
                    var characteristic = new InspectionPlanTreeItem(InspectionPlanItemType.Characteristic, prfCharacteristicName);

                    // add char index to char
                    Insert(characteristic, 2001, (double)prfIndex);

                    // handle FeatureType
                    if (fields.Length >= 2 && !string.IsNullOrEmpty(fields[1]))
                    {
                        // FeatureType 0 maps to 1 and 1 maps to 0; any other value, including
                        // unparsable text read as -1, is not a key, so the lookup result depends
                        // on GetValue's handling of a missing key. The entry is written only when
                        // attribute 12004 is defined as a catalog attribute.
                        var inspectionCharacteristicType = GetCatalogEntry(12004, _CharacteristicTypes.GetValue(fields[1].ParseInt(-1)));

                        if (inspectionCharacteristicType != null)
                        {
                            Insert(characteristic, 12004, (double)inspectionCharacteristicType);
                        }
                    }

                    // handle FeatureCategory
                    if (fields.Length >= 3 && !string.IsNullOrEmpty(fields[2]))
                    {
                        Insert(characteristic, 2342, PrfParserOptions.GetCategory(fields[2].ParseInt(-1)));
                    }

                    // handle characteristic name
                    Insert(characteristic, 12360, prfCharacteristicName);

                    // handle actual
                    if (fields.Length >= 5 && !string.IsNullOrEmpty(fields[4]))
                    {
                        Insert(characteristic, 2002, fields[4]);
                    }
                    // handle nominal                  
                    var nominal = double.NaN;
                    if (fields.Length >= 6 && !string.IsNullOrEmpty(fields[5]))
                    {
                        nominal = fields[5].ParseDouble(double.NaN);
                        Insert(characteristic, 2101, nominal);
                    }
                    // handle lower tolerance
                    if (fields.Length >= 7 && !string.IsNullOrEmpty(fields[6]))
                    {
                        // Tolerances are stored both as offsets and as absolute limits, nominal
                        // plus offset. With nominal 10 and lower tolerance -0.2 the lower limit is
                        // 9.8. Without a nominal the limit is NaN and so stored as null.
                        var lowerTole = fields[6].ParseDouble(double.NaN);
                        Insert(characteristic, 2112, lowerTole);
                        Insert(characteristic, 2110, nominal + lowerTole);
                    }
                    // handle upper tolerance
                    if (fields.Length >= 8 && !string.IsNullOrEmpty(fields[7]))
                    {
                        var upperTole = fields[7].ParseDouble(double.NaN);
                        Insert(characteristic, 2113, upperTole);
                        Insert(characteristic, 2111, nominal + upperTole);
                    }
                    // handle feature name
                    Insert(characteristic, 2809, prfFeatureName);
                    // handle comment
                    if (fields.Length >= 12 && !string.IsNullOrEmpty(fields[11]))
                    {
                        Insert(characteristic, 13002, fields[11]);
                    }
                    // handle SymbolPosition_X
                    if (fields.Length >= 16 && !string.IsNullOrEmpty(fields[15]))
                    {
                        // Drawing positions are stored relative to the image size; with a width of
                        // 800, an X of 200 becomes 0.25. An unparsable value gives NaN and ends up
                        // null.
                        Insert(characteristic, 2810, fields[15].ParseDouble(double.NaN) / drawingSize.Width);
                    }
                    // handle SymbolPosition_Y
                    if (fields.Length >= 17 && !string.IsNullOrEmpty(fields[16]))
                    {
                        Insert(characteristic, 2811, fields[16].ParseDouble(double.NaN) / drawingSize.Height);
                    }
                    // handle TextPosition_X
                    if (fields.Length >= 18 && !string.IsNullOrEmpty(fields[17]))
                    {
                        Insert(characteristic, 2812, fields[17].ParseDouble(double.NaN) / drawingSize.Width);
                    }
                    // handle TextPosition_Y
                    if (fields.Length >= 19 && !string.IsNullOrEmpty(fields[18]))
                    {
                        Insert(characteristic, 2813, fields[18].ParseDouble(double.NaN) / drawingSize.Height);
                    }
                    // handle LineEndPosition_X
                    if (fields.Length >= 20 && !string.IsNullOrEmpty(fields[19]))
                    {
                        Insert(characteristic, 2814, fields[19].ParseDouble(double.NaN) / drawingSize.Width);
                    }
                    // handle classes
                    Insert(characteristic, 2808, (double)1);
                    parent.AddChild(characteristic);
                    line = sr.ReadLine();
                }
            }
        }

        #region Value handling

        /// <summary>
        /// Gets catalog value if it can be found
        /// </summary>
        /// <param name="attributeKey">Characteristic ID</param>
        /// <param name="entryKey">Characteristic value for the attribute</param>
        /// <param name="notifier">Progress notifier</param>
        /// <returns>Returns the catalog value</returns>
        private ushort? GetCatalogEntry(ushort attributeKey, ushort? entryKey, INotifier notifier = null)
        {
            var definition = ReferenceConfiguration.GetDefinition(attributeKey);

            // The entry key is returned unchanged only when the attribute is a catalog attribute;
            // otherwise null, so nothing is written for that attribute.
            return !(definition is CatalogAttributeDefinition) ? (ushort?)null : entryKey;
        }

        /// <summary>
        /// This methods makes sure that double nan value always cells empty.
        /// </summary>
        private void Insert(InspectionPlanTreeItem item, ushort key, double value)
        {
            // NaN is never stored; the attribute is set to null so unparsed numbers leave an empty
            // cell rather than a NaN value.
            if (double.IsNaN(value))
            {
                item.Attributes[key] = null;
            }
            else
            {
                item.Attributes[key] = value;
            }
        }

        /// <summary>
        /// Writes the value to the cell.
        /// </summary>
        private void Insert(InspectionPlanTreeItem item, ushort key, object value)
        {
            item.Attributes[key] = value;
        }

        #endregion

        /// <summary>
        /// Translates FeatureType to corresponding number
        /// </summary>
        private static readonly Dictionary<int, ushort?> _CharacteristicTypes = new Dictionary<int, ushort?>() { { -1, null }, { 0, 1 }, { 1, 0 } };

    }
}
