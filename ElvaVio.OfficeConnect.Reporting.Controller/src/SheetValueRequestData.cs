/*
 * Collects what is gathered while scanning one report sheet before its value requests go out:
 * default and restricted elements, column element types, postponed and override rows, and the
 * requests themselves. Callers fill it through the Add methods and query it through the Is
 * methods. ValueRequests then applies the collected defaults and restricted types to each stored
 * request and caches the result. Override rows are grouped by the set of entity identities they
 * carry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    internal class SheetValueRequestData
    {
        private readonly HashSet<ReportElementType> columnTypes = new HashSet<ReportElementType>();
        private readonly Dictionary<IdentitySet, RequestOverrideRowSet> overrideRows = new Dictionary<IdentitySet, RequestOverrideRowSet>();
        private readonly HashSet<ReportElementType> defaultTypes = new HashSet<ReportElementType>();
        private readonly HashSet<int> overrideRowNumbers = new HashSet<int>();
        private readonly HashSet<ReportElementIdentity> defaults = new HashSet<ReportElementIdentity>();
        private readonly HashSet<ReportElementType> restrictedTypes = new HashSet<ReportElementType>();
        private readonly HashSet<int> postponedRows = new HashSet<int>();
        /// <summary>
        /// Each request keeps its own flag for whether the sheet defaults are added to it when
        /// ValueRequests is built.
        /// </summary>
        private readonly List<(ReportValueRequest Request, bool AddDefaults)> requestData = new List<(ReportValueRequest request, bool AddDefaults)>();
        /// <summary>
        /// Stays null until the first Calendar default arrives; HasCalendarDefaults and
        /// CalendarDefaults treat null as empty.
        /// </summary>
        private List<ReportElementIdentity> calendarDefaults;

        private bool isContextOnColumn;
        private bool isCalendarOnColumn;
        private readonly ReportElementHelper elementHelper;
        /// <summary>
        /// Cache for ValueRequests; AddValueRequest sets it back to null so the next read rebuilds
        /// it.
        /// </summary>
        private Collection<ReportValueRequest> valueRequests;

        public SheetValueRequestData(Guid reportId, DataInstance instance, DateTime reportDate, ElvaVio.OfficeConnect.DocumentModel.Sheet sheet, ReportElementHelper elementHelper)
        {
            this.ReportId = reportId;
            this.Instance = instance;
            this.ReportDate = reportDate;
            this.Sheet = sheet;
            this.elementHelper = elementHelper ?? throw new ArgumentNullException(nameof(elementHelper));
        }

        public Guid ReportId { get; }

        public IEnumerable<ReportElementIdentity> Defaults { get { return this.defaults; } }

        public bool HasCalendarDefaults { get { return this.calendarDefaults?.Count > 0; } }

        public IEnumerable<ReportElementIdentity> CalendarDefaults { get { return this.calendarDefaults ?? Enumerable.Empty<ReportElementIdentity>(); } }

        public DataInstance Instance { get; }

        public bool IncludeZeroResults { get; set; }

        public Collection<ReportMessage> Messages { get; } = new Collection<ReportMessage>();

        public bool SheetHasCriteria { get; set; }

        public DateTime ReportDate { get; }

        public ElvaVio.OfficeConnect.DocumentModel.Sheet Sheet { get; }

        /// <summary>
        /// Records the identity, and its element type for IsDefaultType. A Calendar identity also
        /// goes into the calendar list, which is a plain list, so a repeated Calendar identity
        /// appears there twice.
        /// </summary>
        public void AddDefault(ReportElementIdentity identity)
        {
            this.defaults.Add(identity);
            this.defaultTypes.Add(identity.ElementType);
            if (identity.ElementType.KnownElementType == KnownElementType.Calendar)
            {
                if (this.calendarDefaults == null)
                {
                    this.calendarDefaults = new List<ReportElementIdentity>();
                }

                this.calendarDefaults.Add(identity);
            }
        }

        public void AddRestrictedType(ReportElementType elementType)
        {
            if (elementType == null)
            {
                throw new ArgumentNullException(nameof(elementType));
            }

            this.restrictedTypes.Add(elementType);
        }

        public void AddPostponedRow(int row)
        {
            this.postponedRows.Add(row);
        }

        /// <summary>
        /// Once a Calendar or Context type has been seen, the matching flag is set to true, and
        /// nothing in this class sets it back to false; IsColumnType relies on these flags.
        /// </summary>
        public void AddColumnTypes(IEnumerable<ReportElementType> types)
        {
            foreach (ReportElementType type in types)
            {
                this.columnTypes.Add(type);
                if (!this.isCalendarOnColumn && (type.KnownElementType == KnownElementType.Calendar))
                {
                    this.isCalendarOnColumn = true;
                }

                if (!this.isContextOnColumn && (type.KnownElementType == KnownElementType.Context))
                {
                    this.isContextOnColumn = true;
                }
            }
        }

        /// <summary>
        /// Beyond exact membership, Calendar and Context are linked. A Calendar type counts when
        /// any Calendar or Context type is on the columns, and a Context type counts when a
        /// Calendar type is. For example, after adding only one Context type, any Calendar type
        /// returns true, while a different Context type returns false.
        /// </summary>
        public bool IsColumnType(ReportElementType type)
        {
            if (!this.columnTypes.Contains(type))
            {
                if ((type.KnownElementType != KnownElementType.Calendar || !this.isCalendarOnColumn && !this.isContextOnColumn) &&
                    (type.KnownElementType != KnownElementType.Context || !this.isCalendarOnColumn))
                {
                    return false;
                }
            }

            return true;
        }

        public void AddValueRequest(ReportValueRequest request)
        {
            this.AddValueRequest(request, false);
        }

        /// <summary>
        /// A request is kept only when every axis has at least one coordinate; otherwise it is
        /// dropped without notice. A request with no axes is kept, since All is true on an empty
        /// sequence.
        /// </summary>
        public void AddValueRequest(ReportValueRequest request, bool addDefaults)
        {
            if (request.Axes.All(a => a.Coordinates.Any()))
            {
                this.requestData.Add((request, addDefaults));
                this.valueRequests = null;
            }
        }

        /// <summary>
        /// Built lazily from requestData. Each request gets the sheet defaults if its flag is set,
        /// then the restricted types, then every restricted element of those types as a default.
        /// The same request objects are changed in place. Defaults or restricted types added after
        /// a read are not applied until a later AddValueRequest clears the cache.
        /// </summary>
        public Collection<ReportValueRequest> ValueRequests
        {
            get
            {
                if (this.valueRequests == null)
                {
                    this.valueRequests = new Collection<ReportValueRequest>();
                    foreach ((ReportValueRequest request, bool addDefaults) in this.requestData)
                    {
                        if (addDefaults)
                        {
                            foreach (ReportElementIdentity identity in this.Defaults)
                            {
                                request.AddDefault(identity);
                            }
                        }

                        request.SetRestrictedTypes(this.restrictedTypes);
                        foreach (ReportElementType type in this.restrictedTypes)
                        {
                            foreach (ReportElement element in this.elementHelper.GetRestrictedElements(type))
                            {
                                request.AddDefault(element.Id, true);
                            }
                        }

                        this.valueRequests.Add(request);
                    }
                }

                return this.valueRequests;
            }
        }

        public IEnumerable<KeyValuePair<IdentitySet, RequestOverrideRowSet>> OverrideRows { get { return this.overrideRows; } }

        /// <summary>
        /// Rows whose identity sets are equal, in any order, land in one RequestOverrideRowSet. The
        /// row number is also recorded, so IsOverrideRow can answer without searching the groups.
        /// </summary>
        public void AddOverrideRow(HashSet<EntityIdentity> identities, CoordinateProperties rowProperties, IEnumerable<ReportElementType> elementTypes)
        {
            RequestOverrideRowSet rowSet;
            IdentitySet identitySet = new IdentitySet(identities);
            if (!this.overrideRows.TryGetValue(identitySet, out rowSet))
            {
                rowSet = new RequestOverrideRowSet();
                this.overrideRows.Add(identitySet, rowSet);
            }

            rowSet.Coordinates.Add(rowProperties);
            rowSet.Types.UnionWith(elementTypes);
            this.overrideRowNumbers.Add(rowProperties.CoordinateAddress.Row);
        }

        public bool IsDefaultType(ReportElementType type)
        {
            return this.defaultTypes.Contains(type);
        }

        public bool IsPostponedRow(int row)
        {
            return this.postponedRows.Contains(row);
        }

        public bool IsOverrideRow(int rowNumber)
        {
            return this.overrideRowNumbers.Contains(rowNumber);
        }
    }
}
