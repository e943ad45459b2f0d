using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// Yes is written as "1" and No as "0". None is written as an empty string, so it is different
  /// from No.
  /// </summary>
  public enum YesNo
  {
    /// <summary>
    /// No value has been specified.
    /// </summary>
    [XmlEnum("")]
    None,

    [XmlEnum("1")]
    Yes,

    [XmlEnum("0")]
    No
  }
}
