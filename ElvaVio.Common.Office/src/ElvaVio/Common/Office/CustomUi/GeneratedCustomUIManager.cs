/*
 * Builds the customUI ribbon XML for an Office add-in from the subclass's commands, ribbon tabs
 * and context menus, and keeps the loaded ribbon so that controls can be refreshed later.
 * GetCustomUI first registers every control, nested ones included, in Controls. It then serializes
 * the manager itself, and XmlSerializer calls WriteXml, which lets each control write its own
 * attributes and children. The written onLoad attribute makes Office call
 * InitialRibbonLoadHandler, which stores the IRibbonUI; the invalidation methods reach the ribbon
 * only after that call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ElvaVio.Common.Office.Excel;
using Microsoft.Office.Core;
namespace ElvaVio.Common.Office.CustomUi
{
    [XmlRoot("customUI", Namespace = "http://schemas.microsoft.com/office/2009/07/customui")]
    [ComVisible(true)]
    public abstract class GeneratedCustomUIManager : CustomUiManager, IXmlSerializable
    {
        /// <summary>
        /// Null until InitialRibbonLoadHandler stores it, and it is set nowhere else.
        /// </summary>
        private IRibbonUI ribbonUI;

        /// <summary>
        /// Each call adds only ids not yet in Controls, so a duplicate id keeps its first control.
        /// The traversal recurses into Children.
        /// </summary>
        public override string GetCustomUI(string RibbonID)
        {
            // A null sequence is skipped, whether it is a top-level collection or a control's
            // Children, so nesting of any depth ends up in Controls.
            void AddControls(IEnumerable<GeneratedOfficeControl> controls)
            {
                if (controls == null)
                {
                    return;
                }

                foreach(var officeControl in controls)
                {
                    if (!Controls.Contains(officeControl.Id))
                    {
                        Controls.Add(officeControl);
                    }
                    
                    // Children are traversed even when the parent's id was already registered.
                    AddControls(officeControl.Children);
                }
            }
            
            // The call order decides which control wins a duplicate id: tabs first, then context
            // menus, then commands.
            AddControls(RibbonTabs);
            AddControls(ContextMenuItems);
            AddControls(Commands);
            
            // Serialization goes through this class's IXmlSerializable.WriteXml, so the XmlRoot
            // gives the customUI root element.
            var serializer = new XmlSerializer(typeof(GeneratedCustomUIManager));
            using (var writer = new Utf8StringWriter())
            {
                serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }

        public abstract IEnumerable<CommandControl> Commands { get; }
        
        /// <summary>
        /// RibbonTabs and ContextMenuItems must not return null, because WriteXml calls Any() on
        /// them, while Commands is checked with IsNullOrEmpty. All three are enumerated several
        /// times, so they should yield the same controls on each enumeration.
        /// </summary>
        public abstract IEnumerable<RibbonTab> RibbonTabs { get; }
        
        public abstract IEnumerable<ContextMenu> ContextMenuItems { get; }

        /// <summary>
        /// The name must match the onLoad attribute written in WriteXml. The stored ribbon is
        /// needed for invalidation.
        /// </summary>
        public void InitialRibbonLoadHandler(IRibbonUI ribbonUI)
        {
            this.ribbonUI = ribbonUI ?? throw new ArgumentNullException(nameof(ribbonUI));
            InternalRibbonLoadHandler(ribbonUI);
        }

        /// <summary>
        /// Runs after ribbonUI is stored, so an override can already invalidate controls.
        /// </summary>
        protected virtual void InternalRibbonLoadHandler(IRibbonUI ribbonUI)
        {
        }
        
        public void InvalidateControl(string controlId)
        {
            if (string.IsNullOrEmpty(controlId))
            {
                throw new ArgumentException("Value can't be null or empty", nameof(controlId));
            }

            // Before onLoad, ribbonUI is null and invalidation does nothing. COM E_FAIL is logged
            // instead of thrown.
            try
            {
                ribbonUI?.InvalidateControl(controlId);
            }
            catch (COMException ex) when (ex.HResult == ExcelConstants.EFailErrorCode)
            {
                Logger.LogException(ex);
            }
        }

        public void InvalidateAllControls()
        {
            try
            {
                ribbonUI?.Invalidate();
            }
            catch (COMException ex) when (ex.HResult == ExcelConstants.EFailErrorCode)
            {
                Logger.LogException(ex);
            }
        }

        #region IXmlSerializable members

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Serialization only goes one way, and deserializing this manager throws.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// XmlSerializer calls this after writing the customUI start element, so only attributes
        /// and content are written here, and the serializer closes the root.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Uses the 2009 customUI namespace, which allows the commands and contextMenus
            // elements.
            writer.WriteAttributeString("xmlns", "http://schemas.microsoft.com/office/2009/07/customui");
            // The value must stay identical to the public InitialRibbonLoadHandler method name, or
            // Office cannot deliver the ribbon and invalidation never takes effect.
            writer.WriteAttributeString("onLoad", "InitialRibbonLoadHandler");

            // Order matters: the customUI schema expects commands, then ribbon, then contextMenus.
            if (!Commands.IsNullOrEmpty())
            {
                writer.WriteStartElement("commands");
                
                foreach (var command in Commands)
                {
                    // The element name comes from the control, and the control's WriteXml adds its
                    // attributes and children. The element is closed here, so a control must not
                    // close its own element.
                    writer.WriteStartElement(command.ControlTypeName);
                    command.WriteXml(writer);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            if (RibbonTabs.Any())
            {
                // Tabs are nested inside ribbon, so the two end elements after the loop close tabs
                // first and then ribbon.
                writer.WriteStartElement("ribbon");
                writer.WriteStartElement("tabs");
                foreach (var ribbonTab in RibbonTabs)
                {
                    writer.WriteStartElement(ribbonTab.ControlTypeName);
                    ribbonTab.WriteXml(writer);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            if (ContextMenuItems.Any())
            {
                writer.WriteStartElement("contextMenus");
                foreach (var contextMenu in ContextMenuItems)
                {
                    writer.WriteStartElement(contextMenu.ControlTypeName);
                    contextMenu.WriteXml(writer);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        #endregion
        
        /// <summary>
        /// Makes the XML declaration report UTF-8 instead of the UTF-16 a StringWriter would
        /// report.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }

            public Utf8StringWriter()
                : base(CultureInfo.InvariantCulture)
            {
                
            }
        }
    }
}
