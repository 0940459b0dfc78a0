using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Zenlelio.WELVIREL.PiWeb.Api.DataService.Rest;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Wpf
{
  /// <summary>
  ///   Converts attribute keys to display strings containing the attribute description and back.
  /// </summary>
  public class AttributeKeyConverter : DependencyObject, IMultiValueConverter
  {
    /// <summary>
    ///   The <see cref="DependencyProperty" /> for the <see cref="Configuration" />.
    /// </summary>
    public static readonly DependencyProperty ConfigurationProperty = DependencyProperty.Register( "Configuration", typeof( Configuration ), typeof( AttributeKeyConverter ), new PropertyMetadata( null ) );

    /// <summary>
    ///   Gets or sets the configuration used to look up attribute definitions.
    /// </summary>
    public Configuration Configuration
    {
      get
      {
        return (Configuration)GetValue( ConfigurationProperty );
      }
      set
      {
        SetValue( ConfigurationProperty, value );
      }
    }

    /// <summary>
    /// Constructs a new Wpf.AttributeKeyConverter instance.
    /// </summary>
    public AttributeKeyConverter()
    {
    }

    /// <summary>
    /// Constructs a new Wpf.AttributeKeyConverter instance.
    /// </summary>
    public AttributeKeyConverter( Configuration configuration )
    {
      Configuration = configuration;
    }

    /// <summary>
    ///   Tries to restore the attribute key from a display string.
    /// </summary>
    public static bool TryConvertBack( object value, IFormatProvider provider, out ushort returnValue )
    {
      // Any exception, including one from a null value, ends in the false result with 0 below.
      try
      {
        // cut description and restore number
        var val01 = value.ToString();

        // Display strings look like "key - description". Only the text before the first '-' is
        // kept, so "1001 - Part" gives "1001", while "-5" gives an empty string and fails.
        var idx = val01.IndexOf( '-' );
        if( idx >= 0 )
        {
          val01 = val01.Substring( 0, idx ).Trim();
        }

        // Only values from 0 to 65535 parse; anything outside that range returns false.
        if( ushort.TryParse( val01, NumberStyles.Integer, provider, out returnValue ) )
        {
          return true;
        }
      }
      catch
      {
      }

      returnValue = 0;
      return false;
    }

    /// <summary>
    ///   Converts filter numbers to entries
    ///   [0] = Extension for converting table matches
    /// </summary>
    public object Convert( object[] values, Type targetType, object parameter, CultureInfo culture )
    {
      var sb = new StringBuilder();
      sb.Append( "" );

      if( ( null != values ) && ( values.Length >= 1 ) )
      {
        ushort val;
        // Text that does not parse is shown as key 0.
        if( !ushort.TryParse( values[0].ToString(), out val ) )
        {
          val = 0;
        }

        sb.Append( val.ToString() );

        // A Configuration passed as the second value replaces the dependency property and is kept
        // for later calls.
        if( values.Length >= 2 && values[1] is Configuration )
        {
          Configuration = (Configuration)values[1];
        }

        if( null != Configuration )
        {
          var attrDef = Configuration.GetDefinition( val );
          if( null != attrDef )
          {
            sb.Append( " - " ).Append( attrDef.Description );
          }
        }

        // The bracketed part is added only with exactly four values and a fourth value of
        // "Column". For example, keys 5 and 7 with descriptions A and B give "5 - A [7 - B]".
        if( ( values.Length == 4 ) && ( values[3].ToString() == "Column" ) )
        {
          ushort compareValue;
          if( !ushort.TryParse( values[2].ToString(), out compareValue ) )
          {
            compareValue = 0;
          }

          if( null != Configuration )
          {
            var copyAttrDef = Configuration.GetDefinition( compareValue );
            if( null != copyAttrDef )
            {
              sb.Append( " [" ).Append( compareValue ).Append( " - " ).Append( copyAttrDef.Description ).Append( "]" );
            }
          }
        }
      }

      return sb.ToString();
    }

    /// <summary>
    ///   Converts id numbers to strings
    ///   [0] = Extension for converting table matches
    /// </summary>
    public object[] ConvertBack( object value, Type[] targetType, object parameter, CultureInfo culture )
    {
      ushort val;
      // The success flag is ignored, so text that cannot be parsed converts back to 0.
      TryConvertBack( value, culture, out val );
      return new object[] { val };
    }
  }
}
