using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// The algorithm is written as a numeric code.
  /// </summary>
  public enum PeriodAlgorithm
  {
    /// <summary>
    /// No algorithm has been specified.
    /// </summary>
    [XmlEnum("")]
    None,

    [XmlEnum("1")]
    FirstDayOfWeekInQuarterOneFirstMonth
  }
}
