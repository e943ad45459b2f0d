using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// Specifies the calendar used by a model.
  /// </summary>
  public enum CalendarType
  {
    /// <summary>
    /// No calendar type has been specified.
    /// </summary>
    [XmlEnum("")]
    None,

    /// <summary>
    /// The calendar is written as a single-letter code.
    /// </summary>
    [XmlEnum("G")]
    Gregorian,

    [XmlEnum("P")]
    ThirteenPeriods
  }
}
