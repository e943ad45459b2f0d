/*
 * Holds independent validation rules that each implement IBusinessRule and answer one question
 * about a pending apply, paste, copy, find-and-replace or group-replace action. Each rule takes
 * its inputs in the constructor and keeps them in readonly fields. It does no work until IsValid
 * is called. IsValid builds a RuleResult whose ErrorMessage comes from the Strings resources, or
 * from a caller-supplied message in ContiguousLocationsRule, and is only set when the result is
 * invalid. Location sequences are stored as given and enumerated each time IsValid runs, so a lazy
 * sequence is evaluated at check time, not at construction. The two compatibility rules walk from
 * each location to its sheet, report definition and part in the document model before judging it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.Spreadsheet;

using DataAdapter = ElvaVio.Reporting.DataAdapter;

#endregion

namespace ElvaVio.OfficeConnect.Reporting.Services
{
    /// <summary>
    /// Validation rule for checking the types of cells, rows and columns passed in.
    /// </summary>
    internal class LocationTypeValidationRule : IBusinessRule
    {
        #region Fields (1)
        /// <summary>
        /// Locations whose cell types must all agree; null is rejected by the constructor.
        /// </summary>
        private readonly IEnumerable<ILocationInfo> locationInfos;
        #endregion

        #region Constructors (1)

        public LocationTypeValidationRule(IEnumerable<ILocationInfo> locations)
        {
            locationInfos = locations ?? throw new ArgumentNullException(nameof(locations));
        }
        #endregion

        #region Methods (1)

        public RuleResult IsValid()
        {
            var isValid = true;
            // Each location is mapped to its cell type and the types are grouped, so the group
            // count is the number of distinct types; for example a row and a column give two
            // groups and the rule fails.
            if (locationInfos.Select(LocationHelper.GetCellType).GroupBy(x => x).HasMoreThanOneItem())
            {
                isValid = false;
            }
            
            return new RuleResult
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyErrorMultipleLocationTypesValidation
            };
        } 
        #endregion
    }

    /// <summary>
    /// Fails when no locations are supplied, so an apply action has at least one target.
    /// </summary>
    internal class LocationSelectionRule : IBusinessRule
    {
        #region Fields (1)
        private readonly IEnumerable<ILocationInfo> locationInfos;
        #endregion

        #region Constructors (1)

        public LocationSelectionRule(IEnumerable<ILocationInfo> locations)
        {
            locationInfos = locations ?? throw new ArgumentNullException(nameof(locations));
        }
        #endregion

        #region Methods (1)

        public RuleResult IsValid()
        {
            var isValid = false;
            // Any() stops at the first element, so a lazy sequence is only enumerated as far as
            // one item.
            if (locationInfos.Any())
            {
                isValid = true;
            }

            return new RuleResult
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyErrorInvalidLocationSelection
            };
        } 
        #endregion
    }

    /// <summary>
    /// Validation rule for checking compatability between existing selection and current selection of rows using report criteria.
    /// </summary>
    internal class ApplyCompatibilityRule : IBusinessRule
    {
        #region Fields (3)
        /// <summary>
        /// Locations to check, the document they belong to, and whether elements (true) or labels
        /// (false) are being applied.
        /// </summary>
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly OfficeConnect.DocumentModel.Document document;
        private readonly bool elementsBeingApplied;
        #endregion

        #region Constructors (2)

        /// <summary>
        /// Defaults elementsBeingApplied to true, so this overload checks an element apply.
        /// </summary>
        public ApplyCompatibilityRule(IEnumerable<ILocationInfo> locations,
            OfficeConnect.DocumentModel.Document document) :
            this(locations, document, true)
        {
        }

        public ApplyCompatibilityRule(IEnumerable<ILocationInfo> locations,
            OfficeConnect.DocumentModel.Document document, bool elementsBeingApplied)
        {
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            // A null document is accepted here and makes IsValid skip every check and report
            // valid.
            this.document = document;
            this.elementsBeingApplied = elementsBeingApplied;
        } 
        #endregion

        #region Methods (1)

        /// <summary>
        /// Stops at the first conflicting part, and the flags set there choose which of three
        /// messages is returned.
        /// </summary>
        public RuleResult IsValid()
        {
            bool isValid = true;
            bool isLabelCellError = false;

            if (document != null)
            {
                // The location infos are resolved into location objects first, because a report
                // definition looks up its part from a location, not from the info.
                foreach (var location in LocationManager.Instance.GetLocations(locations))
                {
                    var locationInfo = location.LocationInfo;
                    var sheetInfo = LocationHelper.GetSheetInfo(locationInfo);
                    // A default sheet info or an empty sheet key means the location is not tied to
                    // a sheet, so it is skipped and cannot fail the rule.
                    if (sheetInfo != default(SheetInfo) && sheetInfo.SheetKey != Guid.Empty)
                    {
                        var sheet = document.GetSheet(sheetInfo.SheetKey);
                        if (sheet != null)
                        {
                            var reportDefinition = sheet.GetDefinition<DocumentModel.ReportSheetDefinition>();
                            if (reportDefinition != null)
                            {
                                // Locations whose sheet has no report definition, or that map to
                                // no part, are skipped as compatible.
                                var part = reportDefinition.GetPart(location);

                                if (part != null)
                                {
                                    // Applying elements conflicts with labels or suppression
                                    // locations already on the part; applying labels conflicts
                                    // with criteria or selection-property suppressions.
                                    if (elementsBeingApplied)
                                    {
                                        //Check whether the part already has labels.
                                        if (part.IsLabel)
                                        {
                                            // Marks a label conflict so the label message is
                                            // chosen below.
                                            isValid = false;
                                            isLabelCellError = true;
                                            break;
                                        }
                                        else if (part.Suppressions.SuppressionLocations!=null
                                            && part.Suppressions.SuppressionLocations.Any())
                                        {
                                            isValid = false;
                                            // Cleared explicitly so that a suppression conflict
                                            // selects the suppression message.
                                            isLabelCellError = false;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        //Check whether the part already has elements.
                                        if (part.IsCriteria)
                                        {
                                            // Both conflicts in the label branch share one
                                            // message, so no flag is needed here.
                                            isValid = false;
                                            break;
                                        }
                                        //Check whether the part has suppression criteria.
                                        else if (part.Suppressions.HasSelectionProperties)
                                        {
                                            isValid = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // isLabelCellError only affects the message in the element branch; the label branch
            // always uses one message.
            if (elementsBeingApplied)
            {
                return new RuleResult
                {
                    IsValid = isValid,
                    ErrorMessage = isValid ? null : ( isLabelCellError ? Strings.ApplyErrorCantAddElementWithLabel :
                    Strings.ApplyErrorCantAddElementWithLabelSuppression )
                };
            }

            return new RuleResult
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyErrorCantAddLabelWithElement
            };
        }
        #endregion
    }

    /// <summary>
    /// Validation rule for checking whether the selection applied to a cell (or merge area) is valid or not.
    /// </summary>
    internal class RowColumnCellSelectionRule : IBusinessRule
    {
        #region Fields (1)
        private readonly IEnumerable<ILocationInfo> locationInfos;
        #endregion

        #region Constructors (1)

        public RowColumnCellSelectionRule(IEnumerable<ILocationInfo> locationInfos)
        {
            this.locationInfos = locationInfos ?? throw new ArgumentNullException(nameof(locationInfos));
        }
        #endregion

        #region Methods (1)

        /// <summary>
        /// Succeeds only when every location is a row, column or cell; an empty sequence passes
        /// because All is true for no items.
        /// </summary>
        public RuleResult IsValid()
        {
            bool isValid = false;

            if (locationInfos.All(LocationHelper.IsRowColumnOrCell))
            {
                isValid = true;
            }

            // No ErrorMessage is assigned here, even when the rule fails.
            return new RuleResult
            {
                IsValid = isValid
            };
        } 
        #endregion
    }

    /// <summary>
    /// Validation rule for applying selection properties across rows of current template, given grid selection.
    /// </summary>
    public class SelectionPropertyCompatibilityRule : IBusinessRule
    {
        #region Fields (2)
        /// <summary>
        /// A null document is accepted and makes IsValid report valid without checking any
        /// location.
        /// </summary>
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly OfficeConnect.DocumentModel.Document document;
        #endregion

        #region Constructors (1)

        public SelectionPropertyCompatibilityRule(IEnumerable<ILocationInfo> locations,
            OfficeConnect.DocumentModel.Document document)
        {
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.document = document;
        } 
        #endregion

        #region Methods (1)

        /// <summary>
        /// Uses the same sheet and part lookup as ApplyCompatibilityRule, but only rejects parts
        /// that are labels or that already have suppression locations.
        /// </summary>
        public RuleResult IsValid()
        {
            var isValid = true;
            var isLabelCellError = false;

            if (document != null)
            {
                foreach (var location in LocationManager.Instance.GetLocations(locations))
                {
                    var locationInfo = location.LocationInfo;
                    var sheetInfo = LocationHelper.GetSheetInfo(locationInfo);
                    if (sheetInfo != default(SheetInfo) && sheetInfo.SheetKey != Guid.Empty)
                    {
                        var sheet = document.GetSheet(sheetInfo.SheetKey);
                        if (sheet != null)
                        {
                            var reportDefinition = sheet.GetDefinition<DocumentModel.ReportSheetDefinition>();
                            if (reportDefinition != null)
                            {
                                var part = reportDefinition.GetPart(location);

                                if (part != null)
                                {
                                    //Check whether the part already has labels.
                                    if (part.IsLabel)
                                    {
                                        // The label flag picks the label message; a suppression
                                        // conflict leaves it false and gets the suppression
                                        // message.
                                        isValid = false;
                                        isLabelCellError = true;
                                        break;
                                    }
                                    else if (!part.Suppressions.SuppressionLocations.IsNullOrEmpty())
                                    {
                                        isValid = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // When valid the message is null; otherwise the flag chooses between the label and
            // suppression messages.
            return new RuleResult
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : ( isLabelCellError ? Strings.ApplyErrorCantAddSelectionPropertyWithLabel :
                Strings.ApplyErrorCantAddSelectionPropertyWithLabelSuppresions )
            };
        }

        #endregion
    }

    /// <summary>
    /// Validation rule for checking whether selection corresponds to single row or column.
    /// </summary>
    internal class SingleRowOrColumnSelectionRule : IBusinessRule
    {
        #region Fields (1)
        private readonly IEnumerable<ILocationInfo> locationInfos;
        #endregion

        #region Constructors (1)

        public SingleRowOrColumnSelectionRule(IEnumerable<ILocationInfo> locationInfos)
        {
            this.locationInfos = locationInfos ?? throw new ArgumentNullException(nameof(locationInfos));
        }
        #endregion

        #region Methods (1)

        public RuleResult IsValid()
        {
            var isValid = false;

            // Needs exactly one location, and that location must be a row or a column; for example
            // one cell, or two rows, fail.
            if (locationInfos.HasOnlyOneItem() && locationInfos.Any(LocationHelper.IsRowOrColumn))
            {
                isValid = true;
            }

            // Unlike most rules here, a valid result carries string.Empty rather than null.
            return new RuleResult
            {
                IsValid = isValid,
                ErrorMessage = isValid ?
                string.Empty : Strings.ApplyErrorCanOnlyApplyGroupToSingleLocation
            };
        } 
        #endregion
    }

    /// <summary>
    /// Judges a tree item selection from the counts carried on an ApplyActionInput, without looking
    /// at the items.
    /// </summary>
    internal class TreeItemSelectionRule : IBusinessRule
    {
        private readonly DocumentModel.Actions.ApplyActionInput input;

        public TreeItemSelectionRule(DocumentModel.Actions.ApplyActionInput input)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
        }

        /// <summary>
        /// Fails on an empty selection, on any non-selectable item, on a mix of items that allow
        /// and prevent several per coordinate, or on more than one preventing item aimed at a
        /// single location.
        /// </summary>
        public RuleResult IsValid()
        {
            var isValid = true;

            var isTargetingSingleLocation = input.TotalLocationCount == 1;

            // For example TotalCount 3, NonSelectableItemCount 0, AllowMultiplePerCoordinateCount
            // 1 and PreventMultiplePerCoordinateCount 1 fails on the mix; TotalLocationCount 1
            // with PreventMultiplePerCoordinateCount 2 fails on the last test.
            if (input.TotalCount == 0
                || input.NonSelectableItemCount > 0
                || ((input.AllowMultiplePerCoordinateCount > 0) 
                    && input.PreventMultiplePerCoordinateCount > 0)
                    || (isTargetingSingleLocation 
                        && input.PreventMultiplePerCoordinateCount > 1))
            {
                isValid = false;
            }

            return new RuleResult
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.ApplyInvalidTreeItemSelection
            };
        }
    }

    /// <summary>
    /// Validation rule for pasting the existing data being copied
    /// </summary>
    public class CellPasteRule: IBusinessRule
    {
        #region Fields (2)
        /// <summary>
        /// Target locations and the copied or cut definitions being pasted; both are required.
        /// </summary>
        private readonly IEnumerable<ILocationInfo> locations;
        private readonly Clients.Interfaces.CopyDefinitionInfo copyDefinitionInfo;
        #endregion

        #region Constructors (1)

        public CellPasteRule(IEnumerable<ILocationInfo> locations,
            Clients.Interfaces.CopyDefinitionInfo copyDefinitionInfo)
        {
            this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
            this.copyDefinitionInfo = copyDefinitionInfo ?? throw new ArgumentNullException(nameof(copyDefinitionInfo));
        } 
        #endregion

        #region Methods (1)

        /// <summary>
        /// Compares the shape of the copied data with the shape of the paste targets, where shape
        /// means whether any location resolves to the cell identity.
        /// </summary>
        public RuleResult IsValid()
        {
            var isValid = true;
            // Copied definitions with a null LocationInfo are ignored when deciding whether the
            // copy holds a cell.
            var isCopyShapeSelected = copyDefinitionInfo.ReportDefinitions.Any(
                                                d => (d.LocationInfo != null) &&
                                                (LocationHelper.GetTargetLocationInfoIdentity(d.LocationInfo) == LocationInfo.CellLocationInfoIdentity));
            var isTargetShapeSelected = locations.Any(l => LocationHelper.GetTargetLocationInfoIdentity(l) == LocationInfo.CellLocationInfoIdentity);
            // Counts every copied definition, including ones skipped above for a null
            // LocationInfo.
            var sourceCellsCount = copyDefinitionInfo.ReportDefinitions.Count();
            // True when the target count differs from the source count. For example, 3 sources
            // pasted on 3 targets give false, and then the shapes pass whatever they are.
            var isCopyShapeCountDifferent = !(locations.Count() == sourceCellsCount);

            //If copy and target both of cell types, skip validation
            if (isCopyShapeCountDifferent && isCopyShapeSelected != isTargetShapeSelected)
            { 
                // For example two copied cells pasted onto three row targets fail, because the
                // counts differ and only the copy side is cell-shaped.
                isValid = false;
            }

            // The message depends on whether the clipboard content came from a cut or a copy.
            return new RuleResult
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null :
                copyDefinitionInfo.IsCutOperation ? Strings.InvalidPasteShapeSelectedAfterCut:
                        Strings.InvalidPasteShapeSelectedAfterCopy
            };
        }
        #endregion
    }

    /// <summary>
    /// Checks that a set of locations forms a rectangular block: every row uses the same columns,
    /// with optional row gaps and optional column gaps.
    /// </summary>
    public class ContiguousLocationsRule : IBusinessRule
    {
        #region Fields (4)
            /// <summary>
            /// allowGaps permits skipped rows; allowCellGaps, only used together with allowGaps,
            /// also permits gaps between columns.
            /// </summary>
            private readonly IEnumerable<ILocationInfo> locations;
            private readonly bool allowGaps;
            private readonly string errorMessage;
            private readonly bool allowCellGaps;
        #endregion

        #region Constructors (2)

            /// <summary>
            /// Uses the generic noncontiguous-locations resource as the message and allows cell
            /// gaps.
            /// </summary>
            public ContiguousLocationsRule( IEnumerable<ILocationInfo> locations, bool allowGaps ) : this( locations, Properties.Resources.NoncontiguousLocationsGenericError, allowGaps ) { }

            /// <summary>
            /// Chains to the full constructor with allowCellGaps set to true.
            /// </summary>
            public ContiguousLocationsRule(IEnumerable<ILocationInfo> locations, string errorMessage, bool allowGaps) : this( locations, errorMessage, allowGaps, true ) { }

            public ContiguousLocationsRule(IEnumerable<ILocationInfo> locations, string errorMessage, bool allowGaps, bool allowCellGaps)
            {
                this.locations = locations ?? throw new ArgumentNullException(nameof(locations));
                this.errorMessage = errorMessage;
                this.allowGaps = allowGaps;
                this.allowCellGaps = allowCellGaps;
            } 
        #endregion

        #region Methods (2)

            /// <summary>
            /// An empty sequence is valid and is kept out of ValidCheck, which calls First() and
            /// would throw on no items.
            /// </summary>
            public RuleResult IsValid()
            {
                var isValid = !locations.Any() || ValidCheck( locations );
                return new RuleResult
                {
                    IsValid = isValid,
                    ErrorMessage = isValid ? null : errorMessage
                };
            }

            /// <summary>
            /// Walks the cells in row order and tracks, per column of the first row, whether the
            /// current row has used it yet.
            /// </summary>
            private bool ValidCheck(IEnumerable<ILocationInfo> locationInfo)
            {
                // OrderBy is lazy, so GetCellAddress runs again for each of First() and the
                // foreach below.
                var addresses = locationInfo.Select( i => LocationHelper.GetCellAddress( i ) ).OrderBy( a => a.Row );
                Dictionary<int, bool> columns = new Dictionary<int, bool>();

                // Starting true when both kinds of gap are allowed skips every column-gap check;
                // otherwise the check runs once, at the first new row.
                bool hasCellGaps = allowGaps && allowCellGaps;
                // Column keys from the first row, taken once and reused to reset the flags for
                // each new row.
                int[] allColumns = null;

                // Cells on this row set up the column set that every later row must match.
                var firstRow = addresses.First().Row;
                var rowIndex = firstRow;

                foreach( var cell in addresses )
                {
                    if(cell.Row == firstRow)
                    {
                        columns[cell.Column] = true;
                    }
                    else
                    {
                        
                        // A later row may only use columns seen on the first row; for example
                        // first-row columns 1 and 2 and a later cell in column 3 fail.
                        if( !columns.ContainsKey( cell.Column ) )
                        {
                            //The column wasn't found in the first section of rows - all columns must match.
                            return false;
                        }

                        //Check that the latest row addition is sequential (no column gaps)
                        int rowGap = cell.Row - rowIndex;
                        // A positive difference means this cell opens a new row, so the previous
                        // row is checked for completeness before the flags are reset.
                        if( rowGap > 0 )
                        {
                            //Check for a row gap
                            if( rowGap > 1)
                            {
                                //If gaps are allowed and cell gaps are allowed or if col is static, then continue
                                if( !allowGaps || ( !allowCellGaps && cell.Column != 0 ) )
                                {
                                    // For example rows 1 and 3 with allowGaps false give a gap of
                                    // 2 and fail; with allowGaps true and allowCellGaps false the
                                    // skip is only accepted in column 0.
                                    return false;
                                }
                            }

                            //Check the existing columns are present in the new row.
                            if( columns.Any( c => !c.Value ) )
                            {
                                // A column still false here was missing from the row just
                                // finished, so that row did not span the full width.
                                return false;
                            }

                            //Once there is a gap in a row, row gaps will always be disallowed. A check is done to stop side-effects of the allowGaps variable being wrongly set. 
                            if( !hasCellGaps )
                            {
                                // The first row's columns are tested for holes once, because every
                                // later row must use the same columns.
                                if(ColumnsContainGaps())
                                {
                                    return false;
                                }
                                // Set after the first pass so the column-gap test is not repeated
                                // for later rows.
                                hasCellGaps = true;
                            }
                            
                            // The key set is snapshotted once. Later rows cannot add keys because
                            // the column check above rejects unknown columns.
                            if( allColumns == null )
                            {
                                //Record the first row for validation
                                allColumns = columns.Keys.ToArray();
                            }

                            //Clear column selection with new row iteration
                            for(int i=0; i < allColumns.Length; i++)
                            {
                                // Every known column is set to false so the next row must mark
                                // each one again.
                                columns[allColumns[i]] = false;
                            }

                            //Begin a new column section
                            rowIndex = cell.Row;
                        }

                        // Marks the column as present in the current row; duplicates of a cell
                        // just set it again.
                        columns[cell.Column] = true;
                    }
                }

                bool columnsContainGaps = false;
                // Only computed when no check ran in the loop, for example when every cell is on
                // the first row.
                if(!hasCellGaps)
                {
                    columnsContainGaps = ColumnsContainGaps();
                }

                //Check, when cell gaps aren't allowed, that if rowIndex has moved then there are no column gaps
                if( allowCellGaps || !( rowIndex != 0 & columnsContainGaps ) )
                {
                    //Check, when row gaps aren't allowed, if any columns are left over
                    if( allowGaps || !columnsContainGaps )
                    {
                        // Passes only when the last row used every column; for example first-row
                        // columns 1 and 2 then a last row with only column 1 fail.
                        return !columns.Any( c => !c.Value );
                    }
                }

                // Reached when cell gaps are disallowed, rowIndex is not 0 and the columns have
                // holes, or when row gaps are disallowed and the columns have holes; for example
                // one row with columns 1 and 3 and allowGaps false.
                return false;

                // Starts at the smallest column and steps up Count minus one times, so the keys
                // must be consecutive; for {1,3} it looks for 2 and finds a gap, for {1,2,3} it
                // finds 2 and 3 and reports none.
                bool ColumnsContainGaps()
                {
                    if( columns.Count > 1)
                    {
                        int first = columns.Keys.Min();
                        for( int i = 1; i < columns.Count; i++ )
                        {
                            if( !columns.ContainsKey( ++first ) )
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
            }
        #endregion
    }

    /// <summary>
    /// Validation rule for checking for whether the clipboard is empty on copy
    /// </summary>
    public class ClipboardEmptyRule : IBusinessRule
    {
        #region Fields (1)
        /// <summary>
        /// Clipboard whose IsEmpty flag decides the rule; null is rejected.
        /// </summary>
        private readonly Clients.Interfaces.IClipboardClient<Clients.Interfaces.CopyDefinitionInfo> clipboardClient;
        #endregion

        #region Constructors (1)

        public ClipboardEmptyRule(Clients.Interfaces.IClipboardClient<Clients.Interfaces.CopyDefinitionInfo> clipboardClient)
        {
            this.clipboardClient = clipboardClient ?? throw new ArgumentNullException(nameof(clipboardClient));
        } 
        #endregion

        #region Methods (1)

        public RuleResult IsValid()
        {
            // Reads IsEmpty when the rule runs, so it reflects the clipboard at check time.
            var isValid = !clipboardClient.IsEmpty;

            return new RuleResult
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.CopiedDataNotFound
            };
        }
        #endregion
    }

    /// <summary>
    /// Checks that items selected to be found and replaced are different in Find and Replace View
    /// </summary>
    internal class FindAndReplaceEntitiesDifferRule : IBusinessRule
    {
        #region Fields (2)

            /// <summary>
            /// Entities selected to find; required.
            /// </summary>
            private readonly IEnumerable<DataAdapter.EntityIdentity> findIdentities;

            /// <summary>
            /// Entities selected as replacements; the constructor accepts null here.
            /// </summary>
            private readonly IEnumerable<DataAdapter.EntityIdentity> replaceIdentities;

        #endregion

        #region Constructors (1)

            public FindAndReplaceEntitiesDifferRule(
                IEnumerable<DataAdapter.EntityIdentity> findIdentities,
                IEnumerable<DataAdapter.EntityIdentity> replaceIdentities )
            {
                if( findIdentities == null )
                {
                    throw new ArgumentNullException( nameof( findIdentities ) );
                }

                this.findIdentities = findIdentities;
                this.replaceIdentities = replaceIdentities;
            }

        #endregion

        #region Methods (1)

            public RuleResult IsValid()
            {
                var isValid = true;

                // SetEquals ignores order and duplicates, so find {A, B} and replace {B, A, A}
                // count as the same selection and fail; an empty or null replace set, as
                // IsNullOrEmpty reports it, passes.
                if ( !replaceIdentities.IsNullOrEmpty() && new HashSet<DataAdapter.EntityIdentity>( findIdentities ).SetEquals( replaceIdentities ) )
                {
                     isValid = false;
                }

                return new RuleResult
                {
                    IsValid = isValid,
                    ErrorMessage = isValid ? null : Strings.FindReplaceSameSelection
                };
            }
        #endregion
    }

    /// <summary>
    /// Validation rule for checking whether replaced identity conflicts between the primary and secondary members
    /// </summary>
    internal class ReportGroupReplaceSecondaryWithPrimaryRule : IBusinessRule
    {
        #region Fields (2)
        /// <summary>
        /// Replace request and the report group it targets; both are required.
        /// </summary>
        private readonly DocumentModel.Actions.ReplaceActionInput input;
        private readonly DocumentModel.ReportGroup reportGroup;
        #endregion

        #region Constructors (1)

        public ReportGroupReplaceSecondaryWithPrimaryRule(DocumentModel.Actions.ReplaceActionInput input,
            DocumentModel.ReportGroup reportGroup)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            this.reportGroup = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));
        } 
        #endregion

        #region Methods (1)

        /// <summary>
        /// Rejects new identities that already belong to the group's primary members or to the
        /// first-level children of its first primary entity.
        /// </summary>
        public RuleResult IsValid()
        {
            var isValid = true;

            // With no new identities there is nothing to compare, so the rule passes.
            if (!input.NewIdentities.IsNullOrEmpty())
            {
                // All primary element sets are flattened into one set so any overlap can be found
                // in one call.
                var targetPrimaryEntities = new HashSet<DataAdapter.EntityIdentity>(reportGroup.PrimaryElementSets
                    .SelectMany(s => s));

                isValid = !targetPrimaryEntities.Overlaps(input.NewIdentities);

                //The group only has one primary member, so check if it's the same as the secondaries
                if (isValid)
                {
                    // Only the first primary entity identity is looked up; the secondaries checked
                    // next are that node's direct children.
                    var primaryElement = input.ReportElementResultProvider
                            .GetNode(reportGroup.PrimaryEntityIdentities.FirstOrDefault());

                    // When no node is found, the set is empty and the second check cannot fail.
                    var firstLevelSecondaryEntities = new HashSet<DataAdapter.EntityIdentity>(primaryElement?.Children
                            .Select(n => n.Value?.Id) ?? Enumerable.Empty<DataAdapter.EntityIdentity>());

                    // For example a new identity equal to a direct child of the primary node
                    // fails, even if it is not a primary member.
                    isValid = !firstLevelSecondaryEntities.Overlaps(input.NewIdentities);
                }
            }

            return new RuleResult
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.NoReplacementMadeBecauseItWouldBreakGroupMessage
            };
        } 
        #endregion
    }

    /// <summary>
    /// Validation rule for checking whether replaced identity conflicts with the primary member set
    /// </summary>
    internal class ReportGroupReplacePrimaryMemberRule : IBusinessRule
    {
        #region Fields (2)
        private readonly DocumentModel.Actions.ReplaceActionInput input;
        private readonly DocumentModel.ReportGroup reportGroup;
        #endregion

        #region Constructors (1)

        public ReportGroupReplacePrimaryMemberRule(DocumentModel.Actions.ReplaceActionInput input,
            DocumentModel.ReportGroup reportGroup)
        {
            this.input = input ?? throw new ArgumentNullException(nameof(input));
            this.reportGroup = reportGroup ?? throw new ArgumentNullException(nameof(reportGroup));
        } 
        #endregion

        #region Methods (1)

        /// <summary>
        /// When new identities are present, fails if any existing identity being replaced is
        /// already in the group's primary element sets.
        /// </summary>
        public RuleResult IsValid()
        {
            var isValid = true;

            if (!input.NewIdentities.IsNullOrEmpty())
            {
                // Flattens every primary element set into one set for the overlap test below.
                var originalMemberSet = new HashSet<DataAdapter.EntityIdentity>(reportGroup.PrimaryElementSets
                    .SelectMany(s => s));

                //We don't want to replace identities when the identity is already in the main list of primaries
                isValid = !originalMemberSet.Overlaps(input.ExistingIdentities);
            }

            // Shares its message with ReportGroupReplaceSecondaryWithPrimaryRule, so callers
            // cannot tell from the text which check failed.
            return new RuleResult
            {
                IsValid = isValid,
                ErrorMessage = isValid ? null : Strings.NoReplacementMadeBecauseItWouldBreakGroupMessage
            };
        } 
        #endregion
    }
}
