/*
 * Builds the descriptive text for report row and column cells and packages it as cell values for
 * the sheet. Each public GetDescription overload walks its inputs and turns each one into a
 * description string. It adds the non-empty strings, addressed at the input's cell, to a
 * CellValueItemAggregator and returns the first aggregated collection. Location inputs are first
 * resolved to their sheet's report part and wrapped as ApplyResultInfo, so both overloads share
 * the same text logic. That logic prefers a group name; otherwise it names the first element of
 * each element type in the criteria, using the result provider and calendar manager taken from the
 * session at construction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    public class ContentService : IContentService
    {
        private readonly DataInstance dataInstance;
        /// <summary>
        /// Built once from the session in the constructor and reused for every element-name lookup
        /// made through this instance.
        /// </summary>
        private readonly IReportElementResultProvider cache;
        private readonly ICalendarProvider calendarManager;
        private readonly OfficeConnect.DocumentModel.Document document;

        public ContentService(DataSession dataSession, OfficeConnect.DocumentModel.Document document)
        {
            if (dataSession == null)
            {
                throw new ArgumentNullException(nameof(dataSession));
            }

            this.dataInstance = dataSession.DataInstance;
            this.cache = new ReportElementResultProvider(dataSession);
            this.calendarManager = dataSession.CalendarManager;
            this.document = document ?? throw new ArgumentNullException(nameof(document));
        }

        /// <summary>
        /// Throws on a null or empty sequence. Entities that yield no text are skipped, so a
        /// non-empty input can still produce no items. Returns null when the aggregator returns
        /// null, otherwise the first collection it produced, or null if there is none.
        /// </summary>
        public CellValueItemCollection GetDescription(IEnumerable<ApplyResultInfo> entities)
        {
            if (entities.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(entities));
            }

            CellValueItemAggregator aggregator = new CellValueItemAggregator();
            foreach (var info in entities)
            {
                string description = this.GetDescriptionByApplyInfo(info);
                if (!string.IsNullOrEmpty(description))
                {
                    aggregator.AddItem(GetCellValueItem(description, info.Location));
                }
            }

            var cellValueItems = aggregator.GetCellValueItems();

            if (cellValueItems == null)
            {
                return null;
            }

            return cellValueItems.FirstOrDefault();
        }

        /// <summary>
        /// Same flow as the ApplyResultInfo overload, but each location is first resolved to the
        /// criteria of its report part.
        /// </summary>
        public CellValueItemCollection GetDescription(IEnumerable<Location> locations)
        {
            if (locations.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", nameof(locations));
            }

            CellValueItemAggregator aggregator = new CellValueItemAggregator();
            foreach (var location in locations)
            {
                string description = this.GetDescriptionByLocation(location);
                if (!string.IsNullOrEmpty(description))
                {
                    aggregator.AddItem(GetCellValueItem(description, location));
                }
            }

            var cellValueItems = aggregator.GetCellValueItems();

            if (cellValueItems == null)
            {
                return null;
            }

            return cellValueItems.FirstOrDefault();
        }

        private string GetDescriptionByLocation(Location location)
        {
            SheetInfo sheetInfo = LocationHelper.GetSheetInfo(location);
            // A location gives empty text, and is left out of the result, when it has no sheet
            // info, has an empty sheet key, or points to a sheet the document lacks.
            if (sheetInfo == default(SheetInfo))
            {
                return string.Empty;
            }

            OfficeConnect.DocumentModel.Sheet sheet = null;
            if (sheetInfo.SheetKey != Guid.Empty)
            {
                sheet = this.document.GetSheet(sheetInfo.SheetKey);
            }

            if (sheet == null)
            {
                return string.Empty;
            }

            // Sheets without a report definition give no text. A location with no report part
            // still goes on, with null criteria, and so ends up with no text.
            var reportSheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();
            if (reportSheetDefinition != null)
            {
                var reportPart = reportSheetDefinition.GetPart(location);
                return this.GetDescriptionByApplyInfo(new ApplyResultInfo() { Criteria = reportPart?.Criteria, GroupName = null, Location = location });
            }

            return string.Empty;
        }

        private static CellValueItem GetCellValueItem(string description, Location location)
        {
            // The location's cell address is converted to the form PartDescription uses before the
            // text value is attached.
            var cellAddress = PartDescription.GetCellAddress(LocationHelper.GetCellAddress(location));
            return new CellValueItem(cellAddress, new CellValue<string>(description), CellFormatting.Formatted);
        }

        /// <summary>
        /// Returns null when the target is neither a row nor a column, and empty text for the other
        /// dead ends. Callers treat both the same, since both fail their IsNullOrEmpty check. A
        /// non-empty group name takes precedence over the criteria.
        /// </summary>
        private string GetDescriptionByApplyInfo(ApplyResultInfo entity)
        {
            if (entity == null)
            {
                return string.Empty;
            }

            var targetLocationInfoIdentity = LocationHelper.GetTargetLocationInfoIdentity(entity.Location.LocationInfo);
            if (!IsRowOrColumn(targetLocationInfoIdentity))
            {
                return null;
            }

            if (!string.IsNullOrEmpty(entity.GroupName))
            {
                return entity.GroupName;
            }

            if (entity.Criteria == null)
            {
                return string.Empty;
            }

            // The criteria are resolved against the session's data instance; no element set means
            // no text.
            var elementSet = entity.Criteria.GetElementSet(dataInstance);
            if (elementSet == null)
            {
                return string.Empty;
            }

            return this.GetDescription(elementSet, cache);
        }

        /// <summary>
        /// Groups enabled and disabled element identities by element type and names only the first
        /// identity of each type. For example, one type holding A and a second type holding B and C
        /// gives A, the separator, B, and then the multiple-elements end text, because the second
        /// group has more than one item. Identities whose name can't be found are skipped without
        /// leaving a separator behind.
        /// </summary>
        private string GetDescription(
            ReportElementSet elementSet,
            IReportElementResultProvider cache)
        {
            var elementIdentitiesByType = elementSet.ElementIdentities(ReportElementFilterOptions.Enabled | ReportElementFilterOptions.Disabled)
                                                    .GroupBy(ei => ei.ElementType);
            StringBuilder builder = new StringBuilder();
            bool hasMoreThanOneGroup = false;

            foreach (var group in elementIdentitiesByType)
            {
                // Once any group has more than one item the flag stays set; later single-item
                // groups do not clear it.
                if (!hasMoreThanOneGroup)
                {
                    hasMoreThanOneGroup = group.HasMoreThanOneItem();
                }

                var identity = group.FirstOrDefault();

                if (identity != null)
                {
                    var node = cache.GetNode(identity);
                    string name = null;
                    if (node != null)
                    {
                        name = node.Value.Name;
                    }

                    // Calendar identities fall back to the calendar manager's display text when
                    // the cached node gives no name.
                    if (string.IsNullOrEmpty(name))
                    {
                        // We need a special case for calendar elements
                        var calendarIdentity = identity as ReportingCalendarElementIdentity;
                        if (calendarIdentity != null)
                        {
                            name = this.calendarManager.GetDisplayText(calendarIdentity);
                        }
                    }

                    if (!string.IsNullOrEmpty(name))
                    {
                        // The separator goes only between names, never before the first one.
                        if (builder.Length > 0)
                        {
                            builder.Append(Strings.ApplyTextElementGroupSeparator);
                        }

                        builder.Append(name);
                    }
                }
            }

            if (hasMoreThanOneGroup)
            {
                builder.Append(Strings.ApplyTextMultipleElementsEndText);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Compares the identity against the row and column location-info identities only.
        /// </summary>
        private static bool IsRowOrColumn(global::ElvaVio.Common.Identity locationInfoIdentity)
        {
            return ((global::ElvaVio.Common.Identity)LocationInfo.RowLocationInfoIdentity == locationInfoIdentity)
                   || ((global::ElvaVio.Common.Identity)LocationInfo.ColumnLocationInfoIdentity == locationInfoIdentity);
        }
    }
}
