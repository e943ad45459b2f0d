/*
 * Adds an XmlWriter extension that writes an enum value as an element holding the value's name.
 */
using System;
using System.Drawing.Imaging;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Jalvono.MAX.Common.Data
{
    static class XmlExtensions
    {
        public static void WriteEnumStringElement<T>(this XmlWriter writer, string elementName, T value) where T : struct
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (String.IsNullOrEmpty(elementName))
            {
                throw new ArgumentException("Value can't be null or empty", "elementName");
            }
            // The struct constraint still admits types such as int, so non-enums are rejected here
            // at run time.
            if (!(value is Enum))
            {
                throw new ArgumentException("Value is not an Enum", "value");
            }

            // Enum.GetName returns null for a value with no defined name, such as combined flags.
            writer.WriteElementString(elementName, Enum.GetName(typeof(T), value));
        }
    }
}
