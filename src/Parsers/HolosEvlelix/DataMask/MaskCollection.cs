/*
 * Defines the fixed-column masks that a data line is matched against, and AllMasks, the order in
 * which FieldLexer tries them. The gaps between fields are the blank columns that CheckMaskFit
 * requires. For the measurement point mask and the first characteristic mask, these gaps fall at
 * columns 3, 16, 19, 30, 41, 49, 57 and 65. These are the same columns where FieldLexer expects
 * '|' in the legend line.
 */
using System.Collections.Generic;

namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.HolosEvlelix.DataMask
{
  public static class MaskCollection
  {
    /// <summary>
    /// An integer in columns 0 to 2, then a non-empty rest from column 4 that FieldLexer splits
    /// into a name and an optional comment.
    /// </summary>
    public static readonly DataMask MeasurementPointMask = new DataMask()
    {
      Ident = EnumMaskIdentifiers.MeasurementPointMaskIdent,
      Fields = new List<FieldDescription>()
                                        {
                                          new FieldDescription(startIndex: 0, length: 3, acceptEmpty: false, fieldType:HolosFieldType.Int),
                                          new FieldDescription(startIndex: 4, length: -1, acceptEmpty: false)
                                        }
    };

    /// <summary>
    /// Eight fields from column 4; only the field at columns 17-18 must be non-empty, and the last
    /// field takes the rest of the line.
    /// </summary>
    public static readonly DataMask CharacteristicMask = new DataMask()
    {
      Ident = EnumMaskIdentifiers.CharacteristicMaskIdent,
      Fields = new List<FieldDescription>()
              {
                new FieldDescription(startIndex: 4, length: 12, acceptEmpty: true),
                new FieldDescription(startIndex: 17, length: 2, acceptEmpty: false),
                new FieldDescription(startIndex: 20, length: 10, acceptEmpty: true),
                new FieldDescription(startIndex: 31, length: 10, acceptEmpty: true),
                new FieldDescription(startIndex: 42, length: 7, acceptEmpty: true),
                new FieldDescription(startIndex: 50, length: 7, acceptEmpty: true),
                new FieldDescription(startIndex: 58, length: 7, acceptEmpty: true),
                new FieldDescription(startIndex: 66, length: -1, acceptEmpty: true)
              }
    };

    /// <summary>
    /// Same layout as CharacteristicMask up to column 57, but the seventh field is 10 wide (58-67)
    /// and the last starts at 69. A line with a non-blank character at column 65 fails
    /// CharacteristicMask's gap check there, but it can fit this mask, where 65 lies inside the
    /// field 58-67.
    /// </summary>
    public static readonly DataMask CharacteristicWithFourDecimalPlacesMask = new DataMask()
    {
      Ident = EnumMaskIdentifiers.CharacteristicWithFourDecimalPlacesMaskIdent,
      Fields = new List<FieldDescription>()
              {
                new FieldDescription(startIndex: 4, length: 12, acceptEmpty: true),
                new FieldDescription(startIndex: 17, length: 2, acceptEmpty: false),
                new FieldDescription(startIndex: 20, length: 10, acceptEmpty: true),
                new FieldDescription(startIndex: 31, length: 10, acceptEmpty: true),
                new FieldDescription(startIndex: 42, length: 7, acceptEmpty: true),
                new FieldDescription(startIndex: 50, length: 7, acceptEmpty: true),
                new FieldDescription(startIndex: 58, length: 10, acceptEmpty: true),
                new FieldDescription(startIndex: 69, length: -1, acceptEmpty: true)
              }
    };

    /// <summary>
    /// The first field is 10 wide instead of 12, so every later field starts two columns left of
    /// CharacteristicMask's, giving gaps at 14, 17, 28, 39, 47, 55 and 63.
    /// </summary>
    public static readonly DataMask BrokenCharacteristicMask = new DataMask()
    {
      Ident = EnumMaskIdentifiers.BrokenCharacteristicMaskIdent,
      Fields = new List<FieldDescription>()
              {
                new FieldDescription(startIndex: 4, length: 10, acceptEmpty: true),
                new FieldDescription(startIndex: 15, length: 2, acceptEmpty: false),
                new FieldDescription(startIndex: 18, length: 10, acceptEmpty: true),
                new FieldDescription(startIndex: 29, length: 10, acceptEmpty: true),
                new FieldDescription(startIndex: 40, length: 7, acceptEmpty: true),
                new FieldDescription(startIndex: 48, length: 7, acceptEmpty: true),
                new FieldDescription(startIndex: 56, length: 7, acceptEmpty: true),
                new FieldDescription(startIndex: 64, length: -1, acceptEmpty: true)
              }
    };

    /// <summary>
    /// Static initializers run in textual order, so this list must stay below the four masks or it
    /// would hold nulls; its order is the matching priority used by ParseDataEntry.
    /// </summary>
    public static IReadOnlyCollection<DataMask> AllMasks = new List<DataMask>()
                                                             {
                                                               MeasurementPointMask,
                                                               CharacteristicMask,
                                                               CharacteristicWithFourDecimalPlacesMask,
                                                               BrokenCharacteristicMask
                                                             };
  }
}
