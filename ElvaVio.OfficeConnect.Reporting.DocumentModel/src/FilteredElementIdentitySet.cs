using System.Xml.Serialization;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using ElvaVio.Reporting.DataAdapter;
using Diag = System.Diagnostics;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
	{
	/// <summary>
	/// Encapsulates a set of element identifiers that have been separated into categories.
	/// </summary>
	public class FilteredElementIdentitySet
		{
		private Collection<ReportElementIdentity> unknownIdentities;
		private Collection<DatePartCalendarElementIdentity> unresolvedDateParts;
		private Collection<RelativeCalendarElementIdentity> unknownRelativeCalendarIdentities;
		private Collection<DatePartCalendarElementIdentity> unknownDateParts;
		private HashSet<ReportElementType> restrictedTypes;

		/// <summary>
		/// Identifiers where IsSatisfiedBy returned true.
		/// </summary>
		public ReportElementIdentityCollection FilteredIdentities { get; } = new ReportElementIdentityCollection();

		/// <summary>
		/// True if date part identifiers have been excluded.
		/// </summary>
		public bool AreDatePartsExcluded { get; set; }

		/// <summary>
		/// Collection of element types that have be restricted out of the report.
		/// </summary>
		public ICollection<ReportElementType> RestrictedTypes
			{
			get
				{
				if (restrictedTypes == null)
					{
					restrictedTypes = new HashSet<ReportElementType>();
					}

				return restrictedTypes;
				}
			}

		/// <summary>
		/// Identifiers which IsSatisfiedBy failed to claim for some reason.
		/// </summary>
		public Collection<ReportElementIdentity> UnknownIdentities
			{
			get
				{
				if (unknownIdentities == null)
					{
					unknownIdentities = new Collection<ReportElementIdentity>();
					}

				return unknownIdentities;
				}
			}
		/// <summary>
		/// Specifies whether or not the data to resolve calendars has been preloaded. For example, when receiving a fetch
		/// request all resolved calendar identities are attempted to be resolved and cached in advance.
		/// </summary>
		public bool HasResolvedCalendarIdentities
			{
			// True once any filtered identity has a calendar element type.
			get { return FilteredIdentities.ElementTypes.Any(t => t.KnownElementType == KnownElementType.Calendar); }
			}
		/// <summary>
		/// Calendar element paths that apparently referred to a non-existent element, perhaps because they specified the
		/// wrong ordinal or the wrong number of date part components.
		/// </summary>
		public Collection<DatePartCalendarElementIdentity> UnresolvedDateParts
			{
			get
				{
				if (unresolvedDateParts == null)
					{
					unresolvedDateParts = new Collection<DatePartCalendarElementIdentity>();
					}

				return unresolvedDateParts;
				}
			}
		/// <summary>
		/// <c>True</c> if there are date parts which apparently referred to a non-existent element, perhaps because they
		/// specified the wrong ordinal or the wrong number of date part components.
		/// </summary>
		public bool HasUnresolvedDateParts
			{
			// Reads the field, not the property, so asking does not create an empty collection;
			// null counts as false.
			get { return unresolvedDateParts?.Count > 0; }
			}

		/// <summary>
		/// Calendar element paths that apparently refer to a element which does not exist on the server.
		/// </summary>
		public Collection<DatePartCalendarElementIdentity> UnknownDateParts
			{
			get
				{
				if (unknownDateParts == null)
					{
					unknownDateParts = new Collection<DatePartCalendarElementIdentity>();
					}

				return unknownDateParts;
				}
			}

		/// <summary>
		/// <c>True</c> if there are date parts which apparently referred to a non-existent element, perhaps because they
		/// specified the earlier <see cref="UnknownDateParts"/> property that hold all calendar elements apparently referring to not existing elements on the server.
		/// </summary>
		public bool HasUnknownDateParts
			{
			// Uses the field so the lazy collection is not allocated just to check it.
			get { return unknownDateParts?.Count > 0; }
			}

		/// <summary>
		/// Calendar element paths which were not able to be resolved into real dates because their identifier did not have
		/// a definitive date, such as 'Current' or 'Next'.
		/// </summary>
		public Collection<RelativeCalendarElementIdentity> UnknownRelativeCalendarIdentities
			{
			get
				{
				if (unknownRelativeCalendarIdentities == null)
					{
					unknownRelativeCalendarIdentities = new Collection<RelativeCalendarElementIdentity>();
					}

				return unknownRelativeCalendarIdentities;
				}
			}
		/// <summary>
		/// True if there are Calendar element paths which were not able to be resolved into real dates because their identifier did not have
		/// a definitive date, such as 'Current' or 'Next'.
		/// </summary>
		public bool HasUnknownRelativeCalendarIdentities
			{
			// Uses the field so the lazy collection is not allocated just to check it.
			get { return unknownRelativeCalendarIdentities?.Count > 0; }
			}

		/// <summary>
		/// True if there are any unresolved calendar element identifiers that may result in an error being returned from the adapter.
		/// </summary>
		public bool HasAnyUnresolvedOrUnknownCalendarIdentity
			{
			get { return HasUnknownRelativeCalendarIdentities || HasUnresolvedDateParts || HasUnknownDateParts; }
			}
		/// <summary>
		/// A collection of all identifiers, with no regard to their filtering category.
		/// </summary>
		public IEnumerable<ReportElementIdentity> AllIdentities
			{
			// Order is filtered, unknown, unknown relative, unresolved date parts, then unknown
			// date parts; null categories are skipped without being allocated.
			get
				{
				foreach (var identity in FilteredIdentities)
					{
					yield return identity;
					}

				if (unknownIdentities != null)
					{
					foreach (var identity in unknownIdentities)
						{
						yield return identity;
						}
					}

				if (unknownRelativeCalendarIdentities != null)
					{
					foreach (var identity in unknownRelativeCalendarIdentities)
						{
						yield return identity;
						}
					}

				if (unresolvedDateParts != null)
					{
					foreach (var identity in unresolvedDateParts)
						{
						yield return identity;
						}
					}

				if (unknownDateParts != null)
					{
					foreach (var identity in unknownDateParts)
						{
						yield return identity;
						}
					}
				}
			}
		}
	}
