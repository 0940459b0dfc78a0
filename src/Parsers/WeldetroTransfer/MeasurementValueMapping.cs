namespace Zenlelio.WELVIREL.Qdb.Import.Parsers.WeldetroTransfer
{
  /// <summary>
  /// Defines a measurement key to attribute value mapping.
  /// </summary>
  public class MeasurementValueMapping
  {
    #region Fields

    /// <summary>
    /// The tag id to map to.
    /// </summary>
    public ushort AttributeTemplateKey;

    /// <summary>
    /// Determines if the mapped value might be inherited.
    /// </summary>
    public bool IsInheritable;

    #endregion

    #region Methods

    /// <summary>
    /// Returns a string representation of this record.
    /// </summary>
    public override string ToString()
    {
      // Produces text such as "K1001 Inheritable" with the key written after the K prefix.
      return string.Format("K{0} {1}", AttributeTemplateKey, IsInheritable ? "Inheritable" : "Not Inheritable");
    }

    #endregion
  }
}
