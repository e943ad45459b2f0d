/*
 * Context kinds for default, quarter-to-date and year-to-date values. XmlEnum writes each member
 * as its numeric string, "0" to "5".
 */
using System;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    public enum ContextType
    {
        [XmlEnum("0")] Default = 0,
        [XmlEnum("1")] BeginningBalance,
        [XmlEnum("2")] Qtd,
        [XmlEnum("3")] QtdBeginningBalance,
        [XmlEnum("4")] Ytd,
        [XmlEnum("5")] YtdBeginningBalance
    }
}
