using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// The values are written as lower-case "true" and "false". None is written as an empty string.
  /// </summary>
  public enum TrueFalse
  {
    /// <summary>
    /// No value has been specified.
    /// </summary>
    [XmlEnum("")]
    None,

    [XmlEnum("true")]
    True,

    [XmlEnum("false")]
    False
  }
}
