using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// Specifies the type of a secured dimension.
  /// </summary>
  public enum SecuredDimensionType
  {
    /// <summary>
    /// No type has been specified.
    /// </summary>
    [XmlEnum("")]
    None,

    /// <summary>
    /// Each dimension type is written in upper case, with underscores between words.
    /// </summary>
    [XmlEnum("ACCOUNT")]
    Account,

    [XmlEnum("LEVEL")]
    Level,

    [XmlEnum("VERSION")]
    Version,

    [XmlEnum("CUSTOM_DIMENSION")]
    CustomDimension,

    [XmlEnum("CUSTOM_ATTRIBUTE")]
    CustomAttribute,

    /// <summary>
    /// The same as <see cref="CustomDimension"/>.
    /// </summary>
    [XmlIgnore]
    Dimension = CustomDimension,

    /// <summary>
    /// The same as <see cref="CustomAttribute"/>.
    /// </summary>
    [XmlIgnore]
    Attribute = CustomAttribute
  }
}
