using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// Quarters use one-based XML values from "1" to "4". None is written as an empty string.
  /// </summary>
  public enum QuarterOfYear
  {
    /// <summary>
    /// No element type has been specified and the element type is not valid.
    /// </summary>
    [XmlEnum("")]
    None,
    [XmlEnum("1")]
    FirstQuarter,
    [XmlEnum("2")]
    SecondQuarter,
    [XmlEnum("3")]
    ThirdQuarter,
    [XmlEnum("4")]
    FourthQuarter
  }
}
