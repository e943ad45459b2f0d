/*
 * Turns mock report elements, groups, element trees and criteria into an XML form with its own
 * element names, separate from the ToXml methods on the identity classes. Node serialization
 * recurses: each node is written as an element or a group, and its children's XML is nested inside
 * it. Every method requires a non-null argument and expects identities to be the mock identity
 * classes.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace ElvaVio.Reporting.DataAdapter.Mock
{
    internal static class SerializationExtensions
    {
        public static XElement Serialize(this ReportElementCriteria criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }
            // Cast throws InvalidCastException during enumeration if any identity is not a
            // MockReportElementIdentity.
            return new XElement(
                "criteria",
                criteria.ElementIdentities.Cast<MockReportElementIdentity>().Select(e => e.Serialize()));
        }

        public static XElement Serialize(this ReportElementNode node)
        {
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            XElement element = null;
            var reportElement = node.Value as ReportElement;
            if (reportElement != null)
            {
                element = reportElement.Serialize();
            }
            var group = node.Value as ReportElementGroup;
            if (group != null)
            {
                element = group.Serialize();
            }
            // A node holding neither a ReportElement nor a ReportElementGroup yields null, so its
            // subtree is dropped; XContainer.Add ignores null content, so the parent's XML simply
            // lacks it.
            element?.Add(node.Children.Select(c => c.Serialize()));
            return element;
        }

        public static XElement Serialize(this ReportElementGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }
            return new XElement(
                "group",
                new XAttribute("name", group.Name),
                new XAttribute("description", group.Description ?? string.Empty),
                (group.Id as MockReportElementGroupIdentity).Serialize());
        }

        public static XElement Serialize(this ReportElement reportElement)
        {
            if (reportElement == null)
            {
                throw new ArgumentNullException(nameof(reportElement));
            }
            var calendarElement = reportElement as ReportCalendarElement;
            // Calendar elements are written as calendarElement and also carry start and end dates.
            var xmlName = calendarElement != null ? "calendarElement" : "element";
            var element = new XElement(xmlName);
            element.Add(new XAttribute("name", reportElement.Name), new XAttribute("description", reportElement.Description ?? string.Empty));
            if (calendarElement != null)
            {
                // ToShortDateString uses the current culture, so the date text depends on the
                // machine's settings.
                element.Add(new XAttribute("startDate", calendarElement.StartDate.ToShortDateString()), new XAttribute("endDate", calendarElement.EndDate.ToShortDateString()));
            }
            element.Add((reportElement.Id as MockReportElementIdentity).Serialize());
            return element;
        }

        public static XElement Serialize(this MockReportElementIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }
            return new XElement(
                "identity",
                new XAttribute("id", identity.Id),
                (identity.ElementType.Id as MockReportElementTypeIdentity).Serialize());
        }

        public static XElement Serialize(this MockReportElementTypeIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }
            // entityType is written as the enum's name, whereas
            // MockReportElementTypeIdentity.ToXml writes the numeric value as baseTypeId.
            return new XElement(
                "type",
                new XAttribute("id", identity.Id),
                new XAttribute("entityType", identity.EntityType));
        }

        public static XElement Serialize(this MockReportElementGroupIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }
            return new XElement("identity", new XAttribute("id", identity.Id));
        }
    }
}
