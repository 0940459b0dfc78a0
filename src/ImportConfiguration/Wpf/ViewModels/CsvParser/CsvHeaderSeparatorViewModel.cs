/*
 * Holds one header-separator option for binding, pairing a selection flag with the character it
 * stands for. The Separator getter derives that character from the option type. The value stored
 * through the setter, null until set, is returned only for Other.
 */
using GalaSoft.MvvmLight;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser
{
  public class CsvHeaderSeparatorViewModel : ViewModelBase
  {
    private bool _IsSelected;

    public CsvHeaderSeparatorViewModel(ConstantHeaderCsvSeparator constantCsvSeparatorType)
    {
      ConstantHeaderCsvSeparatorType = constantCsvSeparatorType;
      _Separator = null;
    }

    public ConstantHeaderCsvSeparator ConstantHeaderCsvSeparatorType { get; set; }

    public bool IsSelected
    {
      get
      {
        return _IsSelected;
      }
      set
      {
        Set( ref _IsSelected, value );
      }
    }

    private char? _Separator;

    public char? Separator
    {
      get
      {
        return GetSeparatorByType( ConstantHeaderCsvSeparatorType );
      }
      set
      {
        Set( ref _Separator, value );
      }
    }

    private char? GetSeparatorByType(ConstantHeaderCsvSeparator type)
    {
      switch (type)
      {
        case ConstantHeaderCsvSeparator.Colon: return ':';
        case ConstantHeaderCsvSeparator.Tab: return '\t';
        case ConstantHeaderCsvSeparator.Space: return ' ';
        // The stored value matters only here. Setting Separator on a Colon, Tab or Space instance
        // changes the field, but the getter still returns the fixed character.
        case ConstantHeaderCsvSeparator.Other: return _Separator;
      }
      throw new System.ArgumentOutOfRangeException("type");
    }
  }
}
