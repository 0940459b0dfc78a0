/*
 * Holds the settings for a user-defined CSV import and fills them with a ready-to-use example for
 * both row layouts. The constructor sets the layout name, the separator and text-qualifier
 * settings, the header and data row settings, and one column-definition list per layout. Both
 * lists are filled no matter which layout is selected, so switching the layout keeps the other
 * layout's definitions. The layout is kept as the enum member's name in a string, and
 * GetBasicCsvLayout turns it back into the enum, with a fallback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.WELVIREL.Qdb.Import.Parsers.Csv.CustomCsv.Configuration;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions.Fragments
{
    /// <summary>
    /// Fragment to configure a custom csv parsing.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "Has to match property names for generic xml serialization, so cannot follow C# identifier guidelines")]
    public class CustomCsvFragment
    {
        public CustomCsvFragment()
        {
            // Inside this class the name BasicCsvLayout refers to the property, so the enum type
            // has to be fully qualified. Enum.GetName yields the member's name,
            // "OneMeasuredValuePerRow", which is the text that GetBasicCsvLayout parses back.
            BasicCsvLayout = Enum.GetName(typeof(Parsers.Csv.CustomCsv.Configuration.BasicCsvLayout), Parsers.Csv.CustomCsv.Configuration.BasicCsvLayout.OneMeasuredValuePerRow);
            // Four separator candidates are offered, but only the comma is checked, so
            // GetCheckedSeparators on this list returns just the comma until another entry is
            // checked. ConsiderConsecutiveSeparator starts as false.
            CustomCsvFormatSettings = new CustomCsvFormatSettings()
            {
                ConsiderConsecutiveSeparator = false,
                TextQualifier = TextQualifierType.QuotationMark,
                Separators = new CustomCsvSeperatorList()
                {
                    new CustomCsvSeparator(';', false),
                    new CustomCsvSeparator(',', true),
                    new CustomCsvSeparator('\t', false),
                    new CustomCsvSeparator(' ', false),
                }
            };
            GeneralSynthesisConfiguration = new GeneralSynthesisConfiguration(ColumnHeaderType.CustomRowNumber, 1, 2, 3, DataEndRowNumberType.LastRow);
            GeneralHeaderSynthesisConfiguration = new GeneralHeaderSynthesisConfiguration(1, 1);
            // Each example definition passes the layout explicitly, and it matches the
            // configuration that holds it. The selection value is read according to its
            // ColumnSelectionType, so it holds header text such as "Date" or "Char*" in one case
            // and column-number text such as "3-4" or "6" in the other.
            OneMeasuredValuePerRowConfiguration = new OneMeasuredValuePerRowConfiguration()
            {
                ColumnDefinitions = new List<ColumnDefinitionConfiguration>
                {
                    new ColumnDefinitionConfiguration(Parsers.Csv.CustomCsv.Configuration.BasicCsvLayout.OneMeasuredValuePerRow, ColumnDefinitionType.Attribute, new ColumnConfiguration(ColumnSelectionType.HeaderRowCellContent, "Date"),
                        new TargetNameConfiguration(NameType.FixedValue, "K4"), null, new MeasurementKeyConfiguration(true))
                    {
                        // Only this first definition carries attribute types and a
                        // MeasurementKeyConfiguration. The others pass null for those constructor
                        // arguments or omit them.
                        ColumnAttributeTypes = new List<ColumnAttributeType>
                        {
                            ColumnAttributeType.MeasurementAttribute
                        }
                    },
                    new ColumnDefinitionConfiguration(Parsers.Csv.CustomCsv.Configuration.BasicCsvLayout.OneMeasuredValuePerRow, ColumnDefinitionType.Attribute,
                        new ColumnConfiguration(ColumnSelectionType.ColumnNumber, "3-4"), new TargetNameConfiguration(NameType.HeaderRowCellContent), null, null),
                    new ColumnDefinitionConfiguration(Parsers.Csv.CustomCsv.Configuration.BasicCsvLayout.OneMeasuredValuePerRow, ColumnDefinitionType.Attribute,
                        new ColumnConfiguration(ColumnSelectionType.ColumnNumber, "5"), new TargetNameConfiguration(NameType.FixedValue, "Nominal"), null, null),
                    new ColumnDefinitionConfiguration(Parsers.Csv.CustomCsv.Configuration.BasicCsvLayout.OneMeasuredValuePerRow, ColumnDefinitionType.MeasuredValue, new ColumnConfiguration(ColumnSelectionType.ColumnNumber, "6")),
                    new ColumnDefinitionConfiguration(Parsers.Csv.CustomCsv.Configuration.BasicCsvLayout.OneMeasuredValuePerRow, ColumnDefinitionType.CharacteristicName, new ColumnConfiguration(ColumnSelectionType.HeaderRowCellContent, "Char*"))
                }
            };
            // This layout's examples mix header-text selection ("Batch", "Slot *") with
            // column-number text, including the open-ended "5-END". Their target names come from
            // the header row cell.
            OneMeasurementPerRowConfiguration = new OneMeasurementPerRowConfiguration()
            {
                ColumnDefinitions = new List<ColumnDefinitionConfiguration>
                {
                    new ColumnDefinitionConfiguration(Parsers.Csv.CustomCsv.Configuration.BasicCsvLayout.OneMeasurementPerRow, ColumnDefinitionType.Attribute, new ColumnConfiguration(ColumnSelectionType.ColumnNumber, "1"), new TargetNameConfiguration(NameType.FixedValue, "K4"), null, null),
                    new ColumnDefinitionConfiguration(Parsers.Csv.CustomCsv.Configuration.BasicCsvLayout.OneMeasurementPerRow, ColumnDefinitionType.Attribute,
                        new ColumnConfiguration(ColumnSelectionType.HeaderRowCellContent, "Batch"), new TargetNameConfiguration(NameType.HeaderRowCellContent), null, null),
                    new ColumnDefinitionConfiguration(Parsers.Csv.CustomCsv.Configuration.BasicCsvLayout.OneMeasurementPerRow, ColumnDefinitionType.MeasuredValue,
                        new ColumnConfiguration(ColumnSelectionType.HeaderRowCellContent, "Slot *"), new TargetNameConfiguration(NameType.HeaderRowCellContent), null, null),
                    new ColumnDefinitionConfiguration(Parsers.Csv.CustomCsv.Configuration.BasicCsvLayout.OneMeasurementPerRow, ColumnDefinitionType.MeasuredValue,
                        new ColumnConfiguration(ColumnSelectionType.ColumnNumber, "5-END"), new TargetNameConfiguration(NameType.HeaderRowCellContent), null, null)
                }
            };
        }

        /// <summary>
        /// This is a plain string, not the enum, so a null or unknown name is accepted here and is
        /// only resolved by GetBasicCsvLayout.
        /// </summary>
        public string BasicCsvLayout { get; set; }

        public CustomCsvFormatSettings CustomCsvFormatSettings { get; set; }

        public GeneralSynthesisConfiguration GeneralSynthesisConfiguration { get; set; }

        public GeneralHeaderSynthesisConfiguration GeneralHeaderSynthesisConfiguration { get; set; }

        public OneMeasuredValuePerRowConfiguration OneMeasuredValuePerRowConfiguration { get; set; }

        public OneMeasurementPerRowConfiguration OneMeasurementPerRowConfiguration { get; set; }

        public BasicCsvLayout GetBasicCsvLayout()
        {
            // This TryParse overload is case-sensitive, so null or "onemeasuredvalueperrow" fails
            // and yields OneMeasuredValuePerRow. A numeric string parses to that number even when
            // it names no member.
            return Enum.TryParse(BasicCsvLayout, out BasicCsvLayout basicCsvLayout) ? basicCsvLayout : Parsers.Csv.CustomCsv.Configuration.BasicCsvLayout.OneMeasuredValuePerRow;
        }
    }
}
