/*
 * Parses a WordprocessingML string into an XDocument that the object keeps, and returns it as
 * text, either whole or only its body. RemoveRSIDs edits that document in place: it first deletes
 * every w:rsid element, then every attribute anywhere whose local name starts with "rsid". Dispose
 * drops the document, after which the members that read it throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Briterel.Crossfire.WordDesigner
{
    public class XmlTransform : IDisposable
    {
        XNamespace wNs = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        private XDocument xDoc;


        public XmlTransform(string strXml)
        {
            xDoc = XDocument.Parse(strXml);
        }


        public void Dispose()
        {
            xDoc = null;
        }

        public string OuterXml
        {
            get
            {
                return xDoc.Root.ToString();
            }
        }


        public string BodyXml
        {
            get
            {
                // Only the first w:body in document order is used; an empty string means none was
                // found.
                var bodyNode = xDoc.Descendants(wNs + "body").FirstOrDefault();

                if (bodyNode == null)
                {
                    return string.Empty;
                }
                else
                {
                    return bodyNode.ToString();
                }
            }
        }


        public void RemoveRSIDs()
        {
            // ToList snapshots the matches, so removing nodes does not change the sequence being
            // walked.
            var rsidNodes = xDoc.Descendants(wNs + "rsid").ToList();

            for (int i1 = rsidNodes.Count - 1; i1 >= 0; i1--)
            {
                var node = rsidNodes[i1];
                node.Remove();
            }


            // Matching is by local name only, in any namespace, and is case-sensitive.
            RemoveRSIDsRecursive(xDoc.Root);
        }


        private void RemoveRSIDsRecursive(XElement element)
        {
            if (element.HasElements)
            {
                var elements = element.Elements().ToList();
                // Children are handled before this element's own attributes.
                for (int i1 = elements.Count - 1; i1 >= 0; i1--)
                {
                    var child = elements[i1];
                    RemoveRSIDsRecursive(child);
                }
            }

            if (element.HasAttributes)
            {
                var attrs = element.Attributes().ToList();
                for (int i1 = attrs.Count - 1; i1 >= 0; i1--)
                {
                    var attr = attrs[i1];

                    if (attr.Name.LocalName.StartsWith("rsid"))
                    {
                        attr.Remove();
                    }
                }
            }
        }



    }
}
