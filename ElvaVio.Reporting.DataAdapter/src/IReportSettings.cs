/*
 * Settings contract that can be XML-serialized and deep-cloned, exposing one currency flag.
 */
using System.Xml.Serialization;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    public interface IReportSettings : IXmlSerializable, IDeepCloneable<IReportSettings>
    {
        bool UseLevelCurrency { get; set; }
    }
}
