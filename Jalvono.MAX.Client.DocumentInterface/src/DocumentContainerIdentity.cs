using System.Globalization;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Clients
{
    /// <summary>
    /// Identifies an Office document container (the window a document is shown in) by its window handle.
    /// Equality and the hash code both depend on that handle alone.
    /// </summary>
    public class DocumentContainerIdentity : Identity
    {
        public const string XmlElementName = "documentContainer";
        private const string HandleAttributeName = "handle";

        public DocumentContainerIdentity(int windowHandle)
        {
            WindowHandle = windowHandle;
        }

        public int WindowHandle { get; }

        public override bool Equals(Identity other)
        {
            var containerIdentity = other as DocumentContainerIdentity;
            return containerIdentity != null && containerIdentity.WindowHandle == WindowHandle;
        }

        protected override int GetHashCodeInternal()
        {
            return WindowHandle;
        }

        public override XElement ToXml()
        {
            return new XElement(XmlElementName, new XAttribute(HandleAttributeName, WindowHandle));
        }

        public override string ToString()
        {
            return WindowHandle.ToString(CultureInfo.InvariantCulture);
        }
    }
}
