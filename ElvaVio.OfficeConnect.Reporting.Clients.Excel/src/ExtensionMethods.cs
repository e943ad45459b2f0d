/*
 * Helpers for the workbook's custom XML parts and the Excel undo list. A Guid is turned into the
 * braced id form that SelectByID expects, and that form is used to look up a part. ReplaceXml
 * rewrites a part so that it matches an XDocument while keeping the part's document element. It
 * replaces the element's children, syncs its attributes, and then clears the application's undo
 * list.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    internal static class ExtensionMethods
    {
        public static string ToCustomXmlPartId(this Guid value)
        {
            // The "B" format writes the Guid as 32 hex digits with hyphens inside braces.
            return value.ToString("B", CultureInfo.InvariantCulture);
        }

        public static CustomXMLPart GetCustomXmlPart(this CustomXMLParts customXmlParts, Guid customXmlPartId)
        {
            if (customXmlParts == null)
            {
                throw new ArgumentNullException("customXmlParts");
            }

            // Guid.Empty short-circuits to null without querying the collection.
            if (!customXmlPartId.Equals(Guid.Empty))
            {
                return customXmlParts.SelectByID(customXmlPartId.ToCustomXmlPartId());
            }

            return null;
        }

        public static void ReplaceXml(this _CustomXMLPart customXmlPart, XDocument xmlDocument)
        {
            if (customXmlPart == null)
            {
                throw new ArgumentNullException("customXmlPart");
            }

            if (xmlDocument == null)
            {
                throw new ArgumentNullException("xmlDocument");
            }

            // Remove old nodes first.
            foreach (CustomXMLNode node in customXmlPart.DocumentElement.ChildNodes.OfType<CustomXMLNode>().ToList())
            {
                // Children are removed from a snapshot of the collection.
                customXmlPart.DocumentElement.RemoveChild(node);
            }

            // Add new child nodes and elements. Currently only subtrees and simple text nodes are supported
            foreach (XNode node in xmlDocument.Root.Nodes())
            {
                XElement elem = node as XElement;
                if (elem != null)
                {
                    // Elements are appended as serialized XML through ToString, so each whole
                    // subtree, including nested attributes, is copied in one call.
                    customXmlPart.DocumentElement.AppendChildSubtree(node.ToString());
                }
                else
                {
                    // XCData derives from XText, so CDATA sections are also appended as plain text
                    // nodes. Comments and processing instructions match neither branch and are
                    // dropped.
                    XText text = node as XText;
                    if (null != text)
                    {
                        customXmlPart.DocumentElement.AppendChildNode("", "", MsoCustomXMLNodeType.msoCustomXMLNodeText, text.Value);
                    }
                }
            }

            // remove attributes that do not exist anymore and update existing
            List<CustomXMLNode> attToRemove = new List<CustomXMLNode>();
            foreach (CustomXMLNode att in customXmlPart.DocumentElement.Attributes)
            {
                // Attributes are matched by local name, and a string converts to an XName with no
                // namespace, so only un-namespaced root attributes are found here.
                var newValue = xmlDocument.Root.Attribute(att.BaseName);
                if (newValue != null)
                {
                    att.NodeValue = newValue.Value;
                }
                else
                {
                    // Removal is collected first and done in a second loop, so the Attributes
                    // collection is not changed while it is being enumerated.
                    attToRemove.Add(att);
                }
            }

            foreach (CustomXMLNode att in attToRemove)
            {
                customXmlPart.DocumentElement.RemoveChild(att);
            }

            // add new attributes
            var oldAttributeNames = new HashSet<string>(
                customXmlPart.DocumentElement.Attributes.OfType<CustomXMLNode>().Select(n => n.BaseName));
            // The names are gathered after the removals, so only root attributes that the part
            // does not already have are appended.
            foreach (var att in xmlDocument.Root.Attributes().Where(a => !oldAttributeNames.Contains(a.Name.LocalName)))
            {
                customXmlPart.DocumentElement.AppendChildNode(
                    att.Name.LocalName,
                    "",
                    MsoCustomXMLNodeType.msoCustomXMLNodeAttribute,
                    att.Value);
            }

            // The node edits above are followed by clearing the undo list.
            ClearUndo(customXmlPart.Application);
        }

        /// <summary>
        /// The application must not be null. The call is made once all edits are applied, which is
        /// after every node change in ReplaceXml.
        /// </summary>
        public static void ClearUndo(this Excel.Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            // This will clear application's undo list and thereby giving the
            // behavior of other non-undoable API's of the host.
            application.OnUndo(string.Empty, string.Empty);
        }
    }
}
