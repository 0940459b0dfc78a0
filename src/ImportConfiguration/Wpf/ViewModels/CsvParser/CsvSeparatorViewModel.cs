/*
 * Holds one data-separator option for binding, pairing a selection flag with the character it
 * stands for. The Separator getter maps the fixed option types to constant characters. Only Others
 * returns the user-entered value, which stays null until the setter is called.
 */
using System;
using GalaSoft.MvvmLight;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf.ViewModels.CsvParser
{
  public class CsvSeparatorViewModel : ViewModelBase
  {
    private bool _IsSelected;
    private char? _Separator;

    public CsvSeparatorViewModel( ConstantCsvSeparator constantCsvSeparatorType )
    {
      ConstantCsvSeparatorType = constantCsvSeparatorType;
      _Separator = null;
    }

    public ConstantCsvSeparator ConstantCsvSeparatorType { get; }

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

    public char? Separator
    {
      get
      {
        switch (ConstantCsvSeparatorType)
        {
          case ConstantCsvSeparator.Semicolon: return ';';
          case ConstantCsvSeparator.Comma: return ',';
          case ConstantCsvSeparator.Tab: return '\t';
          case ConstantCsvSeparator.Space: return ' ';
          // For the fixed types, the setter still raises change notification and stores a value,
          // but the getter never reads it.
          case ConstantCsvSeparator.Others: return _Separator;
          default: throw new InvalidOperationException( string.Format( "Unknown csv separator: {0}", ConstantCsvSeparatorType ) );
        }
      }
      set
      {
        Set( ref _Separator, value );
      }
    }
  }
}
