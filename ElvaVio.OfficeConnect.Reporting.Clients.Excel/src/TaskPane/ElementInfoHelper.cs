/*
 * Builds the sorted list of ElementInfo rows that describe the elements a report's criteria
 * select. Each identity in the criteria's element set is resolved through the result provider.
 * Calendar identities that resolve to no element take their names and tooltips from the session's
 * calendar manager at the report date. Other unresolved identities are dropped or labelled
 * unknown. Rows are ordered by type sort order, then a calendar-derived secondary key, then type
 * name and element name.
 */
namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel.TaskPane
{
   using System;
   using System.Collections.Generic;
   using System.Globalization;
   using System.Linq;

   using ElvaVio.OfficeConnect.Reporting.Controller;
   using ElvaVio.OfficeConnect.Reporting.DocumentModel;
   using ElvaVio.Reporting.DataAdapter;

   internal class ElementInfoHelper
   {
      private readonly DataSession dataSession;
      private readonly IReportElementResultProvider reportElementResultProvider;

      /// <summary>
      /// Date at which calendar identities are resolved to concrete periods when no report element
      /// is found for them.
      /// </summary>
      private readonly DateTime reportDate;

      public ElementInfoHelper(DataSession dataSession, IReportElementResultProvider reportElementResultProvider, DateTime reportDate)
      {
         this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
         this.reportElementResultProvider = reportElementResultProvider ?? throw new ArgumentNullException(nameof(reportElementResultProvider));
         this.reportDate = reportDate;
      }

      public IOrderedEnumerable<ElementInfo> GetReportElementsInfo(ReportCriteria criteria, bool includeUnknownElements,
        ReportElementIdentity groupElement, bool includeAllElements)
      {
         if (criteria == null)
         {
            // OrderBy here only supplies the IOrderedEnumerable return type; an empty sequence
            // never invokes the key selector.
            return Enumerable.Empty<ElementInfo>().OrderBy(x => x);
         }

         var reportElementSet = criteria.GetElementSet(dataSession.DataInstance);
         if (reportElementSet == null)
         {
            return Enumerable.Empty<ElementInfo>().OrderBy(x => x);
         }

         // Capacity is only a hint; identities skipped below leave the list shorter than the set.
         var suppliedElements = new List<ElementInfo>(reportElementSet.Count);
         var calendarManager = this.dataSession.CalendarManager;

         // When includeAllElements is true, the set is asked for identities with filter option
         // None instead of through its parameterless overload.
         var elementIdentities = includeAllElements
            ? reportElementSet.ElementIdentities(ReportElementFilterOptions.None)
            : reportElementSet.ElementIdentities();

         foreach (ReportElementIdentity originalIdentity in elementIdentities)
         {
            // Null when the provider has no node or the node's value is not a ReportElement; that
            // null drives the calendar and unknown branches below.
            ReportElement element = this.reportElementResultProvider.GetNode(originalIdentity)?.Value as ReportElement;

            string elementName = null;
            double secondarySortOrder = 0.0;
            string description = null;
            var isRelativeTime = false;
            var isAbsoluteTime = false;

            if (element == null)
            {
               if (originalIdentity is ReportingCalendarElementIdentity calendarIdentity)
               {
                  ReportingCalendarElementIdentity reportingCalendarElementIdentity = calendarIdentity;
                  var datePartCalendarElementIdentity = reportingCalendarElementIdentity as DatePartCalendarElementIdentity;
                  // Date-part identities are labelled with the segment type name, and any other
                  // calendar identity with the complete type name.
                  string calendarTypeName = reportingCalendarElementIdentity is DatePartCalendarElementIdentity
                     ? Strings.CalendarSegmentTypeName
                     : Strings.CalendarCompleteTypeName;

                  elementName = string.Format(
                     CultureInfo.CurrentCulture,
                     Strings.CalendarDescriptionWithTypeFormat,
                     calendarManager.GetDisplayText(reportingCalendarElementIdentity),
     calendarTypeName);

                  var reportCalendarElement = calendarManager.GetElement(reportingCalendarElementIdentity, this.reportDate);
                  if (reportCalendarElement != null)
                  {
                     description = string.Format(
                         CultureInfo.CurrentCulture,
                         Strings.ReviewCalendarToolTipTextFormat,
                         elementName,
                         reportCalendarElement.Name);

                     // Relative when a date-part identity says so or the identity is a relative
                     // calendar identity; every other resolved case is absolute.
                     isRelativeTime = (datePartCalendarElementIdentity?.IsRelative ?? false) || originalIdentity is RelativeCalendarElementIdentity;
                     isAbsoluteTime = !isRelativeTime;

                     // Example: an end date with OADate 100.0, duration rank 3 and a relative date
                     // part gives 100 × 1000 × 3 = 300000, while the same values for an absolute
                     // complete element give 100 × 1 × 3 = 300.
                     secondarySortOrder = reportCalendarElement.EndDate.ToOADate()
                       * GetCalendarElementSortMultiplier(isRelativeTime, !(datePartCalendarElementIdentity is null))
                       * reportCalendarElement.DurationType.Rank;
                  }
                  else
                  {
                     // Unresolved calendar elements keep both time flags false and a zero
                     // secondary sort order.
                     elementName = string.Format(
                        CultureInfo.CurrentCulture,
                        Strings.ReviewUnresolvedElementNameFormat,
                        elementName);

                     description = Strings.ReviewUnresolvedRelativeTimeElementToolTipText;
                  }
               }
               else
               {
                  // Non-calendar identities with no element are kept only when
                  // includeUnknownElements is true, and are then named with the shared
                  // unknown-element text.
                  if (!includeUnknownElements)
                  {
                     continue;
                  }
               }
            }
            else if (element is ReportCalendarElement calendarElement)
            {
               // Resolved calendar elements count as absolute and use multiplier 1.
               isAbsoluteTime = true;
               secondarySortOrder = calendarElement.EndDate.ToOADate()
                  * GetCalendarElementSortMultiplier(isRelative: false, isDatePart: false)
                  * calendarElement.DurationType.Rank;
            }

            // The provider may map the identity's type to another type; the original type is used
            // when it returns null.
            ReportElementType resolvedElementType =
              this.reportElementResultProvider.GetResolvedElementType(originalIdentity.ElementType) ??
              originalIdentity.ElementType;

            // Name precedence is the calendar text set above, then the element's display name,
            // then the unknown-element text.
            elementName = elementName ?? element?.DisplayName ?? ElvaVio.OfficeConnect.Reporting.Common.Strings.UnknownElementName;

            // Prefers the resolved element's own Id, so the group-membership check compares
            // groupElement against that Id rather than the supplied identity.
            var elementIdentity = element?.Id ?? originalIdentity;

            var elementInfo = new ElementInfo
            {
               Id = elementIdentity,
               Name = string.Format(
                  CultureInfo.CurrentCulture,
                  Strings.ReviewDisplayFormat,
                  resolvedElementType.Name,
                  elementName),

               SortOrder = resolvedElementType.SortOrder,
               SecondarySortOrder = secondarySortOrder,

               TypeName = resolvedElementType.Name,
               ElementName = elementName,
                IsInjected = originalIdentity is InjectedElementIdentity,
                IsRelativeTime = isRelativeTime,
                IsAbsoluteTime = isAbsoluteTime,
                Description = description,
                IsGroupMember = groupElement != null && groupElement == elementIdentity
            };

            suppliedElements.Add(elementInfo);
         }

         // After the two numeric keys, ties are broken by culture-aware comparison of the type
         // name and then the element name.
         return suppliedElements.OrderBy(x => x.SortOrder).ThenBy(x => x.SecondarySortOrder)
                   .ThenBy(x => x.TypeName, StringComparer.CurrentCulture).ThenBy(x => x.ElementName, StringComparer.CurrentCulture);
      }
      /// <summary>
      /// Returns 1 for absolute complete, 10 for relative complete, 100 for absolute date-part and
      /// 1000 for relative date-part calendar elements.
      /// </summary>
      private static int GetCalendarElementSortMultiplier(bool isRelative, bool isDatePart)
      {
          if (!isDatePart)
          {
              return isRelative ? 10 : 1;
          }
          return isRelative ? 1000 : 100;

      }
   }
}
