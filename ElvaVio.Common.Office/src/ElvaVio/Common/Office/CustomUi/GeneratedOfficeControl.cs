/*
 * Writes a control as the attributes and child elements of a ribbon custom UI element through
 * IXmlSerializable. The caller opens the element named by ControlTypeName. WriteXml then emits
 * attributes and finally recurses into Children, opening and closing one element per child. For
 * label, screentip and supertip, a set delegate wins over static text. A delegate or Bitmap is
 * emitted as a fixed callback name rather than as a value. Subclasses override WriteXml to add
 * their own attributes first and then call the base, because XmlWriter accepts no attribute once
 * child content has started.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.Common.Office.CustomUi
{
    public abstract class GeneratedOfficeControl : OfficeControl, IXmlSerializable
    {
        /// <summary>
        /// Element name the parent passes to WriteStartElement when it writes this control as a
        /// child.
        /// </summary>
        public abstract string ControlTypeName { get; }

        /// <summary>
        /// When overridden to return true, Id is written as idMso instead of id.
        /// </summary>
        protected virtual bool UseIdMsoAttribute => false;

        public string ImageMso { get; protected set; }

        public string KeyTip { get; set; }

        public string Size { get; set; }

        public string InsertBeforeMso { get; protected set; }

        public string InsertAfterMso { get; protected set; }

        /// <summary>
        /// Controls nested inside this one. Null or empty writes no child elements, and each
        /// child's WriteXml recurses the same way, so the written depth follows this tree.
        /// </summary>
        public IEnumerable<GeneratedOfficeControl> Children { get; set; } 

        protected GeneratedOfficeControl(string id) : base(id)
        {
        }

        protected GeneratedOfficeControl(string id, string label) : base(id, label)
        {
        }

        protected GeneratedOfficeControl(string id, string label, string screenTip) : base(id, label, screenTip)
        {
        }

        protected GeneratedOfficeControl(string id, string label, string screenTip, string superTip) : base(id, label, screenTip, superTip)
        {
        }

        protected GeneratedOfficeControl(string id, string label, string screenTip, string superTip, Bitmap image) : base(id, label, screenTip, superTip, image)
        {
        }

        /// <summary>
        /// No schema is provided, which IXmlSerializable allows by returning null.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reading does nothing; the type is only written out.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new System.ArgumentNullException(nameof(writer));

            if (UseIdMsoAttribute)
            {
                writer.WriteAttributeString(CustomUIConstants.IdMsoAttributeId, Id);
            }
            else
            {
                writer.WriteAttributeString(CustomUIConstants.IdAttributeId, Id);
            }

            if (!string.IsNullOrEmpty(ImageMso))
            {
                writer.WriteAttributeString(CustomUIConstants.ImageMsoId, ImageMso);
            }

            // A dynamic label takes precedence. For example, Label "Run" plus a GetLabel delegate
            // yields only getLabel="GetLabel", and "Run" is not written.
            if (GetLabel != null)
            {
                writer.WriteAttributeString(CustomUIConstants.GetLabelId, CustomUIConstants.GetLabelDelegateValue);
            }
            else if (!string.IsNullOrEmpty(Label))
            {
                writer.WriteAttributeString(CustomUIConstants.LabelId, Label);
            }

            // Same precedence as the label: a GetScreenTip delegate suppresses the static
            // screentip text.
            if (GetScreenTip != null)
            {
                writer.WriteAttributeString(CustomUIConstants.GetScreentipId, CustomUIConstants.GetScreentipDelegateValue);
            }
            else if (!string.IsNullOrEmpty(ScreenTip))
            {
                writer.WriteAttributeString(CustomUIConstants.ScreentipId, ScreenTip);
            }

            if (GetSuperTip != null)
            {
                writer.WriteAttributeString(CustomUIConstants.GetSupertipId, CustomUIConstants.GetSupertipDelegateValue);
            }
            else if (!string.IsNullOrEmpty(SuperTip))
            {
                writer.WriteAttributeString(CustomUIConstants.SupertipId, SuperTip);
            }

            // A Bitmap can't go in an attribute, so its presence only emits getImage naming the
            // GetImage callback, and the host fetches the image through it.
            if (Image != null)
            {
                writer.WriteAttributeString(CustomUIConstants.GetImageId, CustomUIConstants.GetImageDelegateValue);
            }

            if (!string.IsNullOrEmpty(InsertAfterMso))
            {
                writer.WriteAttributeString(CustomUIConstants.InsertAfterMsoId, InsertAfterMso);
            }

            if (!string.IsNullOrEmpty(InsertBeforeMso))
            {
                writer.WriteAttributeString(CustomUIConstants.InsertBeforeMsoId, InsertBeforeMso);
            }

            if (!string.IsNullOrEmpty(Tag))
            {
                writer.WriteAttributeString(CustomUIConstants.TagId, Tag);
            }

            if (!string.IsNullOrEmpty(Size))
            {
                writer.WriteAttributeString(CustomUIConstants.SizeId, Size);
            }

            if (!string.IsNullOrEmpty(KeyTip))
            {
                writer.WriteAttributeString(CustomUIConstants.KeytipId, KeyTip);
            }

            // Enabled and visible state are written only as callbacks. With a null delegate
            // nothing is written, and the host keeps its default.
            if (IsEnabled != null)
            {
                writer.WriteAttributeString(CustomUIConstants.GetEnabledId, CustomUIConstants.GetEnabledDelegateValue);
            }

            if (IsVisible != null)
            {
                writer.WriteAttributeString(CustomUIConstants.GetVisibleId, CustomUIConstants.GetVisibleDelegateValue);
            }

            // Children come after every attribute, because once a child element starts, no
            // attribute can be added to this element.
            if (Children != null)
            {
                foreach (var item in Children)
                {
                    // The parent opens and closes each child's element, and the child's WriteXml
                    // only fills in its attributes and its own children.
                    writer.WriteStartElement(item.ControlTypeName);
                    item.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
        }
    }
}
