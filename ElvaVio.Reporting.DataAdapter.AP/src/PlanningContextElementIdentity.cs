/*
 * Identity for context elements that adds a related duration type id and a beginning-balance flag
 * to PlanningElementIdentity, with both fields taking part in XML form, equality and hash code.
 * Static standard instances use the planning year, quarter or month duration type id as both the
 * element id and the related duration type id, and the flag tells the paired ones apart. ToXml
 * writes the flag only when it is true, and FromXml reads a missing flag back as false, so the two
 * round-trip.
 */
using System.Xml;
using System.Xml.Linq;
using ElvaVio.Common;
using IO = ElvaVio.Planning.Client;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Class for identifying a context element. Ids this etity uses are calendar durations Ids
    /// </summary>
	public class PlanningContextElementIdentity: PlanningElementIdentity
	{
		/// <summary>
		/// ToXml and FromXml share these attribute names, so changing one breaks reading existing
		/// XML.
		/// </summary>
		private const string IsBeginningBalanceAttributeName = "isBeginningBalance";

		private const string DurationTypeIdAttributeName = "durationTypeId";

		/// <summary>
		/// Gets the identity of Year-to-date context element for standard calendar 
		/// </summary>
		public static PlanningContextElementIdentity StandardYtd { get { return standardYtd; } }

		/// <summary>
		/// Gets the identity of Year-to-date beginning balance context element for standard calendar 
		/// </summary>
		public static PlanningContextElementIdentity StandardYtdBeginningBalance { get { return standardYtdBeginningBalance; } }

		/// <summary>
		/// Gets the identity for Quarter-to-date context element for standard calendar 
		/// </summary>
		public static PlanningContextElementIdentity StandardQtd { get { return standardQtd; } }

		/// <summary>
		/// Gets Quarter-to-date beginning balance context element for standard calendar within context element list
		/// </summary>
		public static PlanningContextElementIdentity StandardQtdBeginningBalance { get { return standardQtdBeginningBalance; } }

		/// <summary>
		/// Gets the identity of beginning balance context element for standard calendar 
		/// </summary>
		public static PlanningContextElementIdentity StandardBeginningBalance { get { return standardBeginningBalance; } }

		public int RelatedDurationTypeId { get; }

		public bool IsBeginningBalance { get; }

		/// <summary>
		/// The element type is always ContextElementType, whatever id is passed.
		/// </summary>
		public PlanningContextElementIdentity(int id, int relatedDurationTypeId, bool isBeginningBalance)
			: base(id, PlanningElementType.ContextElementType)
		{
			this.IsBeginningBalance = isBeginningBalance;
			this.RelatedDurationTypeId = relatedDurationTypeId;
		}

        /// <summary>
        /// Missing attributes fall back to false for the flag and 0 for the duration type id; the
        /// caller supplies the id and the element name is not checked here.
        /// </summary>
        internal static PlanningContextElementIdentity FromXml(XElement element, int id)
		{
			var isBeginningBalance = element.GetAttributeValue(IsBeginningBalanceAttributeName, false);
			int durationTypeId = element.GetAttributeValue(DurationTypeIdAttributeName, 0);
            return new PlanningContextElementIdentity(id, durationTypeId, isBeginningBalance);
		}

		internal static PlanningContextElementIdentity CreateFromXml(XElement element)
		{
			// The element name is checked before anything else is read.
			element.AssertName(XmlElementName);
			return FromXml(element, element.GetAttributeValue<int>(IdAttributeName));
		}

		public override XElement ToXml()
		{
            // The base element carries the id; the duration type id is always added after it.
            XElement element = base.ToXml();
			element.SetAttributeValue(DurationTypeIdAttributeName, RelatedDurationTypeId);

			// A false flag is left out, and FromXml's default of false restores it on reading.
			if (IsBeginningBalance)
			{
                element.SetAttributeValue(IsBeginningBalanceAttributeName, XmlConvert.ToString(IsBeginningBalance));
			}

			return element;
		}

		protected override bool EqualsInternal(ReportElementIdentity identity)
		{
            PlanningContextElementIdentity planningContextElementIdentity = identity as PlanningContextElementIdentity;
			// Both fields must match as well as the base identity, so standard year-to-date and
			// its beginning-balance variant have the same ids but are not equal.
			return planningContextElementIdentity != null &&
				base.EqualsInternal(identity) &&
				RelatedDurationTypeId == planningContextElementIdentity.RelatedDurationTypeId &&
				IsBeginningBalance == planningContextElementIdentity.IsBeginningBalance;
		}

		protected override int GetHashCodeInternal()
		{
			// The hash uses the same fields as EqualsInternal, so equal identities hash alike.
			return GeneralUtility.CombineHashCodes(base.GetHashCodeInternal(), RelatedDurationTypeId, IsBeginningBalance);
		}

		/// <summary>
		/// The year duration type id is built as a string from FirstCustomDurationTypeId plus the
		/// year stratum and is parsed back to an int here.
		/// </summary>
		private static readonly PlanningContextElementIdentity standardYtd = new PlanningContextElementIdentity(PlanningCalendarDurationType.PlanningYear.Id.ParseAsInt(), PlanningCalendarDurationType.PlanningYear.Id.ParseAsInt(), false);

		private static readonly PlanningContextElementIdentity standardYtdBeginningBalance = new PlanningContextElementIdentity(PlanningCalendarDurationType.PlanningYear.Id.ParseAsInt(), PlanningCalendarDurationType.PlanningYear.Id.ParseAsInt(), true);

		private static readonly PlanningContextElementIdentity standardQtd = new PlanningContextElementIdentity(PlanningCalendarDurationType.PlanningQuarter.Id.ParseAsInt(), PlanningCalendarDurationType.PlanningQuarter.Id.ParseAsInt(), false);

		private static readonly PlanningContextElementIdentity standardQtdBeginningBalance = new PlanningContextElementIdentity(PlanningCalendarDurationType.PlanningQuarter.Id.ParseAsInt(), PlanningCalendarDurationType.PlanningQuarter.Id.ParseAsInt(), true);

		/// <summary>
		/// The plain beginning balance is tied to the month duration type, the type marked as the
		/// default.
		/// </summary>
		private static readonly PlanningContextElementIdentity standardBeginningBalance = new PlanningContextElementIdentity(PlanningCalendarDurationType.PlanningMonth.Id.ParseAsInt(), PlanningCalendarDurationType.PlanningMonth.Id.ParseAsInt(), true);
	}
}
