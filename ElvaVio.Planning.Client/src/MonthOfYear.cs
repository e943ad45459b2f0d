/*
 * Months are written as "0" for January through "11" for December, matching their numeric values;
 * with no None member, an unset value is January.
 */
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  public enum MonthOfYear
  {
    [XmlEnum("0")]
    January,
    [XmlEnum("1")]
    February,
    [XmlEnum("2")]
    March,
    [XmlEnum("3")]
    April,
    [XmlEnum("4")]
    May,
    [XmlEnum("5")]
    June,
    [XmlEnum("6")]
    July,
    [XmlEnum("7")]
    August,
    [XmlEnum("8")]
    September,
    [XmlEnum("9")]
    October,
    [XmlEnum("10")]
    November,
    [XmlEnum("11")]
    December
  }
}
