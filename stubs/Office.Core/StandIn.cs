// Plain in-memory stand-in of the Office shared document objects (custom XML parts, document
// properties, command bars, the ribbon's control and UI handles) that the Excel and Word stand-ins
// hand to the add-ins. Members are public so that late-bound (dynamic) calls of the add-ins find them.
namespace OfficeStandIn
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Xml;
    using Microsoft.Office.Core;

    /// <summary>The custom XML parts of one document.</summary>
    public class XmlPartCollection : CustomXMLParts
    {
        private readonly List<XmlPart> parts = new List<XmlPart>();

        public XmlPartCollection(object application)
        {
            Application = application;
        }

        public dynamic Application { get; }

        public int Count => parts.Count;

        /// <summary>Index is 1-based, as in Office.</summary>
        public CustomXMLPart this[object Index] => parts[Convert.ToInt32(Index) - 1];

        /// <summary>Adds a part with a new id; XML may be empty and be loaded later.</summary>
        public CustomXMLPart Add(string XML = "", object SchemaCollection = null)
        {
            return AddPart(Guid.NewGuid().ToString("B").ToUpperInvariant(), XML);
        }

        /// <summary>Adds a part with a known id (a part read from a file).</summary>
        public XmlPart AddPart(string id, string xml)
        {
            var part = new XmlPart(this, id);
            if (!string.IsNullOrEmpty(xml))
            {
                part.LoadXML(xml);
            }

            parts.Add(part);
            return part;
        }

        public CustomXMLPart SelectByID(string Id)
        {
            return parts.FirstOrDefault(p => string.Equals(p.Id, Id, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator GetEnumerator() => parts.ToList().GetEnumerator();

        internal void Remove(XmlPart part) => parts.Remove(part);
    }

    /// <summary>One custom XML part, held as an XML document.</summary>
    public class XmlPart : CustomXMLPart
    {
        private readonly XmlPartCollection owner;

        internal XmlPart(XmlPartCollection owner, string id)
        {
            this.owner = owner;
            Id = id;
        }

        public XmlDocument Document { get; } = new XmlDocument();

        public dynamic Application => owner.Application;

        public string Id { get; }

        public string XML => Document.DocumentElement == null ? string.Empty : Document.OuterXml;

        public CustomXMLNode DocumentElement => XmlNodeItem.Wrap(this, Document.DocumentElement);

        public bool Load(string FilePath)
        {
            Document.Load(FilePath);
            return true;
        }

        public bool LoadXML(string XML)
        {
            Document.LoadXml(XML);
            return true;
        }

        public CustomXMLNode SelectSingleNode(string XPath) => XmlNodeItem.Wrap(this, Document.SelectSingleNode(XPath));

        public CustomXMLNodes SelectNodes(string XPath) => new XmlNodeItems(this, Document.SelectNodes(XPath).Cast<XmlNode>());

        public void Delete() => owner.Remove(this);
    }

    /// <summary>A node of a custom XML part.</summary>
    public class XmlNodeItem : CustomXMLNode
    {
        private readonly XmlPart part;

        private XmlNodeItem(XmlPart part, XmlNode node)
        {
            this.part = part;
            Node = node;
        }

        public XmlNode Node { get; }

        public dynamic Application => part.Application;

        public CustomXMLNodes Attributes => new XmlNodeItems(part, Node.Attributes?.Cast<XmlNode>() ?? Enumerable.Empty<XmlNode>());

        public string BaseName => Node.LocalName;

        public CustomXMLNodes ChildNodes => new XmlNodeItems(part, Node.ChildNodes.Cast<XmlNode>());

        public string NodeValue
        {
            get => Node.Value;
            set => Node.Value = value;
        }

        public void AppendChildNode(string Name = "", string NamespaceURI = "", MsoCustomXMLNodeType NodeType = MsoCustomXMLNodeType.msoCustomXMLNodeElement, string NodeValue = "")
        {
            XmlDocument document = part.Document;
            switch (NodeType)
            {
                case MsoCustomXMLNodeType.msoCustomXMLNodeAttribute:
                    XmlAttribute attribute = document.CreateAttribute(Name, NamespaceURI ?? string.Empty);
                    attribute.Value = NodeValue;
                    ((XmlElement)Node).Attributes.Append(attribute);
                    break;
                case MsoCustomXMLNodeType.msoCustomXMLNodeText:
                    Node.AppendChild(document.CreateTextNode(NodeValue));
                    break;
                case MsoCustomXMLNodeType.msoCustomXMLNodeCData:
                    Node.AppendChild(document.CreateCDataSection(NodeValue));
                    break;
                case MsoCustomXMLNodeType.msoCustomXMLNodeComment:
                    Node.AppendChild(document.CreateComment(NodeValue));
                    break;
                case MsoCustomXMLNodeType.msoCustomXMLNodeProcessingInstruction:
                    Node.AppendChild(document.CreateProcessingInstruction(Name, NodeValue));
                    break;
                default:
                    XmlElement element = document.CreateElement(Name, NamespaceURI ?? string.Empty);
                    if (!string.IsNullOrEmpty(NodeValue))
                    {
                        element.InnerText = NodeValue;
                    }

                    Node.AppendChild(element);
                    break;
            }
        }

        public void AppendChildSubtree(string XML)
        {
            XmlDocumentFragment fragment = part.Document.CreateDocumentFragment();
            fragment.InnerXml = XML;
            Node.AppendChild(fragment);
        }

        public void RemoveChild(CustomXMLNode Child)
        {
            XmlNode child = ((XmlNodeItem)Child).Node;
            if (child is XmlAttribute attribute)
            {
                ((XmlElement)Node).Attributes.Remove(attribute);
            }
            else
            {
                Node.RemoveChild(child);
            }
        }

        internal static XmlNodeItem Wrap(XmlPart part, XmlNode node) => node == null ? null : new XmlNodeItem(part, node);
    }

    /// <summary>A list of custom XML nodes, taken when it is asked for.</summary>
    public class XmlNodeItems : CustomXMLNodes
    {
        private readonly List<XmlNodeItem> nodes;

        internal XmlNodeItems(XmlPart part, IEnumerable<XmlNode> nodes)
        {
            Application = part.Application;
            this.nodes = nodes.Select(n => XmlNodeItem.Wrap(part, n)).ToList();
        }

        public dynamic Application { get; }

        public int Count => nodes.Count;

        /// <summary>Index is 1-based, as in Office.</summary>
        public CustomXMLNode this[int Index] => nodes[Index - 1];

        public IEnumerator GetEnumerator() => nodes.GetEnumerator();
    }

    /// <summary>The built-in or custom document properties of one document.</summary>
    public class PropertyCollection : DocumentProperties
    {
        private readonly List<Property> properties = new List<Property>();

        public PropertyCollection(object application)
        {
            Application = application;
        }

        public dynamic Application { get; }

        public int Count => properties.Count;

        /// <summary>Index is a name or a 1-based position.</summary>
        public DocumentProperty this[object Index]
        {
            get
            {
                if (Index is string name)
                {
                    Property property = properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (property == null)
                    {
                        // E_FAIL, as Office gives for a property that is not there.
                        throw new COMException("The document has no property named '" + name + "'.", unchecked((int)0x80004005));
                    }

                    return property;
                }

                return properties[Convert.ToInt32(Index) - 1];
            }
        }

        public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
        {
            if (properties.Any(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new COMException("A property named '" + Name + "' already exists.", unchecked((int)0x80004005));
            }

            var property = new Property(this, Name, Type is MsoDocProperties type ? type : TypeOf(Value), Value);
            properties.Add(property);
            return property;
        }

        /// <summary>Sets a property, adding it when missing; null removes it.</summary>
        public void Set(string name, object value)
        {
            Property property = properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            if (value == null)
            {
                property?.Delete();
            }
            else if (property == null)
            {
                Add(name, false, TypeOf(value), value);
            }
            else
            {
                property.Value = value;
            }
        }

        /// <summary>Gets a property's value, or null when missing.</summary>
        public object Get(string name)
        {
            return properties.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        public IEnumerator GetEnumerator() => properties.ToList().GetEnumerator();

        internal void Remove(Property property) => properties.Remove(property);

        public static MsoDocProperties TypeOf(object value)
        {
            switch (value)
            {
                case bool _: return MsoDocProperties.msoPropertyTypeBoolean;
                case DateTime _: return MsoDocProperties.msoPropertyTypeDate;
                case int _: return MsoDocProperties.msoPropertyTypeNumber;
                case double _: return MsoDocProperties.msoPropertyTypeFloat;
                default: return MsoDocProperties.msoPropertyTypeString;
            }
        }
    }

    /// <summary>One document property.</summary>
    public class Property : DocumentProperty
    {
        private readonly PropertyCollection owner;

        internal Property(PropertyCollection owner, string name, MsoDocProperties type, object value)
        {
            this.owner = owner;
            Name = name;
            Type = type;
            Value = value;
        }

        public dynamic Application => owner.Application;

        public string Name { get; set; }

        public dynamic Value { get; set; }

        public MsoDocProperties Type { get; set; }

        public void Delete() => owner.Remove(this);
    }

    /// <summary>
    /// The host's command bars. The stand-in has no built-in menus or controls, so no control is
    /// found and no built-in (Mso) control is visible.
    /// </summary>
    public class CommandBarCollection : CommandBars
    {
        private readonly Dictionary<string, Bar> bars = new Dictionary<string, Bar>(StringComparer.OrdinalIgnoreCase);

        public CommandBarCollection(object application)
        {
            Application = application;
        }

        public dynamic Application { get; }

        public CommandBar this[object Index]
        {
            get
            {
                // An unknown name makes a new, empty bar here and keeps it, where Office raises an
                // error for a command bar that does not exist.
                string name = Convert.ToString(Index);
                if (!bars.TryGetValue(name, out Bar bar))
                {
                    bar = new Bar(this, name);
                    bars.Add(name, bar);
                }

                return bar;
            }
        }

        public bool GetVisibleMso(string idMso) => false;

        public bool GetEnabledMso(string idMso) => false;

        /// <summary>
        /// Nothing runs here, where Office carries out the built-in control's command.
        /// </summary>
        public void ExecuteMso(string idMso)
        {
        }

        public IEnumerator GetEnumerator() => bars.Values.ToList().GetEnumerator();

        /// <summary>A command bar without controls.</summary>
        public class Bar : CommandBar
        {
            private readonly CommandBarCollection owner;

            internal Bar(CommandBarCollection owner, string name)
            {
                this.owner = owner;
                Name = name;
            }

            public dynamic Application => owner.Application;

            public string Name { get; }

            public CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null) => null;
        }
    }

    /// <summary>The control handed to a ribbon callback by the host.</summary>
    public class RibbonControl : IRibbonControl
    {
        /// <summary>
        /// Context is whatever the host passes, null by default; in Office it is the window the
        /// control was used in.
        /// </summary>
        public RibbonControl(string id, string tag = null, object context = null)
        {
            Id = id;
            Tag = tag;
            Context = context;
        }

        public string Id { get; }

        public dynamic Context { get; }

        public string Tag { get; }
    }

    /// <summary>The loaded ribbon handed to the add-in's onLoad callback; invalidations are raised to the host.</summary>
    public class RibbonUI : IRibbonUI
    {
        /// <summary>Raised with the control id, or null for the whole ribbon.</summary>
        public event Action<string> Invalidated;

        /// <summary>
        /// Only the event is raised; Office would call the add-in's get callbacks again, which here
        /// is left to whoever handles the event.
        /// </summary>
        public void Invalidate() => Invalidated?.Invoke(null);

        public void InvalidateControl(string ControlID) => Invalidated?.Invoke(ControlID);
    }
}
