namespace ElvaVio.Planning.Client
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using ElvaVio.Common;
    using static System.FormattableString;

    #region Time Calendar

    /// <summary>
    /// Represents a stratum
    /// </summary> 
    [DebuggerDisplay("Name: {Name}")]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class Stratum : IXmlSerializable
    {
        /// <summary>
        /// The stratum element name.
        /// </summary>
        public const string XmlElementName = "stratum";

        /// <summary>
        /// The name of the is default attribute name.
        /// </summary>
        private const string IsDefaultAttributeName = "isDefault";

        /// <summary>
        /// The in use attribute name.
        /// </summary>
        private const string InUseAttributeName = "inUse";

        #region Properties

        /// <summary>
        /// Gets/Sets the code for the stratum
        /// </summary>
        public string Code { get; internal set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the short name.
        /// </summary>
        /// <value>The short name.</value>
        public string ShortName { get; internal set; }

        /// <summary>
        /// Gets/Sets the Id of the stratum
        /// </summary>
        public string Id { get; internal set; }

        /// <summary>
        /// Gets/Sets if the stratum is the default
        /// </summary>
        public bool IsDefault { get; internal set; }

        /// <summary>
        /// Gets/Sets if the stratum is in use
        /// </summary>
        public bool InUse { get; private set; }

        /// <summary>
        /// Gets any child stratum.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "This builds the path to access the child object and is valid")]
        public Stratum ChildStratum { get; internal set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Reads the XML.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if the reader parameter is null</exception>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Position on the stratum element itself so the attribute reads below come from it and
            // not from whitespace or a declaration before it.
            reader.MoveToContent();
            this.Code = reader.GetAttribute("code");
            this.Id = reader.GetAttribute("id");
            this.Name = reader.GetAttribute("label");
            this.ShortName = reader.GetAttribute("shortName");
            // A missing inUse attribute reads as false, which matches the writer: it only emits
            // the attribute when the value is true.
            InUse = reader.GetAttributeValue<bool>(InUseAttributeName, false);
            IsDefault = reader.GetAttributeValue<bool>(IsDefaultAttributeName, false);

            // An empty element has no end tag, so the start tag is only consumed when there is
            // content to step into.
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();

                // Only one nested stratum is read, so the strata form a chain rather than a list.
                // The child's ReadXml leaves the reader just past the child's end tag.
                if (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == XmlElementName)
                {
                    this.ChildStratum = new Stratum();
                    this.ChildStratum.ReadXml(reader);
                    reader.MoveToContent();
                }
            }

            // Moves past the closing tag, or past the empty element, so that a caller looping over
            // siblings starts on the next node.
            reader.Read();
        }

        /// <summary>
        /// Returns the Xml Elements and Attributes the current object represents.
        /// </summary>
        /// <returns>The Xml Elements and Attributes the current object represents.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Operation not a property")]
        internal XObject[] ToXmlContent()
        {
            // Null entries stand for attributes that are left out. Attributes are listed before
            // the child element, so any consumer must emit them in that order. XAttribute throws
            // on a null value, so Code, Name, ShortName and Id must be set before writing.
            return new XObject[]
            {
                new XAttribute("code", this.Code),
                new XAttribute("label", this.Name),
                new XAttribute("shortName", this.ShortName),
                new XAttribute("id", this.Id),
                InUse ? new XAttribute(InUseAttributeName, 1) : null,
                IsDefault ? new XAttribute(IsDefaultAttributeName, 1) : null,
                this.ChildStratum == null ? null : new XElement(XmlElementName, this.ChildStratum.ToXmlContent())
            };
        }

        /// <summary>
        /// Generates an XML fragment for this object
        /// </summary>
        /// <param name="writer">The writer</param>
        /// <exception cref="System.ArgumentNullException">Thrown if the writer parameter is null.</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Parameter checked")]
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Writes attributes and the child only. The caller has already opened the stratum
            // element.
            writer.Write(this.ToXmlContent());
        }

        /// <summary>
        /// We don't actually use this XSD schema but the following method is required
        /// for the IXmlSerializable interface hence returning null.
        /// </summary>
        /// <seealso ref="http://msdn2.microsoft.com/en-us/library/system.xml.serialization.ixmlserializable.aspx"/>
        /// <returns>Null, since we don't actually use this.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Interface requirement.")]
        public XmlSchema GetSchema()
        {
            return null;
        }

        #endregion Methods
    }

    /// <summary>
    /// Base class for representing time periods.
    /// </summary>
    /// <seealso cref="ElvaVio.Planning.Client.IEntity" />
    [DebuggerDisplay("Name: {Name}")]
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class Period : IEntity, IXmlSerializable
    {
        /// <summary>
        /// The period element name.
        /// </summary>
        public const string XmlElementName = "period";

        /// <summary>
        /// The stratum identifier.
        /// </summary>
        private const string StratumIdAttributeName = "stratumId";

        /// <summary>
        /// The report planning sheet time identifier attribute.
        /// </summary>
        private const string LegacyReportTimeIdAttributeName = "legacyReportTimeId";

        /// <summary>
        /// The sheet time identifier attribute.
        /// </summary>
        private const string LegacySheetTimeIdAttributeName = "legacySheetTimeId";

        /// <summary>
        /// The time slot attribute.
        /// </summary>
        private const string TimeslotAttributeName = "timeslot";

        /// <summary>
        /// The encoded time period attribute.
        /// </summary>
        private const string EncodedTimePeriodAttributeName = "encodedTimePeriod";

        /// <summary>
        /// The start date attribute name.
        /// </summary>
        private const string StartDateAttributeName = "start";

        /// <summary>
        /// The end date attribute name.
        /// </summary>
        private const string EndDateAttributeName = "end";

        /// <summary>
        /// The date time format.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-dd";

        #region Properties

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public string Id { get; internal set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the short name.
        /// </summary>
        /// <value>The short name.</value>
        public string ShortName { get; internal set; }

        /// <summary>
        /// Gets the start date.
        /// </summary>
        /// <value>The start date.</value>
        public DateTime StartDate { get; internal set; }

        /// <summary>
        /// Gets the end date.
        /// </summary>
        /// <value>The end date.</value>
        public DateTime EndDate { get; internal set; }

        /// <summary>
        /// Gets the code for a particular period.
        /// </summary>
        public string Code { get; internal set; }

        /// <summary>
        /// Gets the stratum id.
        /// </summary>
        /// <value>The stratum id.</value>
        public string StratumId { get; internal set; }

        /// <summary>
        /// Gets the encoded time period.
        /// </summary>
        /// <value>The encoded time period.</value>
        public string EncodedTimePeriod { get; internal set; }

        /// <summary>
        /// Gets or sets legacy time identifier.
        /// </summary>
        /// <value>The legacy report time identifier.</value>
        public string LegacyTimeId { get; internal set; }

        /// <summary>
        /// Gets or sets the legacy sheet time identifier.
        /// </summary>
        /// <value>The legacy sheet time identifier.</value>
        /// <remarks>
        /// <para>Field is only populated if the periods have top and sub-sheets for the same period.</para>
        /// </remarks>
        public string LegacySheetTimeId { get; internal set; }

        /// <summary>
        /// Gets the custom unique name for a period, e.g. 'January 2011 [Period]'.
        /// </summary>
        /// <value>The custom unique name of the period.</value>
        public string UniqueName
        {
            get
            {
                return this.Name;
            }
        }

        #endregion Properties

        /// <summary>
        /// We don't actually use this XSD schema but the following method is required
        /// for the IXmlSerializable interface hence returning null.
        /// </summary>
        /// <seealso ref="http://msdn2.microsoft.com/en-us/library/system.xml.serialization.ixmlserializable.aspx"/>
        /// <returns>Null, since we don't actually use this.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The reader.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Checked")]
        public virtual void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            reader.MoveToContent();
            this.Code = reader.GetAttribute("code");
            this.Name = reader.GetAttribute("label");
            this.ShortName = reader.GetAttribute("shortName");
            this.StratumId = reader.GetAttribute(StratumIdAttributeName);
            // A missing timeslot reads as 0, not as the -1 property default. A period read without
            // the attribute is therefore written back with timeslot="0".
            this.Timeslot = reader.GetAttributeValue<int>(TimeslotAttributeName, 0);
            this.EncodedTimePeriod = reader.GetAttribute(EncodedTimePeriodAttributeName);
            this.Id = reader.GetAttribute("id");
            this.StartDate = reader.GetAttributeValue<DateTime>(StartDateAttributeName);
            this.EndDate = reader.GetAttributeValue<DateTime>(EndDateAttributeName);
            // A missing legacy report id is stored as "0", and the writer omits "0". Absence
            // therefore survives a read and write cycle.
            this.LegacyTimeId = reader.GetAttribute(LegacyReportTimeIdAttributeName) ?? "0";
            this.LegacySheetTimeId = reader.GetAttribute(LegacySheetTimeIdAttributeName);

            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement();

                // Unlike Stratum, a period can hold any number of nested periods. Each child's
                // ReadXml leaves the reader past its own end tag, so the loop resumes at the next
                // sibling.
                while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == XmlElementName)
                {
                    var period = new Period();
                    period.ReadXml(reader);
                    this.Periods.Add(period);
                }
            }

            // Consumes this period's end tag, or the empty element itself, so the caller's loop
            // advances.
            reader.Read();
        }

        /// <summary>
        /// Returns the Xml Elements and Attributes the current object represents.
        /// </summary>
        /// <returns>The Xml Elements and Attributes the current object represents.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Returns a list of Xml Elements.")]
        internal XObject[] ToXmlContent()
        {
            // Timeslot -1 (the property default) means unset and is omitted, while 0 is written.
            // Dates are written date-only, so a StartDate of 2011-01-31 15:00 is sent as
            // "2011-01-31" and the time part is lost. Child periods are written recursively after
            // all attributes, because attributes must come before elements.
            return new XObject[]
            {
                new XAttribute("code", this.Code),
                new XAttribute("label", this.Name),
                new XAttribute("shortName", this.ShortName),
                new XAttribute(StratumIdAttributeName, StratumId),
                Timeslot > -1 ? new XAttribute(TimeslotAttributeName, XmlConvert.ToString(this.Timeslot)) : null,
                !string.IsNullOrEmpty(this.EncodedTimePeriod) ? new XAttribute(EncodedTimePeriodAttributeName, EncodedTimePeriod) : null,
                new XAttribute("id", this.Id),
                new XAttribute(StartDateAttributeName, XmlConvert.ToString(this.StartDate, DateTimeFormat)),
                new XAttribute(EndDateAttributeName, XmlConvert.ToString(this.EndDate, DateTimeFormat)),
                !string.IsNullOrEmpty(this.LegacyTimeId) && !StringExtensions.EqualsInvariant(this.LegacyTimeId, "0") ? new XAttribute(LegacyReportTimeIdAttributeName, this.LegacyTimeId) : null,
                !string.IsNullOrEmpty(this.LegacySheetTimeId) ? new XAttribute(LegacySheetTimeIdAttributeName, this.LegacySheetTimeId) : null
            }.Concat(
                this.Periods?.Count > 0 ?
                this.Periods.Select(p => new XElement(XmlElementName, p.ToXmlContent())) :
                Enumerable.Empty<XElement>()
            ).ToArray();
        }

        /// <summary>
        /// Generates an XML fragment for this object.
        /// </summary>
        /// <param name="writer">The writer.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Checked")]
        public virtual void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.Write(this.ToXmlContent());
        }

        /// <summary>
        /// Gets the timeslot identifier.
        /// </summary>
        /// <value>The timeslot identifier.</value>
        public int Timeslot { get; internal set; } = -1;

        /// <summary>
        /// Gets the child periods.
        /// </summary>
        /// <value>The child periods.</value>
        public Collection<Period> Periods { get; } = new Collection<Period>();
    }

    #endregion Time Calendar

    #region Time XML Serializable

    /// <summary>
    /// Represents the Time response
    /// </summary> <!--
    /// POCO + Attributes cannot be used here as an Instance object has to be passed in the constructor.
    /// This is different to any previous relationships between Request/Response and the Serializer -->
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Output", Justification = "The API element is named <output> so matching name convention here.")]
    public class TimeOutput : IXmlSerializable
    {
        /// <summary>
        /// The time element name.
        /// </summary>
        private const string TimeElementName = "time";

        /// <summary>
        /// The is custom calendar attribute name.
        /// </summary>
        private const string IsCustomAttributeName = "isCustom";

        /// <summary>
        /// The initial balance element name.
        /// </summary>
        private const string InitialBalanceElementName = "initial-balance";

        #region Properties

        /// <summary>
        /// Gets whether the calendar is a custom calendar
        /// </summary>
        public bool IsCustomCalendar { get; internal set; }

        /// <summary>
        /// Gets any Stratum information
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "This builds the path to access the strum object and is valid")]
        public Stratum Stratum { get; internal set; }

        /// <summary>
        /// Gets any initial balance period information
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "This builds the path to access the initial balance period object and is valid")]
        public Period InitialBalance { get; private set; }

        /// <summary>
        /// Gets any sequence information
        /// </summary>
        public int SequenceNumber { get; private set; }

        /// <summary>
        /// Gets the child periods.
        /// </summary>
        /// <value>The child periods.</value>
        public Collection<Period> Periods { get; } = new Collection<Period>();

        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeOutput"/> class.
        /// </summary>
        internal TimeOutput()
        {
        }

        /// <summary>
        /// We don't actually use this XSD schema but the following method is required
        /// for the IXmlSerializable interface hence returning null.
        /// </summary>
        /// <seealso ref="http://msdn2.microsoft.com/en-us/library/system.xml.serialization.ixmlserializable.aspx"/>
        /// <returns>Null, since we don't actually use this.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The reader.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Checked")]
        public void ReadXml(XmlReader reader)
        {
            // No exception is thrown for a null reader or an element that is not "time". The
            // object simply keeps its defaults: no periods, no stratum, and sequence number 0.
            if (reader == null ||
                reader.MoveToContent() != XmlNodeType.Element ||
                !reader.LocalName.Equals(TimeElementName, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // The name check above ignores case, but the switch below matches child names exactly.
            this.IsCustomCalendar = reader.GetAttributeValue<bool>(IsCustomAttributeName);
            this.SequenceNumber = reader.GetAttributeValue<int>("seqNo", 0);
            reader.ReadStartElement();

            // Each branch must move the reader past the element it handles. Unknown elements are
            // skipped for the same reason, so the loop cannot stall on them.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                switch (reader.LocalName)
                {
                    // The initial balance uses the period format. If it appears more than once,
                    // the last occurrence wins.
                    case InitialBalanceElementName:
                        {
                            this.InitialBalance = new Period();
                            this.InitialBalance.ReadXml(reader);
                        }

                        break;
                    // Only the last stratum element is kept.
                    case Stratum.XmlElementName:
                        {
                            this.Stratum = new Stratum();
                            this.Stratum.ReadXml(reader);
                        }

                        break;
                    case Period.XmlElementName:
                        {
                            var period = new Period();
                            period.ReadXml(reader);
                            this.Periods.Add(period);
                        }

                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            // Consumes the time end tag, so the reader is left after the whole time element.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Generates an XML fragment for this object
        /// </summary>
        /// <param name="writer">The writer</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Checked")]
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Unlike Stratum and Period, this writes the whole time element, not just its content.
            // The custom flag goes out as 1 or 0, and seqNo is always written, as 0 when never
            // read.
            writer.Write(
                new XElement(TimeElementName,
                    new XAttribute(IsCustomAttributeName, XmlConvert.ToString(Convert.ToInt32(this.IsCustomCalendar))),
                    new XAttribute("seqNo", XmlConvert.ToString(this.SequenceNumber)),
                    this.InitialBalance == null ? null : new XElement(InitialBalanceElementName, this.InitialBalance.ToXmlContent()),
                    this.Stratum == null ? null : new XElement(Stratum.XmlElementName, this.Stratum.ToXmlContent()),
                    this.Periods.Select(p => new XElement(Period.XmlElementName, p.ToXmlContent()))));
        }
    }

    /// <summary>
    /// A call to exportTime will return Stratum and Periods in the planning model. 
    /// This is the main place to get information about the calendar and periods.
    /// </summary>
    [XmlRoot("call")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "long", Justification = "This builds the path to access the long type object and is valid")]
    public class TimeRequest : Request<TimeResponse>, IXmlSerializable
    {
        /// <summary>
        /// The name of the API to call.
        /// </summary>
        /// <remarks>
        /// This has been made internal instead of private for the purpose of unit testing.
        /// </remarks>
        internal const string ApiName = "exportTime";

        /// <summary>
        /// The version element name.
        /// </summary>
        private const string VersionElementName = "version";

        /// <summary>
        /// The version identifier attribute name.
        /// </summary>
        private const string VersionIdAttributeName = "id";

        /// <summary>
        /// The version option attribute name.
        /// </summary>
        private const string VersionOptionAttributeName = "option";

        /// <summary>
        /// The options element name.
        /// </summary>
        private const string OptionsElementName = "options";

        /// <summary>
        /// The include legacy information attribute name.
        /// </summary>
        private const string IncludeLegacyInformationAttributeName = "includeLegacyInformation";

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeRequest"/> class.
        /// </summary>
        public TimeRequest()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeRequest"/> class.
        /// </summary>
        /// <param name="version">The version creation information for the time export.</param>
        public TimeRequest(Version version)
        {
            this.Version = version;
        }

        #endregion Constructor

        /// <summary>
        /// Gets internal method name of exportTime API call
        /// </summary>
        protected override string InternalMethodName
        {
            get
            {
                return ApiName;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether legacy information should be included.
        /// </summary>
        /// <value><see langword="true" /> if legacy information should be included; otherwise, <see langword="false" />.</value>
        public bool IncludeLegacyInformation { get; set; } = true;

        /// <summary>
        /// Gets the Version information for the time export.
        /// </summary>
        public Version Version { get; private set; }

        /// <summary>
        /// We don't actually use this XSD schema but the following method is required
        /// for the IXmlSerializable interface hence returning null.
        /// </summary>
        /// <seealso ref="http://msdn2.microsoft.com/en-us/library/system.xml.serialization.ixmlserializable.aspx"/>
        /// <returns>Null, since we don't actually use this.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The XmlReader passed by the framework</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the reader parameter is null.</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Checked")]
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            this.ReadHeader(reader);
            // After the header, the reader is advanced at most one node to look for the version. A
            // version element any further on is not read.
            if (reader.MoveToContent() != XmlNodeType.Element ||
                !reader.LocalName.Equals(VersionElementName, StringComparison.OrdinalIgnoreCase))
            {
                reader.Read();
            }

            // The version is only read when the reader has landed on a version element. Otherwise
            // Version keeps its previous value.
            if (reader.LocalName.Equals(VersionElementName, StringComparison.OrdinalIgnoreCase))
            {
                this.Version = reader.ToObject(() => new Version());
            }
        }

        /// <summary>
        /// Generates an XML fragment for this object.
        /// </summary>
        /// <param name="writer">The XmlWriter passed by the framework</param>
        /// <exception cref="ArgumentNullException">Thrown when the writer parameter is null.</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Checked")]
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            this.WriteHeader(writer);
            // The options element is only sent when legacy information is wanted. The default is
            // true, so it is normally present.
            if (this.IncludeLegacyInformation)
            {
                writer.Write(
                    new XElement(OptionsElementName, this.IncludeLegacyInformation ? new XAttribute(IncludeLegacyInformationAttributeName, XmlConvert.ToString(1)) : null)
                    );
            }

            if (this.Version != null)
            {
                writer.WriteStartElement(VersionElementName);
                // An id of "-1" is left off and a Default option is omitted. A version element can
                // therefore be written with no attributes at all.
                if (this.Version.Id != "-1")
                {
                    writer.WriteAttributeString(VersionIdAttributeName, this.Version.Id);
                }

                if (this.Version.Option != VersionOption.Default)
                {
                    writer.WriteAttributeString(VersionOptionAttributeName, this.Version.Option.ToStringValue());
                }

                writer.WriteEndElement();
            }
        }
    }

    /// <summary>
    /// Helper class to provide a TimeResponse instance
    /// </summary>
    [XmlRoot("response")]
    [SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "Instance properties being used and XmlSerializer required a ctor be existing.")]
    public class TimeResponse : MemberAccessResponse, IXmlSerializable
    {
        /// <summary>
        /// The output element name.
        /// </summary>
        private const string OutputElementName = "output";

        #region Properties

        /// <summary>
        /// Gets the returned time response
        /// </summary>
        public TimeOutput Output { get; internal set; } = new TimeOutput();

        #endregion Properties

        /// <summary>
        /// We don't actually use this XSD schema but the following method is required
        /// for the IXmlSerializable interface hence returning null.
        /// </summary>
        /// <seealso ref="http://msdn2.microsoft.com/en-us/library/system.xml.serialization.ixmlserializable.aspx"/>
        /// <returns>Null, since we don't actually use this.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Generates an object from its XML representation.
        /// </summary>
        /// <param name="reader">The XmlReader passed by the framework</param>
        /// <exception cref="ArgumentNullException">Thrown if the reader parameter is null.</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Checked")]
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Anything other than an element, such as end of input, leaves Output as its empty
            // default instance.
            if (reader.MoveToContent() != XmlNodeType.Element)
            {
                return;
            }

            this.ReadHeader(reader);
            if (reader.MoveToContent() == XmlNodeType.Element &&
                reader.LocalName.Equals(OutputElementName, StringComparison.OrdinalIgnoreCase))
            {
                // Steps from the output start tag to its first child, so that ToObject starts on
                // the time element inside it.
                reader.Read();
                this.Output = reader.ToObject(() => new TimeOutput());
            }
        }

        /// <summary>
        /// Generates an XML fragment for this object.
        /// </summary>
        /// <param name="writer">The XmlWriter passed by the framework</param>
        /// <exception cref="ArgumentNullException">Thrown if the writer parameter is null</exception>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Checked")]
        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            this.WriteHeader(writer);
            writer.WriteStartElement(OutputElementName);
            // Output writes its own time element, so the result is output wrapping time.
            this.Output.WriteXml(writer);
            writer.WriteEndElement();
        }
    }

    #endregion Time XML Serializable
}
