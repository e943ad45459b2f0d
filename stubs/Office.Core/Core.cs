// Stand-in for the Office shared interop types (Microsoft.Office.Core in office.dll): plain interfaces
// and enums with only the members the add-ins call. Values returned as VARIANT by Office are typed
// dynamic, as the embedded interop types give them to the callers.
namespace Microsoft.Office.Core
{
    using System.Collections;

    public interface _IMsoDispObj
    {
        dynamic Application { get; }
    }

    // Ribbon

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonControl
    {
        string Id { get; }

        string Tag { get; }
    }

    public interface IRibbonUI
    {
        void Invalidate();

        void InvalidateControl(string ControlID);
    }

    // Command bars

    public interface CommandBars : _IMsoDispObj, IEnumerable
    {
        CommandBar this[object Index] { get; }

        bool GetVisibleMso(string idMso);
    }

    public interface CommandBar : _IMsoDispObj
    {
        CommandBarControl FindControl(object Type = null, object Id = null, object Tag = null, object Visible = null, object Recursive = null);
    }

    public interface CommandBarControl : _IMsoDispObj
    {
        bool Enabled { get; set; }
    }

    // Document properties

    public enum MsoDocProperties
    {
        msoPropertyTypeNumber = 1,
        msoPropertyTypeBoolean = 2,
        msoPropertyTypeDate = 3,
        msoPropertyTypeString = 4,
        msoPropertyTypeFloat = 5
    }

    public interface DocumentProperties : _IMsoDispObj, IEnumerable
    {
        DocumentProperty this[object Index] { get; }

        int Count { get; }

        DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null);
    }

    public interface DocumentProperty : _IMsoDispObj
    {
        string Name { get; set; }

        dynamic Value { get; set; }

        MsoDocProperties Type { get; set; }

        void Delete();
    }

    // Custom XML parts

    public enum MsoCustomXMLNodeType
    {
        msoCustomXMLNodeElement = 1,
        msoCustomXMLNodeAttribute = 2,
        msoCustomXMLNodeText = 3,
        msoCustomXMLNodeCData = 4,
        msoCustomXMLNodeProcessingInstruction = 7,
        msoCustomXMLNodeComment = 8,
        msoCustomXMLNodeDocument = 9
    }

    public interface _CustomXMLParts : _IMsoDispObj, IEnumerable
    {
        int Count { get; }

        CustomXMLPart this[object Index] { get; }

        CustomXMLPart Add(string XML = "", object SchemaCollection = null);

        CustomXMLPart SelectByID(string Id);
    }

    public interface CustomXMLParts : _CustomXMLParts
    {
    }

    public interface _CustomXMLPart : _IMsoDispObj
    {
        string Id { get; }

        string XML { get; }

        CustomXMLNode DocumentElement { get; }

        bool Load(string FilePath);

        bool LoadXML(string XML);

        CustomXMLNode SelectSingleNode(string XPath);

        CustomXMLNodes SelectNodes(string XPath);

        void Delete();
    }

    public interface CustomXMLPart : _CustomXMLPart
    {
    }

    public interface CustomXMLNodes : _IMsoDispObj, IEnumerable
    {
        int Count { get; }

        CustomXMLNode this[int Index] { get; }
    }

    public interface CustomXMLNode : _IMsoDispObj
    {
        CustomXMLNodes Attributes { get; }

        string BaseName { get; }

        CustomXMLNodes ChildNodes { get; }

        string NodeValue { get; set; }

        void AppendChildNode(string Name = "", string NamespaceURI = "", MsoCustomXMLNodeType NodeType = MsoCustomXMLNodeType.msoCustomXMLNodeElement, string NodeValue = "");

        void AppendChildSubtree(string XML);

        void RemoveChild(CustomXMLNode Child);
    }

    // Custom task panes

    public enum MsoCTPDockPosition
    {
        msoCTPDockPositionLeft = 0,
        msoCTPDockPositionTop = 1,
        msoCTPDockPositionRight = 2,
        msoCTPDockPositionBottom = 3,
        msoCTPDockPositionFloating = 4
    }

    public enum MsoCTPDockPositionRestrict
    {
        msoCTPDockPositionRestrictNone = 0,
        msoCTPDockPositionRestrictNoChange = 1,
        msoCTPDockPositionRestrictNoHorizontal = 2,
        msoCTPDockPositionRestrictNoVertical = 3
    }

    // Shapes

    public enum MsoShapeType
    {
        /// <summary>
        /// Only msoLinkedOLEObject is declared here, with its Office value of 10; Office's
        /// MsoShapeType has many more members.
        /// </summary>
        msoLinkedOLEObject = 10
    }
}

namespace stdole
{
    using System.Runtime.InteropServices;

    // Stand-in for the OLE automation IUnknown declaration of stdole.dll; only its GUID is read.
    [Guid("00000000-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IUnknown
    {
    }
}
