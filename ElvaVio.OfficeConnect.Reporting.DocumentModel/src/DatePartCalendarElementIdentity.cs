using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

using static System.FormattableString;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// This object represents a date part ID included in a relative calendar element path, such as "0|1|-2" in the path
    /// "/2015/H1/1/1/1/1"
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
    public class DatePartCalendarElementIdentity : ReportingCalendarElementIdentity
    {
        private const string OrdinalOrOffsetAttribute = "value";

        private const string IsRelativeAttributeName = "isRelative";

        private const string DurationTypeIdAttributeName = "durationTypeId";

        private const string ParentDurationTypeIdAttributeName = "parentDurationTypeId";

        private const string CalendarIdElementName = "calendarId";

        private const string TypeIdElementName = "typeId";

        /// <summary>
        /// Name of the xml element.
        /// </summary>
        public const string XmlElementName = "datePartElement";

        /// <summary>
        /// Cache of identity types.
        /// </summary>
        private static readonly Dictionary<Tuple<EntityIdentity, string>, ReportElementType> types =
            new Dictionary<Tuple<EntityIdentity, string>, ReportElementType>();

        /// <summary>
        /// Gets the entity identity.
        /// </summary>
        /// <value>The type identifier.</value>
        private EntityIdentity TypeIdentity { get; }

        /// <summary>
        /// Gets the ordinal.
        /// </summary>
        /// <value>The ordinal.</value>
        public int Ordinal { get; }

        /// <summary>
        /// Gets the offset.
        /// </summary>
        /// <value>The offset.</value>
        public int Offset { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is relative.
        /// </summary>
        /// <value><c>true</c> if this instance is relative; otherwise, <c>false</c>.</value>
        public override bool IsRelative { get; }

        /// <summary>
        /// Gets the duration type id.
        /// </summary>
        /// <value>The duration type id.</value>
        public string DurationTypeId { get; }

        /// <summary>
        /// Gets the parent duration type id.
        /// </summary>
        /// <value>The parent duration type id.</value>
        public string ParentDurationTypeId { get; }

        private string DebuggerDisplay
        {
            get
            {
                // DurationTypeId and ParentDurationTypeId are strings here, so ToString with a
                // culture just returns the value.
                return
                    Invariant($"{(IsRelative ? "Offset: " + Offset.ToString(CultureInfo.InvariantCulture) : "Ordinal: " + Ordinal.ToString(CultureInfo.InvariantCulture))}; Duration id: {DurationTypeId.ToString(CultureInfo.InvariantCulture)}; Relative to duration id: {ParentDurationTypeId.ToString(CultureInfo.InvariantCulture)}");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatePartCalendarElementIdentity" /> class.
        /// </summary>
        /// <param name="ordinalOrOffset">The ordinal or offset as an integer.</param>
        /// <param name="isRelative">if set to <c>true</c> [is relative].</param>
        /// <param name="elementType">Represents the element type for the referenced part. For example if we are referencing a date part of
        /// an entity then we would pass in the entity's element type.</param>
        /// <param name="calendarId">The calendar id can referrences the date part onto a different calendar. If null, this will expand referencing the current calendar.</param>
        /// <param name="durationTypeId">The duration type id references the date part being pulled from the calendar. For example if the date part element is '/2015/H1/Q2/M06' then if we pass in '0' then we would
        /// get value '2015' and if we pass in '2' then we would get value 'Q2'.</param>
        /// <param name="parentDurationTypeId">If null, then this is relative against the active calendar element's duration type. For example
        /// if current element is year then referencing '0' against '0' would return 2015.</param>
        public DatePartCalendarElementIdentity(int ordinalOrOffset, bool isRelative, ReportElementType elementType, CalendarIdentity calendarId, string durationTypeId, string parentDurationTypeId) : this(ordinalOrOffset, isRelative, elementType?.Id, calendarId, durationTypeId, parentDurationTypeId)
        {
            if (elementType == null)
            {
                throw new ArgumentNullException(nameof(elementType));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatePartCalendarElementIdentity" /> class.
        /// </summary>
        /// <param name="ordinalOrOffset">The ordinal or offset as an integer.</param>
        /// <param name="isRelative">if set to <c>true</c> [is relative].</param>
        /// <param name="elementType">Represents the element type for the referenced part. For example if we are referencing a date part of
        /// an entity then we would pass in the entity's element type.</param>
        /// <param name="calendarId">The calendar id can referrences the date part onto a different calendar. If null, this will expand referencing the current calendar.</param>
        /// <param name="durationTypeId">The duration type id references the date part being pulled from the calendar. For example if the date part element is '/2015/H1/Q2/M06' then if we pass in '0' then we would
        /// get value '2015' and if we pass in '2' then we would get value 'Q2'.</param>
        public DatePartCalendarElementIdentity(int ordinalOrOffset, bool isRelative, ReportElementType elementType, CalendarIdentity calendarId, string durationTypeId) : this(ordinalOrOffset, isRelative, elementType, calendarId, durationTypeId, "0")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatePartCalendarElementIdentity"/> class.
        /// </summary>
        /// <param name="ordinalOrOffset">The ordinal or offset as an integer.</param>
        /// <param name="isRelative">if set to <c>true</c> [is relative].</param>
        /// <param name="element">The calendar element. The element id, the calendar, and the durationType from this object will be used.</param>
        /// <param name="parentDurationType">The parent duration type.</param>
        public DatePartCalendarElementIdentity(int ordinalOrOffset, bool isRelative, ReportCalendarElement element,
            CalendarDurationType parentDurationType) : this(ordinalOrOffset, isRelative, element?.Id.ElementType, element?.CalendarId,
            element?.DurationType.Id ?? "0", parentDurationType?.Id ?? "0")
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatePartCalendarElementIdentity" /> class.
        /// </summary>
        /// <param name="ordinalOrOffset">The ordinal or offset as an integer.</param>
        /// <param name="isRelative">if set to <c>true</c> [is relative].</param>
        /// <param name="elementTypeId">Represents the element type for the referenced part. For example if we are referencing a date part of
        /// an entity then we would pass in the entity's element type.</param>
        /// <param name="calendarId">The calendar id can referrences the date part onto a different calendar. If null, this will expand referencing the current calendar.</param>
        /// <param name="durationTypeId">The duration type id references the date part being pulled from the calendar. For example if the date part element is '/2015/H1/Q2/M06' then if we pass in '0' then we would
        /// get value '2015' and if we pass in '2' then we would get value 'Q2'.</param>
        /// <param name="parentDurationTypeId">If null, then this is relative against the active calendar element's duration type. For example
        /// if current element is year then referencing '0' against '0' would return 2015.</param>
        public DatePartCalendarElementIdentity(int ordinalOrOffset, bool isRelative, EntityIdentity elementTypeId, CalendarIdentity calendarId, string durationTypeId, string parentDurationTypeId) : base(GetType(elementTypeId, durationTypeId),
            calendarId)
        {
            // Ordinals count from 1; relative offsets may be zero or negative, e.g. -2 for two
            // periods back.
            if (!isRelative && ordinalOrOffset <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(ordinalOrOffset), "Value must be a positive integer for a non-relative identity.");
            }
            if (elementTypeId == null)
            {
                throw new ArgumentNullException(nameof(elementTypeId));
            }
            if (calendarId == null)
            {
                // The parameter name reported is the XML element name "calendarId", which matches
                // the parameter name.
                throw new ArgumentNullException(CalendarIdElementName);
            }
            // A date part cannot be relative to its own duration type; two nulls also count as
            // equal and throw.
            if (durationTypeId == parentDurationTypeId)
            {
                throw new ArgumentException(@"Value can't be equal to durationTypeId value.", "parentDurationTypeId");
            }

            IsRelative = isRelative;
            // Only one of Offset and Ordinal is set; the other stays 0, which is why both take
            // part in equality and hashing.
            if (isRelative)
            {
                Offset = ordinalOrOffset;
            }
            else
            {
                Ordinal = ordinalOrOffset;
            }

            DurationTypeId = durationTypeId;
            // No parent is kept as "0", the value FromXml reads where ToXml leaves the attribute out.
            ParentDurationTypeId = string.IsNullOrEmpty(parentDurationTypeId) ? "0" : parentDurationTypeId;
            TypeIdentity = elementTypeId;
        }

        /// <inheritdoc />
        protected override int GetHashCodeInternal()
        {
            // Must use the same fields as EqualsInternal so equal identities hash alike.
            return ElvaVio.Common.GeneralUtility.CombineHashCodes(ElementType, Ordinal, Offset, IsRelative, DurationTypeId, CalendarId, ParentDurationTypeId);
        }

        /// <inheritdoc />
        protected override long GetDeterministicUniqueIdentifierInternal()
        {
            // Deterministic id is built from the same fields, so it is stable across runs for
            // equal identities.
            return ElvaVio.Common.GeneralUtility.CreateDeterministicUniqueIdentifier(ElementType, Ordinal, Offset, IsRelative,
                DurationTypeId, CalendarId, ParentDurationTypeId);
        }

        /// <inheritdoc />
        protected override bool EqualsInternal(ReportElementIdentity identity)
        {
            if (!base.EqualsInternal(identity))
            {
                return false;
            }

            var id = identity as DatePartCalendarElementIdentity;
            return id != null && id.Ordinal == Ordinal && id.Offset == Offset && id.IsRelative == IsRelative &&
                   id.DurationTypeId == DurationTypeId && id.ParentDurationTypeId == ParentDurationTypeId;
        }

        /// <inheritdoc />
        public override XElement ToXml()
        {
            return new XElement(
                XmlElementName,
                new XAttribute(OrdinalOrOffsetAttribute, XmlConvert.ToString((IsRelative ? Offset : Ordinal))),
                new XAttribute(IsRelativeAttributeName, IsRelative),
                new XAttribute(DurationTypeIdAttributeName, DurationTypeId),
                !string.IsNullOrEmpty(ParentDurationTypeId) &&
                !ParentDurationTypeId.EqualsInvariant("0")
                ? new XAttribute(ParentDurationTypeIdAttributeName, ParentDurationTypeId)
                : null,
                new XElement(CalendarIdElementName, CalendarId.ToXml()),
                new XElement(TypeIdElementName, TypeIdentity.ToXml())
            );
        }

        /// <summary>
        /// Rehydrates this type from an XElement.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="context">The current serialization context.</param>
        /// <returns>DatePartCalendarElementIdentity.</returns>
        public static DatePartCalendarElementIdentity FromXml(XElement element, ElementDeserializationContext context)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            element.AssertName(XmlElementName);
            // Throws NullReferenceException if the calendarId element is missing, and
            // InvalidOperationException from First if it has no child.
            var calendarId =
                DataAdapter.CreateIdentity(context.DataAdapterId, element.Element(CalendarIdElementName).Elements().First()) as
                    CalendarIdentity;
            var baseTypeId =
                DataAdapter.CreateIdentity(context.DataAdapterId, element.Element(TypeIdElementName).Elements().First()) as EntityIdentity;
            string durationTypeId = element.GetAttributeValue(DurationTypeIdAttributeName);
            // A missing attribute means the default parent duration type "0", matching what ToXml
            // leaves out.
            var parentId = element.Attribute(ParentDurationTypeIdAttributeName)?.Value ?? "0";

            // A non-CalendarIdentity or non-EntityIdentity child becomes null through the as casts
            // and is then rejected by the constructor.
            return new DatePartCalendarElementIdentity(element.GetAttributeValue<int>(OrdinalOrOffsetAttribute),
                element.GetAttributeValue<bool>(IsRelativeAttributeName), baseTypeId, calendarId,
                durationTypeId,
                parentId);
        }

        private static ReportElementType GetType(EntityIdentity baseTypeId, string durationTypeId)
        {
            ReportElementType type;
            // Keyed on both base type and duration id, e.g. (entity type, "2") and (entity type,
            // "0") get distinct types.
            var key = Tuple.Create(baseTypeId, durationTypeId);

            if (!types.TryGetValue(key, out type))
            {
                type = new WrappedReportElementType(ReportingCalendarElementTypeIdentity.CreateDatePartTypeIdentity(durationTypeId),
                    baseTypeId);
                types.Add(key, type);
            }

            return type;
        }
    }
}
