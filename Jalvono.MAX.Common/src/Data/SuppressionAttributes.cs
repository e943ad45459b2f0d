/*
 * Holds the suppression settings for a query: drill-down suppression type, boolean flags, and
 * tri-state AttributeValueType values for rounding, mapped accounts, nulls and zeros. Merge folds
 * the settings of a later stage into this instance. The static helpers inspect the settings
 * carried by a NuggetFolioCache. HasQueryAttributes reports whether anything differs from a fresh
 * default, which makes the property initializers part of that rule. XML reading and writing match
 * children by element name.
 */
using ElvaVio.Common;
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

#nullable enable

namespace Jalvono.MAX.Common.Data
{
    /// <summary>
    /// Holds all of the possible suppression attributes.  Should allow access from within the OfficeConnect dll.
    /// </summary>
    [Serializable]
    public class SuppressionAttributes : ICloneable, IXmlSerializable
    {
        #region constants

        /// <summary>
        /// Wrapper name used by the one-argument WriteXml; ReadXml accepts a wrapper of any name.
        /// </summary>
        private const string XmlElementName = "SuppressionAttributes";
        private const string UseFolioDrillDownSettingsElementName = "UseFolioDrillDownSettings";
        private const string DrillDownElementName = "SuppressedDrillDownQueryType";
        private const string RowsOverrideColsElementName = "RowsOverrideCols";
        private const string ManualOverrideElementName = "ManualOverride";
        private const string SuppressRoundingElementName = "SuppressRounding";
        private const string UseMappedAccountInfoElementName = "UseMappedAccountInfo";
        private const string SuppressIfNullElementName = "SuppressIfNull";
        private const string SuppressIfZeroElementName = "SuppressIfZero";

        #endregion


        #region Fields

        #endregion
        #region Properties

        /// <summary>
        /// The defaults here (true, None, true, false, and the enum defaults) are what
        /// HasQueryAttributes compares against, so changing one changes its result.
        /// </summary>
        public bool UseFolioDrillDownSettings { get; set; } = true;
        public DrillDownSuppressionTypes SuppressedDrillDownQueryType { get; set; } = DrillDownSuppressionTypes.None;
        /// <summary>
        /// Private setter: only the copy constructor, Merge and ReadXml change it.
        /// </summary>
        public bool RowsOverrideCols { get; private set; } = true;
        public bool ManualOverride { get; set; }
        public AttributeValueType SuppressRounding { get; set; }
        public AttributeValueType UseMappedAccountInfo { get; set; }
        public AttributeValueType SuppressIfNull { get; set; }
        public AttributeValueType SuppressIfZero { get; set; }
        #endregion


        public SuppressionAttributes() { }

        //should only be used internally (as constructors are not supported by interfaces)
        private SuppressionAttributes(SuppressionAttributes sa)
        {
            // A null source leaves every property at its default.
            if (sa != null)
            {
                UseFolioDrillDownSettings = sa.UseFolioDrillDownSettings;
                SuppressedDrillDownQueryType = sa.SuppressedDrillDownQueryType;
                RowsOverrideCols = sa.RowsOverrideCols;
                SuppressRounding = sa.SuppressRounding;
                ManualOverride = sa.ManualOverride;
                UseMappedAccountInfo = sa.UseMappedAccountInfo;
                SuppressIfZero = sa.SuppressIfZero;
                SuppressIfNull = sa.SuppressIfNull;
            }
        }

        /// <summary>
        /// Setting an explicit drill-down type turns folio drill-down settings off, the same
        /// pairing Merge applies.
        /// </summary>
        public SuppressionAttributes(DrillDownSuppressionTypes type)
        {
            SuppressedDrillDownQueryType = type;
            UseFolioDrillDownSettings = false;
        }

        // The intersection of suppression attributes at two stages of the query forming process.
        public void Merge(SuppressionAttributes? sa)
        {
            // Null input changes nothing. Otherwise RowsOverrideCols is always taken from the
            // incoming side. ManualOverride is ORed, so once true it stays true. The tri-state
            // values are copied only when defined.
            if (sa == null)
                return;

            // An incoming drill-down type takes priority, and in that case the incoming
            // SuppressRounding is ignored even if defined. For example, with type X and rounding
            // Yes, this instance gets type X and keeps its old rounding.
            if (sa.SuppressedDrillDownQueryType != DrillDownSuppressionTypes.None)
            {
                UseFolioDrillDownSettings = false;
                SuppressedDrillDownQueryType = sa.SuppressedDrillDownQueryType;
            }
            else if (sa.SuppressRounding != AttributeValueType.Undefined)
            {
                SuppressRounding = sa.SuppressRounding;
            }
            ManualOverride |= sa.ManualOverride;

            // Undefined on the incoming side keeps the current value, so an unset stage never
            // wipes out an earlier choice.
            if (sa.UseMappedAccountInfo != AttributeValueType.Undefined)
            {
                UseMappedAccountInfo = sa.UseMappedAccountInfo;
            }

            if (sa.SuppressIfNull != AttributeValueType.Undefined)
            {
                SuppressIfNull = sa.SuppressIfNull;
            }
            if (sa.SuppressIfZero != AttributeValueType.Undefined)
            {
                SuppressIfZero = sa.SuppressIfZero;
            }

            //Rows override Col start true, evaluate at end of merging
            RowsOverrideCols = sa.RowsOverrideCols;
        }

        /// <summary>
        /// True only for a NuggetFolioCache with non-null attributes whose type is not None; null
        /// and every other object give false.
        /// </summary>
        public static bool HasDrilldownSuppressionAttribute(object data)
        {
            if (data is NuggetFolioCache nfc &&
                nfc.MySuppressionAttributes != null &&
                nfc.MySuppressionAttributes.SuppressedDrillDownQueryType != DrillDownSuppressionTypes.None)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only an explicit Yes counts; Undefined and other values do not make a row hideable.
        /// </summary>
        public static bool HasDisplaySuppressionAttributes(object data)
        {
            // Null or any object that is not a NuggetFolioCache, or a cache without attributes,
            // gives false.
            if (data is NuggetFolioCache nfc &&
                nfc.MySuppressionAttributes != null)
            {
                if (nfc.MySuppressionAttributes.SuppressIfNull == AttributeValueType.Yes ||
                    nfc.MySuppressionAttributes.SuppressIfZero == AttributeValueType.Yes)
                {
                    return true;
                }
            }

            return false;
        }

        // A bit crude, we check each field vs the default.  Can we be lazier?
        public bool HasQueryAttributes()
        {
            // True when any of the eight properties differs from a new default instance. For
            // example, ManualOverride set to true gives true, and so does any instance built with
            // the drill-down type constructor, since it clears UseFolioDrillDownSettings.
            bool returnValue = false;
            SuppressionAttributes myDefaultSa = new SuppressionAttributes();

            if (ManualOverride.Equals(myDefaultSa.ManualOverride) &&
                RowsOverrideCols.Equals(myDefaultSa.RowsOverrideCols) &&
                SuppressedDrillDownQueryType.Equals(myDefaultSa.SuppressedDrillDownQueryType) &&
                SuppressIfNull.Equals(myDefaultSa.SuppressIfNull) &&
                SuppressIfZero.Equals(myDefaultSa.SuppressIfZero) &&
                SuppressRounding.Equals(myDefaultSa.SuppressRounding) &&
                UseFolioDrillDownSettings.Equals(myDefaultSa.UseFolioDrillDownSettings) &&
                UseMappedAccountInfo.Equals(myDefaultSa.UseMappedAccountInfo))
            {
                returnValue = false;
            }
            else
            {
                returnValue = true;
            }

            return returnValue;
        }

        #region Equals

        /// <summary>
        /// Compares all eight properties; a null or non-SuppressionAttributes argument gives false.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (!(obj is SuppressionAttributes sa))
            {
                return false;
            }

            if (UseFolioDrillDownSettings != sa.UseFolioDrillDownSettings)
            {
                return false;
            }

            if (SuppressedDrillDownQueryType != sa.SuppressedDrillDownQueryType)
            {
                return false;
            }

            if (ManualOverride != sa.ManualOverride)
            {
                return false;
            }

            if (RowsOverrideCols != sa.RowsOverrideCols)
            {
                return false;
            }

            if (SuppressRounding != sa.SuppressRounding)
            {
                return false;
            }

            if (UseMappedAccountInfo != sa.UseMappedAccountInfo)
            {
                return false;
            }

            if (SuppressIfNull != sa.SuppressIfNull)
            {
                return false;
            }

            if (SuppressIfZero != sa.SuppressIfZero)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode() => base.GetHashCode();

        #endregion

        /// <summary>
        /// Passes this to the private copy constructor, so all eight properties are copied.
        /// </summary>
        public object Clone() => new SuppressionAttributes(this);

        #region IXmlSerializable Implementation

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Properties with no element in the XML keep their current values; on a new instance a
        /// document lacking RowsOverrideCols leaves it true.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // Returns from an attribute to its owning element so the empty check applies to the
            // element.
            reader.MoveToElement();

            //If it is an Empty element, return immediately
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement(); // read past the "SuppressionAttributes" element

            //First check the element type.  If it is not an element,
            //then the attribute does not exist and we're done.
            reader.MoveToContent();
            // None means the input ended, which stops the loop at end of stream.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case UseFolioDrillDownSettingsElementName:
                            UseFolioDrillDownSettings = reader.GetElementValue<bool>();
                            break;
                        case DrillDownElementName:
                            SuppressedDrillDownQueryType = reader.GetElementValue<DrillDownSuppressionTypes>();
                            break;
                        case RowsOverrideColsElementName:
                            RowsOverrideCols = reader.GetElementValue<bool>();
                            break;
                        case ManualOverrideElementName:
                            ManualOverride = reader.GetElementValue<bool>();
                            break;
                        case SuppressRoundingElementName:
                            SuppressRounding = reader.GetElementValue<AttributeValueType>();
                            break;
                        case UseMappedAccountInfoElementName:
                            UseMappedAccountInfo = reader.GetElementValue<AttributeValueType>();
                            break;
                        case SuppressIfNullElementName:
                            SuppressIfNull = reader.GetElementValue<AttributeValueType>();
                            break;
                        case SuppressIfZeroElementName:
                            SuppressIfZero = reader.GetElementValue<AttributeValueType>();
                            break;
                        // Unknown elements are skipped whole, so their content is never read as a
                        // property.
                        default:
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    reader.Skip(); //has whitespace or something
                }
                reader.MoveToContent();
            }
            reader.ReadEndElement(); // read past the "SuppressionAttributes" element
        }

        /// <summary>
        /// Unlike NuggetInfo, this class writes its own wrapper element.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            WriteXml(writer, XmlElementName);
        }

        /// <summary>
        /// Lets a containing type choose the wrapper name; a null or empty name is rejected before
        /// anything is written.
        /// </summary>
        public void WriteXml(XmlWriter writer, string elementName)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            if (string.IsNullOrEmpty(elementName))
                throw new ArgumentException("Value can't be null or empty.", nameof(elementName));

            writer.WriteStartElement(elementName);

            // XmlConvert writes booleans as lowercase "true" or "false".
            writer.WriteElementString(UseFolioDrillDownSettingsElementName, XmlConvert.ToString(UseFolioDrillDownSettings));
            writer.WriteEnumStringElement(DrillDownElementName, SuppressedDrillDownQueryType);
            writer.WriteElementString(RowsOverrideColsElementName, XmlConvert.ToString(RowsOverrideCols));
            writer.WriteElementString(ManualOverrideElementName, XmlConvert.ToString(ManualOverride));
            writer.WriteEnumStringElement(SuppressRoundingElementName, SuppressRounding);
            writer.WriteEnumStringElement(UseMappedAccountInfoElementName, UseMappedAccountInfo);
            writer.WriteEnumStringElement(SuppressIfNullElementName, SuppressIfNull);
            writer.WriteEnumStringElement(SuppressIfZeroElementName, SuppressIfZero);

            writer.WriteEndElement();
        }
        #endregion
    }
}
