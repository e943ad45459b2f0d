/*
 * Weekdays are written as "0" (Sunday) through "6" (Saturday); because None comes first, each
 * day's numeric value is one above its XML text.
 */
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  public enum DayOfWeek
  {
    /// <summary>
    /// No day has been specified.
    /// </summary>
    [XmlEnum("")]
    None,
    [XmlEnum("0")]
    Sunday,
    [XmlEnum("1")]
    Monday,
    [XmlEnum("2")]
    Tuesday,
    [XmlEnum("3")]
    Wednesday,
    [XmlEnum("4")]
    Thursday,
    [XmlEnum("5")]
    Friday,
    [XmlEnum("6")]
    Saturday
  }
}
