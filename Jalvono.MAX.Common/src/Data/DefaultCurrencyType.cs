/*
 * Picks the corporate or the level currency; XmlEnum stores them as "0" and "1".
 */
using System;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data
{
    [Serializable]
    public enum DefaultCurrencyType
    {
        [XmlEnum("0")] UseCorporateCurrency = 0,
        [XmlEnum("1")] UseLevelCurrency
    }
}
