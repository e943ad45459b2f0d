namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using Common;
    using ElvaVio.Common;
    using DocumentModel;
    using DocumentModel.Actions;
    using OfficeConnect.Common;
    using ElvaVio.Reporting.DataAdapter;
    using Reporting.Controller;

    /// <summary>
    /// Desktop or Web Criteria Service base class meant to be implemented 
    /// by web and desktop services.
    /// </summary>
    public abstract class ReportCriteriaService : IReportCriteriaService
    {
        /// <summary>
        /// Report Criteria may be enabled or disabled.  
        /// </summary>
        const ReportElementFilterOptions EnabledOrDisabled = ReportElementFilterOptions.Enabled | ReportElementFilterOptions.Disabled;

        /// <summary>
        /// The current definition.
        /// </summary>
        protected abstract ICriteriaDefinition Definition { get; }

        /// <summary>
        /// A missing definition reads as disabled.
        /// </summary>
        public bool IsCriteriaEnabled => Definition?.IsCriteriaEnabled ?? false;
        public ReportCriteria Criteria => Definition?.Criteria;

        readonly DataSession session;

        public event EventHandler<PropertyChangedEventArgs> TreeItemPropertyChanged;


        /// <summary>
        /// Initializes a new instance of the <see cref="ReportCriteriaService"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        /// <exception cref="ArgumentNullException">session</exception>
        protected ReportCriteriaService(DataSession session)
        {
            this.session = session ?? throw new ArgumentNullException(nameof(session));
        }

        /// <summary>
        /// Gets the elements tree.
        /// </summary>
        /// <param name="includeParentTypes">if set to <c>true</c> include parent types.</param>
        /// <returns></returns>
        public ObservableCollection<TreeItem> GetElementsTree(bool includeParentTypes)
        {
            return GetElementsTreeInternal(includeParentTypes);
        }

        /// <summary>
        /// Gets the elements tree including parent types.
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<TreeItem> GetElementsTree()
        {
            return GetElementsTreeInternal(true);
        }


        /// <summary>
        /// Retrieves the tree of elements that will populate the element selector tree.
        /// </summary>
        /// <param name="includeParentTypes"></param>
        /// <returns></returns>
        ObservableCollection<TreeItem> GetElementsTreeInternal(bool includeParentTypes)
        {
            var tree = new ObservableCollection<TreeItem>();

            // Each early return yields an empty collection rather than null, so callers can always
            // bind the result.
            if (Criteria?.HasElementSets != true)
            {
                return tree;
            }

            var elementSet = GetElementSet(Criteria);
            if (elementSet.Count == 0)
            {
                return tree;
            }

            // Elements are requested with the EnableElements option. A null result means there is
            // nothing to build.
            var elementResult = session.GetElements(GetElementsOption.LastRetrieved);
            if (elementResult == null)
            {
                return tree;
            }

            // Get all the Element Types so we can walk the hierarchy 
            // in order of the sortOrder.
            var comparer = Comparer<ReportElementType>.Create((x, y) =>
            {
                if (x.SortOrder != y.SortOrder)
                {
                    return x.SortOrder.CompareTo(y.SortOrder);
                }

                // When the sortOrder is identical, use the sortOrder from the ElementResult.
                var xNode = elementResult.GetElementTypeNode(x.Id);
                if (xNode == null)
                {
                    return 0;
                }
                // Ties on the element type's own sort order fall back to the order from the
                // element result. If x has no node there, the pair counts as equal. A missing node
                // for y compares as null, and that orders x after y.
                return xNode.SortOrder.CompareTo(elementResult.GetElementTypeNode(y.Id)?.SortOrder);
            });

            var types = elementSet?.ElementTypes().OrderBy(e => e, comparer);
            if (types.IsNullOrEmpty())
            {
                return tree;
            }

            int treeId = 0;
            var parentNodesLookup = new Dictionary<EntityIdentity, TreeItem>();

            TreeItem last = null;

            // The flattened sequence visits types in comparer order and, within each type, only
            // elements that the element result knows about, sorted by their node sort order.
            // Elements missing from the result are dropped rather than shown.
            foreach (var node in from t in types
                                 from n in elementSet.ElementIdentities(t, EnabledOrDisabled)
                                     .Select(elementResult.GetElementNode)
                                     .Where(n => n != default(ReportElementNode))
                                     .OrderBy(n => n.SortOrder)
                                 select n)
            {
                // Nodes whose value is not a ReportElement are skipped, so they never produce a
                // tree item or a parent entry.
                if (!(node.Value is ReportElement element))
                {
                    continue;
                }

                // When including parent types, elements are added to their respective parent nodes.
                // Otherwise, all nodes are added to the tree as siblings.
                if (includeParentTypes)
                {
                    // For "normal" trees, elements with the same ReportElementType
                    // should be added into the "parent" TreeItem of the same name.  
                    if (!TryGetParentNode(node, element, out TreeItem parent))
                    {
                        // No parent exists yet, so a non-selectable type node is created and
                        // registered in the lookup. Later elements of the same type then attach to
                        // it instead of creating duplicates.
                        parent = CreateElementTypeTreeItem(element.Id.ElementType);
                        tree.Add(parent);
                    }

                    // The child is added under the found parent, which may be another element's
                    // item rather than a top-level type node, so nesting follows the element
                    // hierarchy.
                    parent.Children.Add(CreateElementTreeItem(node, element, parent));
                }
                else
                {
                    var newNode = CreateElementTreeItem(node, element, null);

                    // In the flat layout, items are chained through PreviousSibling and
                    // NextSibling in the loop's sort order. The first item has no previous sibling
                    // and the last has no next.
                    if (last != null)
                    {
                        newNode.PreviousSibling = last;
                        last.NextSibling = newNode;
                    }
                    last = newNode;

                    tree.Add(newNode);
                }
            }

            return tree;

            // function declarations used by the loop
            bool TryGetParentNode(ReportElementNode node, ReportElement element, out TreeItem parentNode)
            {
                bool result;
                result = node.Parent != default(ReportElementNode);
                // A parent element that was already added with children takes precedence. If there
                // is none, the element falls back to the type-level parent node of its element
                // type.
                if (result && parentNodesLookup.TryGetValue(node.Parent.Value.Id, out parentNode))
                {
                    return result;
                }
                return parentNodesLookup.TryGetValue(element.Id.ElementType.Id, out parentNode);
            }


            TreeItem CreateElementTreeItem(ReportElementNode node, ReportElement element, TreeItem parent)
            {
                TreeItem newNode;

                // Only the flat layout takes this branch. Items in the parent layout either
                // receive their parent or, with no parent, wrap the element itself instead of its
                // Id.
                if (parent == null && !includeParentTypes)
                {
                    // treeId is shared by every item created in one call, so ids are unique and
                    // increase in creation order, starting at 0.
                    newNode = new TreeItem(element.Name, element.Id, treeId++);
                }
                else
                {
                    newNode = parent == null
                        ? new TreeItem(element.Name, element, treeId++)
                        : new TreeItem(element.Name, element.Id, treeId++, parent);
                }

                newNode.Description = element.Description;
                newNode.AllowOnlySingleSelection = element.Id.ElementType.PreventMultiplePerCoordinate;
                newNode.IsExpanded = false;
                // The check state reflects the element set's current enabled state, not the user's
                // prior selection.
                newNode.IsChecked = elementSet.IsElementEnabled(element.Id);
                // Every created item forwards its property changes through
                // TreeItemPropertyChanged. The handler stays attached for the lifetime of the
                // item.
                newNode.PropertyChanged += OnTreeItemPropertyChanged;

                // Only elements with children are registered, so that later child nodes can find
                // them. Dictionary.Add throws if the same element Id is registered twice in one
                // build.
                if (node.HasChildren)
                {
                    // Element Ids and element type Ids share this lookup, so an element Id equal
                    // to a type Id would throw here or in CreateElementTypeTreeItem.
                    parentNodesLookup.Add(element.Id, newNode);
                }

                return newNode;
            }


            TreeItem CreateElementTypeTreeItem(ReportElementType elementType)
            {
                // The name from the element result is preferred, and the criteria's own element
                // type name is used when the result has no matching type.
                var resultElementType = elementResult.GetElementType(elementType.Id);
                var name = resultElementType?.Name ?? elementType.Name;

                var parentNode = new TreeItem(name, elementType.Id, treeId++)
                {
                    IsExpanded = true,
                    IsSelectable = false,
                    AllowOnlySingleSelection = elementType.PreventMultiplePerCoordinate,
                };

                parentNodesLookup.Add(elementType.Id, parentNode);
                parentNode.PropertyChanged += OnTreeItemPropertyChanged;

                return parentNode;
            }
        }


        /// <summary>
        /// Handles enabling or disabling of the specified elements of the current criteria.
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="enabled"></param>
        public void EnableElements(IEnumerable<ReportElementIdentity> elements, bool enabled)
        {
            var action = new EnableElementsAction(session, Criteria, elements, enabled);
            // Subclasses are only notified after a successful action. Any other result leaves the
            // report untouched without raising an error.
            if (action.Execute() == ActionResult.Success)
            {
                OnCriteriaDefinitionChanged();
            }
        }


        /// <summary>
        /// Adds/Removes elements to the user interface. This should only be called after the element list
        /// has been returned from GetElements
        /// </summary>
        /// <param name="addElements"></param>
        /// <param name="removeElements"></param>
        public void AddRemoveElements(IEnumerable<ReportElementIdentity> addElements, IEnumerable<ReportElementIdentity> removeElements)
        {
            // Without a current definition, the subclass may create one. The base CreateDefinition
            // returns null, which is passed to the action as is.
            var action = new AddRemoveElementsAction(session.DataInstance, Definition ?? CreateDefinition(), addElements, removeElements);

            if (action.Execute() == ActionResult.Success)
            {
                OnCriteriaDefinitionChanged();
            }
        }

        /// <summary>
        /// Enables or disables a criteria.
        /// </summary>
        /// <param name="enabled"></param>
        public void SetCriteriaEnabled(bool enabled)
        {
            // The pattern match fails when both the current definition and the created one are
            // null, which leads to the exception below.
            if ((Definition ?? CreateDefinition()) is ICriteriaDefinition definition)
            {
                var action = new EnableCriteriaAction(definition, enabled);
                if (action.Execute() == ActionResult.Success)
                {
                    OnCriteriaDefinitionChanged();
                }
            }
            else
            {
                throw new InvalidOperationException("Can't enable a criteria for a null definition.");
            }
        }


        /// <summary>
        /// Subclasses can override this to do work after the criteria is changed.
        /// </summary>
        protected virtual void OnCriteriaDefinitionChanged() { }


        /// <summary>
        /// Subclasses override this to create a Definition.
        /// </summary>
        /// <returns></returns>
        protected virtual ICriteriaDefinition CreateDefinition() => null;


        /// <summary>
        /// Fire the event after the property has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnTreeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            TreeItemPropertyChanged?.Invoke(sender, e);
        }

        ReportElementSet GetElementSet(ReportCriteria criteria)
        {
            return criteria?.GetElementSet(session.DataInstance);
        }
    }

    public class GetElementsCanceledEventArgs : EventArgs
    {
        public DataInstance DataInstance { get; }

        public GetElementsCanceledEventArgs(DataInstance dataInstance)
        {
            DataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
        }
    }

    public class GetElementsErrorEventArgs : EventArgs
    {
        public Exception Exception { get; }

        public DataInstance DataInstance { get; }


        public GetElementsErrorEventArgs(DataInstance dataInstance, Exception exception)
        {
            DataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            Exception = exception ?? throw new ArgumentNullException(nameof(exception));
        }
    }
}
