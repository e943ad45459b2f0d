/*
 * Builds the tree of report content (elements, labels and suppressions) that applies to the cell,
 * row or column a user selected on a report sheet. SetContext must run first. It loads the last
 * retrieved report elements from the data session, asks a CriteriaProvider for the properties and
 * criteria at the location, and stores them in fields. Items then reads those fields to build up
 * to seven root sections in order: Net, Cell, Row, Column, Sheet, Book and user defaults. It skips
 * any section that ends up empty, gives every added item a running index and sibling links, and
 * remembers each root's expanded state between builds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.TaskPane;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Spreadsheet;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Helper class to build a collection of report content tree items based on a specified location and report document.
    /// </summary>
    internal class ReportContentTreeHelper
    {
        /// <summary>
        /// Taken from the document in SetContext and passed to every ElementInfoHelper created
        /// while building element items.
        /// </summary>
        private DateTime reportDate;
        /// <summary>
        /// Kind of location last passed to SetContext. SelectionMatchesContentSection compares it
        /// with a section to decide which items may be deleted, viewed or flagged as relative or
        /// absolute time. It is set before the early return in SetContext, so it is updated even
        /// when no elements are available.
        /// </summary>
        private LocationInfoIdentity locationIdentity;
        private readonly DataSession dataSession;
        private readonly ILocationManager locationManager;
        /// <summary>
        /// Null until SetContext finds retrieved elements; while it is null, Items returns an empty
        /// collection.
        /// </summary>
        private ReportElementResult elementResult;
        /// <summary>
        /// Set only for a cell selection, where it bundles the cell, row, column, sheet, book and
        /// user default values copied into the fields below.
        /// </summary>
        private CombinedProperties combinedProperties;
        private CoordinateProperties cellProperties;
        private CoordinateProperties rowProperties;
        private CoordinateProperties columnProperties;
        /// <summary>
        /// Sheet, book and user default criteria are filled only for a cell selection. Row and
        /// column selections leave them null, so those sections are skipped.
        /// </summary>
        private ReportCriteria sheetCriteria;
        private ReportCriteria bookCriteria;
        private ReportCriteria userDefaultsCriteria;
        /// <summary>
        /// Wraps elementResult and is shared by the CriteriaProvider context and by each
        /// ElementInfoHelper, so both read the same retrieved elements.
        /// </summary>
        private ReportElementResultProvider reportElementResultProvider;
        /// <summary>
        /// Book name and sheet id of the last context, used to resolve suppression locations into
        /// sheet addresses.
        /// </summary>
        private string bookName;
        private Guid sheetId;
        /// <summary>
        /// Running index handed out by AddChildItem, reset to zero by Items on every build.
        /// Children are added before their parent is attached, so each parent is numbered after its
        /// children. For example, in a Net root holding an elements node with two elements, the
        /// elements get 0 and 1, the elements node gets 2, and the root comes after any label or
        /// suppression items.
        /// </summary>
        private int currentItemIndex;
        /// <summary>
        /// Expanded state of each root section, starting with Net and Cell open. CreateRootItem and
        /// UserDefaults overwrite some entries on each build, and a handler on every root writes
        /// back the user's own expand or collapse. The state therefore lasts across builds of the
        /// same helper.
        /// </summary>
        private readonly Dictionary<ReportSection, bool> rootItemsExpandedState = new Dictionary<ReportSection, bool>()
                                                                                      {
                                                                                          { ReportSection.Net, true },
                                                                                          { ReportSection.Cell, true },
                                                                                          { ReportSection.Row, false },
                                                                                          { ReportSection.Column, false },
                                                                                          { ReportSection.Sheet, false },
                                                                                          { ReportSection.Book, false },
                                                                                          { ReportSection.UserDefault, false },
                                                                                      };

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportContentTreeHelper"/> class.
        /// </summary>
        /// <param name="dataSession">An object that enables weak coupling to the Reporting Framework.</param>
        /// <param name="locationManager">A collection of locations based on the sheets within a workbook.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="dataSession"/> is null.
        /// <para>-or-</para>
        /// <paramref name="locationManager"/> is null.
        /// </exception>
        public ReportContentTreeHelper(DataSession dataSession, ILocationManager locationManager)
        {
            // Both dependencies are required. The data session supplies elements, the calendar
            // manager, the data instance and label display text, and the location manager is
            // handed to every CriteriaProvider.
            this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            this.locationManager = locationManager ?? throw new ArgumentNullException(nameof(locationManager));
        }

        /// <summary>
        /// Sets the context used to gather the criteria defined at various levels within a report document.
        /// </summary>
        /// <param name="document">A document containing the report definition.</param>
        /// <param name="bookName">The name of the book.</param>
        /// <param name="sheet">An object that represents the current sheet within the current workbook.</param>
        /// <param name="location">An object that represents the location of the cell, row, or column clicked.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="document"/> is null.
        /// <para>-or-</para>
        /// <paramref name="sheet"/> is null.
        /// <para>-or-</para>
        /// <paramref name="location"/> is null.
        /// </exception>
        /// <exception cref="ArgumentException"><paramref name="bookName"/> is null or empty.</exception>
        public void SetContext(ReportDocumentDefinition document, string bookName, Sheet sheet, Location location)
        {
            // All four arguments are validated before any field changes, so a rejected call leaves
            // the previous context intact.
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (string.IsNullOrEmpty(bookName))
            {
                throw new ArgumentException(@"Value can't be null or empty.", nameof(bookName));
            }

            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            // Timing events are keyed by the sheet id so the outer event and its two sub-events
            // can be matched.
            TimingEventSource.Log.EventStarted(Common.EventType.ReportContentTree, sheet.Id.ToString());

            locationIdentity = location.LocationInfo.TargetIdentity;

            TimingEventSource.Log.SubEventStarted(Common.EventType.ReportContentTree, Common.EventType.GetElementsAtLocation, sheet.Id.ToString());

            // Uses the elements from the last retrieval rather than fetching new ones. A null
            // result leaves elementResult null, and the method returns with the other fields still
            // holding the previous context; Items ignores them because it checks elementResult
            // first.
            elementResult = dataSession.GetElements(GetElementsOption.LastRetrieved);

            TimingEventSource.Log.SubEventCompleted(Common.EventType.ReportContentTree, Common.EventType.GetElementsAtLocation, sheet.Id.ToString());

            if (elementResult == null)
            {
                return;
            }

            reportElementResultProvider = new ReportElementResultProvider(elementResult);

            TimingEventSource.Log.SubEventStarted(Common.EventType.ReportContentTree, Common.EventType.GetCriteriaAtLocation, sheet.Id.ToString());

            // A new CriteriaProvider is built for every context, combining the document
            // definition, this workbook's locations and a report context over the retrieved
            // elements.
            var criteriaProvider = new CriteriaProvider(
                bookName,
                document,
                locationManager,
                dataSession.CalendarManager,
                new ReportContext(dataSession.DataInstance, reportElementResultProvider, true),
                dataSession.DataInstance.DataAdapterId);

            reportDate = document.ReportDate;
            this.bookName = bookName;
            sheetId = sheet.Id;

            // Clears all property and criteria fields so values from an earlier selection cannot
            // leak into this one. For example, a row selection must not still show the cell and
            // book criteria of the previous cell.
            ResetProperties();

            // Only cell, row and column locations fill any fields. Any other location kind leaves
            // all of them null, and Items then returns no sections.
            switch (location.LocationInfo.TargetIdentity)
            {
                case var locationInfoType when locationInfoType == LocationInfo.CellLocationInfoIdentity:
                    var sheetDefinition = sheet.GetDefinition<ReportSheetDefinition>();

                    // Without a report sheet definition the properties stay null and the tree
                    // stays empty.
                    if (sheetDefinition == null)
                    {
                        return;
                    }

                    // Caching is used only for sheets not flagged as very large. The cache is
                    // cleared right after the single lookup, so it never outlives this call.
                    var useCache = sheetDefinition.IsVeryLargeSheet == false;

                    if (useCache)
                    {
                        criteriaProvider.EnableCaching(sheet.Id);
                    }

                    combinedProperties = criteriaProvider.GetCellProperties(sheet, location, true, true);

                    if (useCache)
                    {
                        criteriaProvider.ClearCache(sheet.Id);
                    }

                    // If GetCellProperties returns null, every field stays null and each section
                    // turns out empty.
                    cellProperties = combinedProperties?.CellProperties;
                    rowProperties = combinedProperties?.RowProperties;
                    columnProperties = combinedProperties?.ColumnProperties;
                    sheetCriteria = combinedProperties?.SheetCriteria;
                    bookCriteria = combinedProperties?.BookCriteria;
                    userDefaultsCriteria = combinedProperties?.UserDefaultCriteria;
                    break;
                // Row and column selections read just their own coordinate properties. The
                // combined, cell, sheet, book and user default fields stay null, so only the Row
                // or Column section can appear.
                case var locationInfoType when locationInfoType == LocationInfo.RowLocationInfoIdentity:
                    rowProperties = criteriaProvider.GetProperties(sheet, location);
                    break;
                case var locationInfoType when locationInfoType == LocationInfo.ColumnLocationInfoIdentity:
                    columnProperties = criteriaProvider.GetProperties(sheet, location);
                    break;
            }

            TimingEventSource.Log.SubEventCompleted(Common.EventType.ReportContentTree, Common.EventType.GetCriteriaAtLocation, sheet.Id.ToString());

            TimingEventSource.Log.EventCompleted(Common.EventType.ReportContentTree, sheet.Id.ToString());
        }

        /// <summary>
        /// Gets a collection of report content tree items based on a specified location.
        /// </summary>
        public ObservableCollection<TreeItem> Items
        {
            get
            {
                // A fresh collection is built on every read, so each get rebuilds the whole tree
                // from the stored fields.
                var tree = new ObservableCollection<TreeItem>();

                // Sections come back null when they have nothing to show. Only non-null roots are
                // added, so only they get indices and sibling links.
                void AddTree(ReportContentTreeItem item)
                {
                    if (item != null)
                    {
                        AddChildItem(tree, item);
                    }
                }

                if (elementResult == null)
                {
                    return tree;
                }

                // Resetting the counter makes indices start at zero for each build rather than
                // continuing from the previous one.
                currentItemIndex = 0;

                // This order fixes both the display order of the sections and the order in which
                // their items are numbered.
                AddTree(Net);
                AddTree(Cell);
                AddTree(Row);
                AddTree(Column);
                AddTree(Sheet);
                AddTree(Book);
                AddTree(UserDefaults);

                return tree;
            }
        }

        #region Properties

        private ReportContentTreeItem Net
        {
            get
            {
                // Net is omitted when there are no combined properties. It is also omitted when
                // there are no cell properties and HasSingleCoordinateProperties is not explicitly
                // false; a missing object propagates as null, which also counts. So Net appears
                // when the cell has its own properties, or when HasSingleCoordinateProperties is
                // false even without cell properties.
                if (combinedProperties?.CellProperties == null && combinedProperties?.HasSingleCoordinateProperties != false)
                {
                    return null;
                }

                // The merged Properties stand in as the coordinate properties. The combined object
                // is passed as well, so CreateTargetTreeItem can apply its early exit and take the
                // Net branch for labels and suppressions.
                return CreateTargetTreeItem(
                    combinedProperties.Properties,
                    combinedProperties,
                    Strings.ReviewNetNodeName,
                    ReportSection.Net);
            }
        }

        /// <summary>
        /// Cell, Row and Column pass no combined properties, so the early exit in
        /// CreateTargetTreeItem never applies to them. They rely on the empty-children check
        /// instead, which means their root is still created and CreateRootItem still updates the
        /// expanded state.
        /// </summary>
        private ReportContentTreeItem Cell => CreateTargetTreeItem(
            cellProperties,
            null,
            Strings.ReviewCellNodeName,
            ReportSection.Cell);

        private ReportContentTreeItem Row => CreateTargetTreeItem(
            rowProperties,
            null,
            Strings.ReviewRowNodeName,
            ReportSection.Row);

        private ReportContentTreeItem Column => CreateTargetTreeItem(
            columnProperties,
            null,
            Strings.ReviewColumnNodeName,
            ReportSection.Column);

        /// <summary>
        /// Sheet and Book show only criteria, through CreateGeneralItem, and vanish when those are
        /// null or yield no elements.
        /// </summary>
        private ReportContentTreeItem Sheet => CreateGeneralItem(sheetCriteria, ReportSection.Sheet, Strings.ReviewSheetNodeName);

        private ReportContentTreeItem Book => CreateGeneralItem(bookCriteria, ReportSection.Book, Strings.ReviewBookNodeName);

        /// <summary>
        /// Leaves elementResult, its provider and the location identity untouched; SetContext
        /// replaces those separately.
        /// </summary>
        private void ResetProperties()
        {
            combinedProperties = null;
            cellProperties = null;
            rowProperties = null;
            columnProperties = null;
            sheetCriteria = null;
            bookCriteria = null;
            userDefaultsCriteria = null;
        }

        private ReportContentTreeItem UserDefaults
        {
            get
            {
                // User default criteria are only filled for a cell selection, so this section
                // never appears for rows or columns.
                if (userDefaultsCriteria == null)
                {
                    return null;
                }

                // Expanded only when the selection is a cell. This overrides whatever the user
                // chose last time, because the root created next reads this entry.
                rootItemsExpandedState[ReportSection.UserDefault] = SelectionMatchesContentSection(ReportSection.Cell);

                return CreateGeneralItem(userDefaultsCriteria, ReportSection.UserDefault, Strings.ReviewUserDefaultNodeName);
            }
        }

        #endregion

        #region Tree building

        /// <summary>
        /// Builds a root holding only an elements node, excluding unknown elements and applying no
        /// group element. A root left with no children is dropped and null returned.
        /// </summary>
        private ReportContentTreeItem CreateGeneralItem(ReportCriteria criteria, ReportSection type, string name)
        {
            if (criteria == null)
            {
                return null;
            }

            var parent = CreateRootItem(name, type);

            CreateElementsTree(criteria, type, false, parent, null);

            return parent.Children.Count == 0 ? null : parent;
        }

        /// <summary>
        /// The CombinedProperties parameter shadows the cellProperties field; it is non-null only
        /// for the Net section.
        /// </summary>
        private ReportContentTreeItem CreateTargetTreeItem(
            CoordinateProperties coordinateProperties,
            CombinedProperties cellProperties,
            string name,
            ReportSection section)
        {
            // Applies only when combined properties are given, that is, for Net. With no
            // coordinate properties, or ones with neither criteria nor properties, Net is skipped
            // before any root is created.
            if ((coordinateProperties == null || (!coordinateProperties.HasCriteria && !coordinateProperties.HasProperties)) && cellProperties != null)
            {
                return null;
            }

            // A root for a coordinate that is part of a hierarchy is tagged as a hierarchy member.
            var parent = CreateRootItem(name, section, coordinateProperties?.IsInHierarchy ?? false);

            // Target sections include unknown elements and pass the coordinate's group element;
            // general sections do neither.
            CreateElementsTree(coordinateProperties?.Criteria, section, true, parent, coordinateProperties?.GroupElement);

            // Net reads labels and suppressions through the combined overload, which also gathers
            // row and column suppressions. Other sections use only their own coordinate.
            if (section == ReportSection.Net)
            {
                CreateNonCriteriaItems(cellProperties, section, parent);
            }
            else
            {
                CreateNonCriteriaItems(coordinateProperties, section, parent);
            }

            // A root that received neither an elements node nor any non-criteria item is dropped.
            if (parent.Children.Count == 0)
            {
                return null;
            }

            if (section == ReportSection.Net)
            {
                // Only the Net root is marked as a selectable group.
                parent.IsSelectableGroup = true;
            }

            return parent;
        }

        private ReportContentTreeItem CreateRootItem(string text, ReportSection section, bool isInHierarchy = false)
        {
            // Net is forced open on every build. Cell, Row and Column are forced open when they
            // match the selection but otherwise keep their stored state, so they are never forced
            // closed here. Sheet, Book and UserDefault use the stored state unchanged.
            switch (section)
            {
                case ReportSection.Net:
                    rootItemsExpandedState[section] = true;
                    break;
                case ReportSection.Cell:
                case ReportSection.Row:
                case ReportSection.Column:
                    if (SelectionMatchesContentSection(section))
                    {
                        rootItemsExpandedState[section] = true;
                    }

                    break;
            }

            var rootItem = new ReportContentTreeItem(text)
            {
                Section = section,
                IsExpanded = rootItemsExpandedState[section]
            };

            if (isInHierarchy)
            {
                rootItem.ItemType = ItemType.HierarchyMember;
                rootItem.ItemTypeDescription = Strings.HierarchyItemDescription;
            }

            // Writes the user's expand or collapse back into the dictionary so the next build of
            // the same helper restores it. The lambda captures section, so each root updates only
            // its own entry.
            rootItem.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(TreeItem.IsExpanded))
                {
                    rootItemsExpandedState[section] = rootItem.IsExpanded;
                }
            };

            return rootItem;
        }

        private void CreateElementsTree(
            ReportCriteria criteria,
            ReportSection section,
            bool includeUnknownElements,
            ReportContentTreeItem parent,
            ReportElementIdentity groupElement)
        {
            if (criteria == null)
            {
                return;
            }

            // An intermediate elements node collects the criteria items. It is attached to the
            // root only if at least one element was added, so empty criteria leave no node and
            // consume no index.
            var elementsRootItem = new ReportContentTreeItem(Strings.ReviewElementsNodeName, section, parent)
            {
                Section = section
            };

            CreateReportCriteriaTreeItems(criteria, section, includeUnknownElements, elementsRootItem, groupElement);

            if (elementsRootItem.Children.Count > 0)
            {
                AddChildItem(parent, elementsRootItem);
            }
        }

        /// <summary>
        /// Net overload: labels and label suppressions come from the merged Properties, and
        /// suppressions come from the static overload that also reads row and column suppressions.
        /// </summary>
        private void CreateNonCriteriaItems(CombinedProperties cellProperties, ReportSection section, ReportContentTreeItem parent)
        {
            // Nothing is added unless the merged properties exist and report HasProperties.
            if (cellProperties?.Properties == null || !cellProperties.Properties.HasProperties)
            {
                return;
            }

            var selectionMatchesContentSection = SelectionMatchesContentSection(section);
            var labelItems = BuildLabelItems(cellProperties.Properties, section, selectionMatchesContentSection, parent);

            var suppressionsItems = BuildSuppressionItems(cellProperties, section, parent);

            var suppressionLocationsItems = BuildLabelSuppressionItems(
                cellProperties.Properties,
                section,
                selectionMatchesContentSection,
                parent);

            var combinedItems = labelItems.Concat(suppressionsItems).Concat(suppressionLocationsItems);

            // Labels and suppressions are merged and sorted by display name in the current
            // culture, so the kinds are interleaved alphabetically rather than grouped.
            foreach (var item in combinedItems.OrderBy(x => x.Name, StringComparer.CurrentCulture))
            {
                AddChildItem(parent, item);
            }
        }

        private void CreateNonCriteriaItems(CoordinateProperties coordinateProperties, ReportSection section, ReportContentTreeItem parent)
        {
            if (coordinateProperties == null || !coordinateProperties.HasProperties)
            {
                return;
            }

            // canView is true only when the section matches the selection, and is passed on for
            // labels and label suppressions.
            var canView = SelectionMatchesContentSection(section);
            var labelItems = BuildLabelItems(coordinateProperties, section, canView, parent);
            var combinedItems = labelItems.Concat(BuildSuppressionItems(coordinateProperties, section, parent))
                                          .Concat(BuildLabelSuppressionItems(coordinateProperties, section, canView, parent));

            foreach (var item in combinedItems.OrderBy(x => x.Name, StringComparer.CurrentCulture))
            {
                AddChildItem(parent, item);
            }
        }

        private void CreateReportCriteriaTreeItems(
            ReportCriteria criteria,
            ReportSection section,
            bool includeUnknownElements,
            ReportContentTreeItem parent,
            ReportElementIdentity groupElement)
        {
            // A new helper is created for each call, over the same retrieved elements and report
            // date.
            var helper = new ElementInfoHelper(dataSession, reportElementResultProvider, reportDate);

            // Users can only delete content for the selected target
            var selectionMatchesContentSection = SelectionMatchesContentSection(section);
            var reportElementsInfo = helper.GetReportElementsInfo(criteria, includeUnknownElements, groupElement, false);

            foreach (var elementInfo in reportElementsInfo)
            {
                // Injected elements are never deletable. The relative and absolute time flags are
                // set only in the section matching the selection, while every element item can be
                // found.
                var item = new ReportContentTreeItem(elementInfo.Name, elementInfo.Id, parent)
                {
                    CanDelete = selectionMatchesContentSection && !elementInfo.IsInjected,
                    CanFind = true,
                    IsInjected = elementInfo.IsInjected,
                    ContentType = ContentType.Element,
                    Section = section,
                    IsRelativeTime = selectionMatchesContentSection && elementInfo.IsRelativeTime,
                    IsAbsoluteTime = selectionMatchesContentSection && elementInfo.IsAbsoluteTime,
                    Description = elementInfo.Description,
                    ItemType = elementInfo.IsGroupMember ? ItemType.GroupMember : ItemType.None,
                    ItemTypeDescription = elementInfo.IsGroupMember ? Strings.GroupItemDescription : string.Empty
                };

                AddChildItem(parent, item);
            }
        }

        private IEnumerable<ReportContentTreeItem> BuildLabelItems(
            CoordinateProperties coordinateProperties,
            ReportSection section,
            bool canView,
            ReportContentTreeItem parent)
        {
            // Yields at most one item, and none when the coordinate has no label.
            if (coordinateProperties?.Label == null)
            {
                yield break;
            }

            yield return new ReportContentTreeItem(
                string.Format(CultureInfo.CurrentCulture, Strings.ReviewDisplayFormat, Strings.ReviewLabelDefinition, coordinateProperties.Label.GetDisplayText(dataSession)),
                coordinateProperties.Label,
                parent)
            {
                // In both callers canView equals the same selection check used for CanDelete, so a
                // label is either both deletable and viewable or neither.
                ContentType = ContentType.Label,
                Section = section,
                CanDelete = SelectionMatchesContentSection(section),
                CanView = canView
            };
        }

        private IEnumerable<ReportContentTreeItem> BuildSuppressionItems(CoordinateProperties coordinateProperties, ReportSection section, ReportContentTreeItem parent)
        {
            // Yields nothing unless at least one of the three suppression flags has a value.
            if (coordinateProperties == null || !HasSuppressions(coordinateProperties?.Suppressions))
            {
                yield break;
            }

            var suppressions = coordinateProperties.Suppressions ?? new PartSuppressions();
            var selectionMatchesContentSection = SelectionMatchesContentSection(section);

            // Up to three items are yielded: rounding first, then zero and null suppression, each
            // only when that flag has a value. Each item carries the whole suppressions object.
            if (suppressions.SuppressRounding != null)
            {
                yield return new ReportContentTreeItem(string.Format(CultureInfo.CurrentCulture, Strings.ReviewDisplayFormat, Strings.ReviewSuppressRounding, GetSuppressionDisplayText(suppressions.SuppressRounding)), suppressions, parent)
                {
                    ContentType = ContentType.RoundingSuppression,
                    Section = section,
                    CanDelete = selectionMatchesContentSection,
                    CanView = selectionMatchesContentSection
                };
            }

            if (suppressions.SuppressZero != null)
            {
                // Any section other than Row gets the column wording.
                var suppressZeroLabel = section == ReportSection.Row ? Strings.HideRowWithAllZeros : Strings.HideColumnWithAllZeros;

                yield return new ReportContentTreeItem(string.Format(CultureInfo.CurrentCulture, Strings.ReviewDisplayFormat, suppressZeroLabel, GetSuppressionDisplayText(suppressions.SuppressZero)), suppressions, parent)
                {
                    ContentType = ContentType.ZeroSuppression,
                    Section = section,
                    CanDelete = selectionMatchesContentSection,
                    CanView = selectionMatchesContentSection
                };
            }

            if (suppressions.SuppressNull != null)
            {
                var suppressNullLabel = section == ReportSection.Row ? Strings.HideRowWithNoData : Strings.HideColumnWithNoData;

                yield return new ReportContentTreeItem(string.Format(CultureInfo.CurrentCulture, Strings.ReviewDisplayFormat, suppressNullLabel, GetSuppressionDisplayText(suppressions.SuppressNull)), suppressions, parent)
                {
                    ContentType = ContentType.NullSuppression,
                    Section = section,
                    CanDelete = selectionMatchesContentSection,
                    CanView = selectionMatchesContentSection
                };
            }
        }

        /// <summary>
        /// Net overload. Once the merged properties exist, the rounding item is always yielded,
        /// showing the undefined text when no rounding flag is set. Row and column zero and null
        /// suppressions follow, each only when set, giving up to five items. These items set
        /// neither CanDelete nor CanView, and all carry the merged cell suppressions rather than
        /// the row or column ones.
        /// </summary>
        private static IEnumerable<ReportContentTreeItem> BuildSuppressionItems(CombinedProperties cellProperties, ReportSection section, ReportContentTreeItem parent)
        {
            if (cellProperties?.Properties == null)
            {
                yield break;
            }

            // Substitutes an empty suppressions object so the rounding item can still be built
            // when none are defined.
            var suppressions = cellProperties.Properties.Suppressions ?? new PartSuppressions();

            yield return new ReportContentTreeItem(string.Format(CultureInfo.CurrentCulture, Strings.ReviewDisplayFormat, Strings.ReviewSuppressRounding, GetSuppressionDisplayText(suppressions.SuppressRounding)), suppressions, parent)
            {
                ContentType = ContentType.RoundingSuppression,
                Section = section
            };

            if (cellProperties.RowProperties?.Suppressions != null)
            {
                if (cellProperties.RowProperties.Suppressions.SuppressZero != null)
                {
                    yield return
                        new ReportContentTreeItem(
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Strings.ReviewDisplayFormat,
                                Strings.HideRowWithAllZeros,
                                GetSuppressionDisplayText(cellProperties.RowProperties.Suppressions.SuppressZero)),
                            suppressions,
                            parent)
                        {
                            ContentType = ContentType.ZeroSuppression,
                            Section = section
                        };
                }

                if (cellProperties.RowProperties.Suppressions.SuppressNull != null)
                {
                    yield return
                        new ReportContentTreeItem(
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Strings.ReviewDisplayFormat,
                                Strings.HideRowWithNoData,
                                GetSuppressionDisplayText(cellProperties.RowProperties.Suppressions.SuppressNull)),
                            suppressions,
                            parent)
                        {
                            ContentType = ContentType.NullSuppression,
                            Section = section
                        };
                }
            }

            if (cellProperties.ColumnProperties?.Suppressions != null)
            {
                if (cellProperties.ColumnProperties.Suppressions.SuppressZero != null)
                {
                    yield return
                        new ReportContentTreeItem(
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Strings.ReviewDisplayFormat,
                                Strings.HideColumnWithAllZeros,
                                GetSuppressionDisplayText(cellProperties.ColumnProperties.Suppressions.SuppressZero)),
                            suppressions,
                            parent)
                        {
                            ContentType = ContentType.ZeroSuppression,
                            Section = section
                        };
                }

                if (cellProperties.ColumnProperties.Suppressions.SuppressNull != null)
                {
                    yield return
                        new ReportContentTreeItem(
                            string.Format(
                                CultureInfo.CurrentCulture,
                                Strings.ReviewDisplayFormat,
                                Strings.HideColumnWithNoData,
                                GetSuppressionDisplayText(cellProperties.ColumnProperties.Suppressions.SuppressNull)),
                            suppressions,
                            parent)
                        {
                            ContentType = ContentType.NullSuppression,
                            Section = section
                        };
                }
            }
        }

        private IEnumerable<ReportContentTreeItem> BuildLabelSuppressionItems(CoordinateProperties coordinateProperties, ReportSection section, bool canView, ReportContentTreeItem parent)
        {
            // Comparing with false bails out both when any part of the chain is null, since null
            // is not false, and when the location list is empty.
            if (coordinateProperties?.Suppressions?.SuppressionLocations.IsNullOrEmpty() != false)
            {
                yield break;
            }

            // A single item summarizes all suppression locations as a compressed list of row
            // numbers.
            yield return new ReportContentTreeItem(
                string.Format(CultureInfo.CurrentCulture, Strings.ReviewDisplayFormat, Strings.ReviewLabelSuppression, GetSuppressionLocationsDescription(coordinateProperties.Suppressions)),
                coordinateProperties.Suppressions,
                parent)
            {
                ContentType = ContentType.LabelSuppression,
                CanDelete = SelectionMatchesContentSection(section),
                CanView = canView,
                Section = section
            };
        }

        private void AddChildItem(TreeItem parent, TreeItem child)
        {
            AddChildItem(parent.Children, child);
        }

        private void AddChildItem(ObservableCollection<TreeItem> items, TreeItem child)
        {
            // Links the child and the current last item to each other as siblings; the first child
            // in a collection gets no previous sibling.
            if (items.Count > 0)
            {
                var previousSibling = items[items.Count - 1];

                child.PreviousSibling = previousSibling;
                previousSibling.NextSibling = child;
            }

            // One counter serves all levels, so indices are unique across the whole tree, not per
            // parent.
            child.Index = currentItemIndex++;
            items.Add(child);
        }
        #endregion

        #region Common methods

        /// <summary>
        /// Maps the selected location kind to the one section it owns: cell to Cell, row to Row,
        /// column to Column and sheet to Sheet. Net, Book and UserDefault never match, so their
        /// items are never deletable.
        /// </summary>
        private bool SelectionMatchesContentSection(ReportSection section)
        {
            switch (locationIdentity)
            {
                case var locationInfoType when locationInfoType == LocationInfo.CellLocationInfoIdentity:
                    return section == ReportSection.Cell;
                case var locationInfoType when locationInfoType == LocationInfo.RowLocationInfoIdentity:
                    return section == ReportSection.Row;
                case var locationInfoType when locationInfoType == LocationInfo.ColumnLocationInfoIdentity:
                    return section == ReportSection.Column;
                case var locationInfoType when locationInfoType == LocationInfo.SheetLocationInfoIdentity:
                    return section == ReportSection.Sheet;
                default:
                    return false;
            }
        }

        private static string GetSuppressionDisplayText(bool? value)
        {
            // Tri-state: true and false map to the yes and no texts, and a missing value maps to
            // the undefined text.
            return value.HasValue ? (value.Value ? Strings.AttributeValueTypeYes : Strings.AttributeValueTypeNo) : Strings.AttributeValueTypeUndefined;
        }

        private static bool HasSuppressions(PartSuppressions suppressions)
        {
            // A flag counts when it has any value, so an explicit false still makes the
            // suppressions count as present.
            return suppressions != null && (suppressions.SuppressZero != null || suppressions.SuppressNull != null || suppressions.SuppressRounding != null);
        }

        private string GetSuppressionLocationsDescription(PartSuppressions suppressions)
        {
            // Turns the suppression locations into a short list of row numbers, joining runs of
            // consecutive rows.
            var suppressLocationsStr = new StringBuilder();

            var containsHyphen = false;

            // Each stored location is resolved against this helper's book and sheet through
            // LocationManager.Instance. Only rows above zero are kept, in the order the lookup
            // returns them.
            var rowArray = LocationManager.Instance
                                          .GetLocations(suppressions.SuppressionLocations
                                                                    .Select(l => LocationHelper.GetLocationInfo(bookName, sheetId, l.LocationInfo)))
                                          .Select(l => LocationHelper.GetCellAddress(l).Row)
                                          .Where(a => a > 0)
                                          .ToArray();

            // For rows 3, 4, 5, 8: at 3 the next row is 4, so 3 and the colon separator are
            // written and a run starts. 4 is skipped inside the run. At 5 the next row is 8, so 5
            // and the comma separator are written and the run ends. 8 is last and written alone.
            // Only ascending steps of exactly one form a run, and an empty list gives an empty
            // string.
            for (var i = 0; i < rowArray.Length; i++)
            {
                var streamRow = rowArray[i];

                if (i + 1 < rowArray.Length)
                {
                    if (rowArray[i + 1] == streamRow + 1)
                    {
                        if (!containsHyphen)
                        {
                            suppressLocationsStr.Append(streamRow);
                            suppressLocationsStr.Append(Strings.ColonSeparator);
                            containsHyphen = true;
                        }

                        // Rows inside a run are skipped, so only its first and last rows are
                        // written.
                        continue;
                    }

                    suppressLocationsStr.Append(streamRow);
                    suppressLocationsStr.Append(Strings.CommaSeparator);
                    containsHyphen = false;
                }
                else
                {
                    // The last row closes the text without a trailing separator.
                    suppressLocationsStr.Append(streamRow);
                }
            }

            return suppressLocationsStr.ToString();
        }
        #endregion
    }
}
