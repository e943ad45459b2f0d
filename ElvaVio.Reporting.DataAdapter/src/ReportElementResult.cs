/*
 * Indexes report element trees for lookup by element id and by element type id, and records
 * per-type constraint metadata. AddElementTree walks each tree in pre-order and fills the lookups,
 * the required type sets, the required-to-explore types, the restricted and single-per-coordinate
 * type maps, and the default element lists. The public getters only read these structures.
 * GetResolvedElementType maps a type instance the caller holds to the stored instance and binds
 * wrapped types to their targets. SetComplete drops the duplicate-name set, so every
 * AddElementTree call must come before it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Result of Report Element request
    /// </summary>
    public sealed class ReportElementResult
    {
        #region fields

        // user information
        private readonly List<ReportElement> defaults = new List<ReportElement>();

        /// <summary>
        /// Root nodes in the order AddElementTree received them.
        /// </summary>
        private readonly List<ReportElementNode> elementTrees = new List<ReportElementNode>();

        // metadata for elements
        private readonly Dictionary<EntityIdentity, ReportElementNode> elementLookup = new Dictionary<EntityIdentity, ReportElementNode>();

        /// <summary>
        /// Holds type-group nodes and type element nodes. An element node is keyed by its element
        /// type's id, not by its own id.
        /// </summary>
        private readonly Dictionary<EntityIdentity, ReportElementNode> elementTypeNodeLookup = new Dictionary<EntityIdentity, ReportElementNode>();

        // we need this lookup because ReportElementType instances the user can access are not the same instances in this collection
        private readonly Dictionary<EntityIdentity, ReportElementType> elementTypeLookup = new Dictionary<EntityIdentity, ReportElementType>();

        // metadata for element node constraints
        private readonly Dictionary<Guid, RequiredElementTypeSet> requiredElementTypeSets = new Dictionary<Guid, RequiredElementTypeSet>();

        /// <summary>
        /// Each type flagged IsRequiredToExplore, held once even when several nodes share it.
        /// </summary>
        private readonly HashSet<ReportElementType> elementsRequiredToExplore = new HashSet<ReportElementType>();

        /// <summary>
        /// Keys are every restricted type seen, even one with no defaults. Values are that type's
        /// default elements, and IsTypeRestricted relies on the key alone.
        /// </summary>
        private readonly Dictionary<ReportElementType, List<ReportElement>> restrictedElements = new Dictionary<ReportElementType, List<ReportElement>>();

        /// <summary>
        /// Element nodes that are the type node (IsType) of a restricted type, whether or not they
        /// are defaults.
        /// </summary>
        private readonly List<ReportElement> restrictedRootElements = new List<ReportElement>();

        /// <summary>
        /// Same shape as restrictedElements, for types flagged PreventMultiplePerCoordinate.
        /// </summary>
        private readonly Dictionary<ReportElementType, List<ReportElement>> singlePerCoordinateElements = new Dictionary<ReportElementType, List<ReportElement>>();

        // UI node lookups
        private readonly List<ReportElementNode> calendarGroupNodes = new List<ReportElementNode>();

        /// <summary>
        /// Used only while building to reject two distinct type ids that share a name. SetComplete
        /// sets it to null.
        /// </summary>
        private HashSet<String> typeNames = new HashSet<string>();

        #endregion

        #region properties

        /// <summary>
        /// AsReadOnly wraps the list so callers cannot cast it back and change it.
        /// </summary>
        public IEnumerable<ReportElementNode> ElementTrees => this.elementTrees.AsReadOnly();

        public IEnumerable<ReportElement> Defaults => this.defaults.AsReadOnly();

        public IEnumerable<ReportElement> RestrictedRootElements => this.restrictedRootElements.AsReadOnly();

        public HierarchyResult HierarchyResult { get; set; }

        /// <summary>
        /// One set per RequiredTypeSetInfo.Key, so several types with the same key share one set.
        /// </summary>
        public IEnumerable<RequiredElementTypeSet> RequiredElementTypeSets => this.requiredElementTypeSets.Values;

        public IEnumerable<ReportElementType> ElementsRequiredToExplore => this.elementsRequiredToExplore;

        public IEnumerable<ReportElementType> RestrictedTypes => this.restrictedElements.Keys;

        public IEnumerable<ReportElementType> SingeElementPerCoordinateTypes => this.singlePerCoordinateElements.Keys;

        internal IEnumerable<ReportElementNode> CalendarGroupNodes => this.calendarGroupNodes;

        #endregion

        internal ReportElementResult()
        {
        }

        #region methods

        /// <summary>
        /// Node ids must be unique across all trees, because elementLookup.Add throws on a repeated
        /// id. A type element's type id must also be unique in elementTypeNodeLookup. If either Add
        /// throws, the tree and its earlier nodes stay recorded.
        /// </summary>
        internal void AddElementTree(ReportElementNode elementTree)
        {
            if (elementTree == null)
            {
                throw new ArgumentNullException(nameof(elementTree));
            }

            this.elementTrees.Add(elementTree);

            // Performing pre-order traversal of the tree (https://en.wikipedia.org/wiki/Tree_traversal)
            // Adding lookup for each node
            // Performing dictionary lookups for relevant metadata for constraints
            int sortOrder = 0;
            // SortOrder restarts at 0 for each tree. For a root with children A (which has child
            // C) and B, the order is root 0, A 1, C 2, B 3.
            foreach (ReportElementNode node in elementTree)
            {
                node.SortOrder = sortOrder++;

                this.elementLookup.Add(node.Value.Id, node);

                // && binds tighter than ||, so this matches a type group, or an element whose
                // IsType is set.
                if (node.Value is ReportElementTypeGroup || node.Value is ReportElement typeElement && typeElement.IsType)
                {
                    Identity nodeId = node.Value.Id;
                    this.elementTypeNodeLookup.Add(nodeId is ReportElementIdentity elementIdentity ? elementIdentity.ElementType.Id : node.Value.Id, node);
                }

                // Nodes without a ReportElementIdentity get no type metadata. Only calendar groups
                // among them are kept, for CalendarGroupNodes.
                if (!(node.Value.Id is ReportElementIdentity identity))
                {
                    if (node.Value is ReportElementCalendarGroup)
                    {
                        this.calendarGroupNodes.Add(node);
                    }
                    continue;
                }

                ReportElementType elementType = identity.ElementType;
                // Type metadata is registered only on the first node carrying this type id. Later
                // nodes of the same type go straight to the element handling below.
                if (!this.elementTypeLookup.ContainsKey(elementType.Id))
                {
                    string name = elementType.Name;
                    // The same name under a second, different type id is an error. The same type
                    // seen again never reaches this check.
                    if (this.typeNames.Contains(name))
                    {
                        throw new ElementTypeException(string.Format(CultureInfo.InvariantCulture, Strings.DuplicateTypeName, name));
                    }

                    this.typeNames.Add(name);
                    this.elementTypeLookup.Add(elementType.Id, elementType);

                    // check for required sets not covered at element nodes (children of PARENT flagged nodes)
                    if (elementType.RequiredTypeSetInfo != null)
                    {
                        // The set is created on first use of its key, and each later type with
                        // that key joins it.
                        if (!this.requiredElementTypeSets.TryGetValue(elementType.RequiredTypeSetInfo.Key, out RequiredElementTypeSet elementTypeSet))
                        {
                            elementTypeSet = new RequiredElementTypeSet(elementType.RequiredTypeSetInfo);
                            this.requiredElementTypeSets.Add(elementType.RequiredTypeSetInfo.Key, elementTypeSet);
                        }

                        elementTypeSet.AddType(elementType);
                    }

                    if (elementType.IsRequiredToExplore)
                    {
                        this.elementsRequiredToExplore.Add(elementType);
                    }

                    if (elementType.IsRestricted)
                    {
                        // An empty list is added up front, so the type counts as restricted even
                        // if none of its elements is a default.
                        this.restrictedElements.Add(elementType, new List<ReportElement>());
                    }

                    if (elementType.PreventMultiplePerCoordinate)
                    {
                        this.singlePerCoordinateElements.Add(elementType, new List<ReportElement>());
                    }
                }

                // Runs for every element node, including the one that registered the type just
                // above.
                if (node.Value is ReportElement element)
                {
                    // A restricted type's defaults go to its restricted list instead of defaults.
                    // Single-per-coordinate defaults are recorded in addition to whichever list
                    // applies.
                    if (element.IsDefault)
                    {
                        // check for valid default node to cache
                        if (elementType.PreventMultiplePerCoordinate)
                        {
                            AddSinglePerCoordinateElement(elementType, element);
                        }

                        if (elementType.IsRestricted)
                        {
                            AddRestrictedElement(elementType, element);
                        }
                        else
                        {
                            this.defaults.Add(element);
                        }
                    }

                    if (elementType.IsRestricted && element.IsType)
                    {
                        this.restrictedRootElements.Add(element); 
                    }
                }
            }

            // Both helpers create the list if the type has no entry yet, then append.
            void AddRestrictedElement(ReportElementType type, ReportElement element)
            {
                if (!this.restrictedElements.TryGetValue(type, out List<ReportElement> elements))
                {
                    elements = new List<ReportElement>();
                    this.restrictedElements.Add(type, elements);
                }

                elements.Add(element);
            }

            void AddSinglePerCoordinateElement(ReportElementType type, ReportElement element)
            {
                if (!this.singlePerCoordinateElements.TryGetValue(type, out List<ReportElement> elements))
                {
                    elements = new List<ReportElement>();
                    this.singlePerCoordinateElements.Add(type, elements);
                }

                elements.Add(element);
            }
        }

        /// <summary>
        /// Returns null for a type that is not restricted. A restricted type with no defaults
        /// returns an empty list.
        /// </summary>
        public IEnumerable<ReportElement> GetRestrictedElements(ReportElementType elementType)
        {
            this.restrictedElements.TryGetValue(elementType, out List<ReportElement> elements);
            return elements;
        }

        public IEnumerable<ReportElement> GetSingleElementPerCoordinateTypeElements(ReportElementType elementType)
        {
            this.singlePerCoordinateElements.TryGetValue(elementType, out List<ReportElement> elements);
            return elements;
        }

        /// <summary>
        /// True for every restricted type registered, even one with no default elements.
        /// </summary>
        public bool IsTypeRestricted(ReportElementType elementType)
        {
            return this.restrictedElements.ContainsKey(elementType);
        }

        public bool IsSingleElementPerCoordinateType(ReportElementType elementType)
        {
            return this.singlePerCoordinateElements.ContainsKey(elementType);
        }

        /// <summary>
        /// Gets the node corresponding to the id
        /// </summary>
        /// <param name="id">id to retrieve</param>
        /// <param name="elementNode">node corresponding to given id</param>
        /// <returns> true if node with the id exists in the collection, false otherwise </returns>
        public bool TryGetElementNode(EntityIdentity id, out ReportElementNode elementNode)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            // Unlike GetElementNode, a wrapped identity is not unwrapped here, so it matches only
            // its own id.
            return this.elementLookup.TryGetValue(id, out elementNode);
        }

        public ReportElementNode GetElementNode(EntityIdentity id)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            // A wrapped identity, such as an injected currency, stands for the element it wraps.
            this.elementLookup.TryGetValue((id as WrappedReportElementIdentity)?.WrappedElementIdentity ?? id, out ReportElementNode node);

            // Null when no node has the id.
            return node;
        }

        /// <summary>
        /// For type elements the key is the element type's id, so pass a type id rather than the
        /// element's id.
        /// </summary>
        public ReportElementNode GetElementTypeNode(EntityIdentity id)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            this.elementTypeNodeLookup.TryGetValue(id, out ReportElementNode node);

            return node;
        }

        /// <summary>
        /// Returns the stored instance, which may differ from the one the caller holds. Returns
        /// null for an unknown id.
        /// </summary>
        public ReportElementType GetElementType(EntityIdentity id)
        {
            if (id == null)
            {
                throw new ArgumentNullException(nameof(id));
            }

            this.elementTypeLookup.TryGetValue(id, out ReportElementType type);

            return type;
        }

        /// <summary>
        /// A type whose id is stored resolves to the stored instance. Any other non-wrapped type
        /// comes back unchanged. A wrapped type already resolved comes back as is. Otherwise the
        /// wrapped type is bound to the type stored under WrappedTypeId, so later calls take the
        /// IsResolved path.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062: Validate arguments of public methods", Justification = "We are explicitly checking value non-null here.")]
        public ReportElementType GetResolvedElementType(ReportElementType type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (this.elementTypeLookup.TryGetValue(type.Id, out ReportElementType elementType))
            {
                return elementType;
            }

            if (!(type is WrappedReportElementType wrappedType))
            {
                return type;
            }

            if (wrappedType.IsResolved)
            {
                return wrappedType;
            }

            if (this.elementTypeLookup.TryGetValue(wrappedType.WrappedTypeId, out elementType))
            {
                wrappedType.Resolve(elementType);
            }

            // When the lookup misses, elementType is null because TryGetValue sets it to default.
            // The wrapped type then stays unresolved and null is returned.
            return elementType == null ? null : wrappedType;
        }

        /// <summary>
        /// Must follow the last AddElementTree call. A later call that meets a new type would
        /// dereference the null name set.
        /// </summary>
        internal void SetComplete()
        {
            // GC to garbage collector - mission accomplished here
            this.typeNames = null;
        }

        #endregion
    }
}
