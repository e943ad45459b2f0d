/*
 * Converts an XML element into an EntityIdentity for the data adapter named in the context,
 * choosing the parser by the element's local name. Relative calendar and date part elements use
 * their own FromXml readers, and every other name goes to the adapter's identity factory.
 */
using System;
using System.Xml.Linq;

using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    internal static class SerializationExtensions
    {
        public static EntityIdentity ToEntityIdentity(this XElement element, ElementDeserializationContext context)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            try
            {
                switch (element.Name.LocalName)
                {
                    case RelativeCalendarElementIdentity.XmlElementName:
                        return RelativeCalendarElementIdentity.FromXml(element, context);

                    case DatePartCalendarElementIdentity.XmlElementName:
                        return DatePartCalendarElementIdentity.FromXml(element, context);

                    default:
                        // The as cast yields null rather than throwing when the adapter builds an
                        // identity that is not an EntityIdentity.
                        return DataAdapter.CreateIdentity(context.DataAdapterId, element) as EntityIdentity;
                }
            }
            catch (IdentityCreationException e)
            {
                // Identity creation failures from any branch reach callers as a report definition
                // format error.
                throw new ReportDefinitionFormatException(e);
            }
        }
    }
}
