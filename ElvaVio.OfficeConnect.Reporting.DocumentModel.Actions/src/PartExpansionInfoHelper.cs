/*
 * Builds and refreshes trees of PartExpansionInfo that describe how a report part is split into
 * child criteria. One path copies the part hierarchy stored in a sheet definition. Another derives
 * a tree from the element hierarchy of a DataSession according to HierarchyOptions. A third
 * rebuilds an existing tree against current data while keeping earlier per-child choices. The
 * derived and rebuilt paths share two helpers: GetExpandData resolves entities to element nodes,
 * falling back to relative calendar elements at the report date, and CreateCriteria turns each
 * chosen element combination into a child criteria.
 */
using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public static class PartExpansionInfoHelper
    {
        /// <summary>
        /// Mirrors the part hierarchy stored in the sheet definition. A part without child parts
        /// returns null, so its parent records it as a non-expanded child. Otherwise each child
        /// part is visited recursively and registered under its own criteria, and the instance is
        /// passed unchanged to every level.
        /// </summary>
        public static PartExpansionInfo GetExpansionInfo(ReportSheetDefinition sheetDefinition, ReportPart part, DataInstance instance)
        {
            if (sheetDefinition == null) throw new ArgumentNullException("sheetDefinition");
            if (part == null) throw new ArgumentNullException("part");
            if (instance == null) throw new ArgumentNullException("instance");

            if (!sheetDefinition.HasChildParts(part.Location)) return null;

            var parentEntities = sheetDefinition.GetParentEntities(part.Location);
            var hierarchyOption= sheetDefinition.GetHierarchyOptions(part.Location);

            // Hierarchy options are attached only when the sheet definition holds some for this
            // location.
            var expansionInfo = hierarchyOption == null
                ? new PartExpansionInfo(parentEntities)
                : new PartExpansionInfo(parentEntities, hierarchyOption);

            var childParts = sheetDefinition.GetChildParts(part.Location);
            foreach(var childPart in childParts)
            {
                var childExpansionInfo = PartExpansionInfoHelper.GetExpansionInfo(sheetDefinition, childPart, instance);

                if (childExpansionInfo != null)
                {
                    expansionInfo.AddExpandedChild(childPart.Criteria, instance, childExpansionInfo);
                }
                else
                {
                    expansionInfo.AddNonExpandedChild(childPart.Criteria, instance);
                }
            }

            return expansionInfo;
        }

        /// <summary>
        /// Returns None when none of the stored expand entities can still be resolved in the
        /// session. No getter is passed, so only resolution is tested. Returns Collapse when the
        /// rebuild yields nothing, and otherwise the rebuilt tree. The starting depth comes from
        /// the stored options, so HierarchyOptions is read here without a null check.
        /// </summary>
        internal static UpdatePartExpansionResult UpdateExpansionInfo(PartExpansionInfo expansionInfo, ReportPart part, DataSession session, DateTime reportDate)
        {
            if (expansionInfo == null) throw new ArgumentNullException("expansionInfo");
            if (part == null) throw new ArgumentNullException("part");
            if (session == null) throw new ArgumentNullException("session");

            if(!GetChildElementSets(expansionInfo.ExpandEntities, session, reportDate).Any())
            {
                return new UpdatePartExpansionResult(UpdatePartExpansionAction.None);
            }

            var updatedInfo = UpdateExpansionInfoInternal(expansionInfo, part.Criteria, session, reportDate, 
                GetDepth(expansionInfo.HierarchyOptions));

            if (updatedInfo == null)
            {
                return new UpdatePartExpansionResult(UpdatePartExpansionAction.Collapse);
            }

            return new UpdatePartExpansionResult(updatedInfo);
        }

        /// <summary>
        /// Derives a fresh tree from the session's element hierarchy, with the hierarchy type
        /// setting the depth. ExpandAll is effectively unlimited and stops only when no entity has
        /// children. ExpandToLevel uses Depth. ExpandToLeafLevel uses one level whose children are
        /// the leaves. None, or any type not listed, yields null.
        /// </summary>
        public static PartExpansionInfo GetExpansionInfo(
            ReportPart part, 
            IEnumerable<EntityIdentity> expandedEntitites,
            HierarchyOptions hierarchyOption,
            DataSession session, DateTime reportDate)
        {
            if (part == null) throw new ArgumentNullException("part");
            if (expandedEntitites.IsNullOrEmpty()) throw new ArgumentException("Value can't be null or empty.", "expandedEntitites");
            if (hierarchyOption == null) throw new ArgumentNullException("hierarchyOption");
            if (session == null) throw new ArgumentNullException("session");

            if (hierarchyOption.Type == HierarchyType.None) return null;

            switch (hierarchyOption.Type)
            {
                case HierarchyType.ExpandAll:
                    return GetExpansionInfoInternal(expandedEntitites, part.Criteria, session, reportDate, int.MaxValue, hierarchyOption);
                case HierarchyType.ExpandToLevel:
                    return GetExpansionInfoInternal(expandedEntitites, part.Criteria, session, reportDate, hierarchyOption.Depth, hierarchyOption);
                case HierarchyType.ExpandToLeafLevel:
                    return GetExpansionInfoInternal(expandedEntitites, part.Criteria, session, reportDate,1, hierarchyOption);
                default:
                    return null;
            }
        }

        #region Private members

        /// <summary>
        /// Result of GetExpandData: the element combinations that become child criteria, the
        /// criteria elements left untouched, and the entities that actually had children.
        /// </summary>
        private class ExpandData
        {
            public IEnumerable<IEnumerable<ReportElementIdentity>> PrimaryElementSets { get; set; }
            public IEnumerable<ReportElementIdentity> SecondaryElements { get; set; }
            public IEnumerable<EntityIdentity> ExpandedEntities { get; set; }
        }

        /// <summary>
        /// Depth counts the levels still allowed. For example, ExpandToLevel with Depth 2 expands
        /// the top level and recurses with 1 for each child; those children's children get 0,
        /// return null, and are added as non-expanded. Options are passed only at the top call, so
        /// nested infos carry no options and nested levels use direct children rather than leaves.
        /// </summary>
        private static PartExpansionInfo GetExpansionInfoInternal(
            IEnumerable<EntityIdentity> expandEntities,
            ReportCriteria criteria,
            DataSession session,
            DateTime reportDate,
            int depth, HierarchyOptions hierarchyOption = null)
        {
            if (depth == 0) return null;

            var expandData = GetExpandData(criteria, expandEntities, hierarchyOption, session, reportDate);

            // A null result means no given entity had children, which the caller treats as not
            // expanded.
            if (expandData == null) return null;

            var expansionInfo = hierarchyOption == null
                ? new PartExpansionInfo(expandData.ExpandedEntities)
                : new PartExpansionInfo(expandData.ExpandedEntities, hierarchyOption);

            foreach (var elementSet in expandData.PrimaryElementSets)
            {
                if (elementSet.IsNullOrEmpty()) continue;

                // Each child criteria holds one combination of expanded children plus the
                // unchanged secondary elements. For example, criteria {A, P} where A has children
                // a1 and a2 gives {a1, P} and {a2, P}.
                var newCriteria = CreateCriteria(session.DataInstance, elementSet.Concat(expandData.SecondaryElements));

                // Leaves have nothing below them, so ExpandToLeafLevel records every combination
                // as non-expanded without recursing.
                if(hierarchyOption !=null  && hierarchyOption.Type == HierarchyType.ExpandToLeafLevel)
                {
                    expansionInfo.AddNonExpandedChild(newCriteria, session.DataInstance);
                    continue;
                }
                     

                // The combination's elements become the entities to expand at the next level.
                var childExpansionInfo = GetExpansionInfoInternal(elementSet, newCriteria, session, reportDate, depth - 1);

                if (childExpansionInfo != null)
                {
                    expansionInfo.AddExpandedChild(newCriteria, session.DataInstance, childExpansionInfo);
                    continue;
                }

                expansionInfo.AddNonExpandedChild(newCriteria, session.DataInstance);
            }

            return expansionInfo;
        }

        /// <summary>
        /// Rebuilds an existing tree from current data, using the stored options to choose the
        /// element getter. New combinations are matched to old children by element identity.
        /// Children that still exist keep their earlier state, vanished ones are dropped, and new
        /// ones are expanded by depth.
        /// </summary>
        private static PartExpansionInfo UpdateExpansionInfoInternal(
            PartExpansionInfo expansionInfo,
            ReportCriteria criteria,
            DataSession session,
            DateTime reportDate,
            int depth)
        {
            if (depth == 0) return null;

            var expandData = GetExpandData(criteria, expansionInfo.ExpandEntities, expansionInfo.HierarchyOptions, session, reportDate);

            if (expandData == null) return null;

            var updatedInfo = expansionInfo.HierarchyOptions == null
                ? new PartExpansionInfo(expandData.ExpandedEntities)
                : new PartExpansionInfo(expandData.ExpandedEntities, expansionInfo.HierarchyOptions);

            foreach (var elementSet in expandData.PrimaryElementSets)
            {
                if (elementSet.IsNullOrEmpty()) continue;

                var newCriteria = CreateCriteria(session.DataInstance, elementSet.Concat(expandData.SecondaryElements));

                // The lookup key is built from the new criteria's element identities, which is how
                // a child from the previous tree is found again.
                var id = new ReportElementCriteria(newCriteria.GetElementIdentities(session.DataInstance, ReportElementFilterOptions.None));
                
                PartExpansionInfo updatedExpansionInfo;

                if (expansionInfo.TryGetChildExpansionInfo(id, out var oldExpansionInfo))
                {
                    // A child expanded with its own options is refreshed recursively with the
                    // depth of those options. One that inherited the parent's options is rebuilt
                    // one level lower from its old expand entities. A child recorded as
                    // non-expanded, or a new one, is expanded afresh one level lower.
                    if (oldExpansionInfo != null) // was expanded
                    {
                        //Try to expand with the same options that was used for the initial expansion
                        updatedExpansionInfo = oldExpansionInfo.InheritsHierarchyOptions 
                            ? GetExpansionInfoInternal(oldExpansionInfo.ExpandEntities, newCriteria, session, reportDate, depth -1) 
                            : UpdateExpansionInfoInternal(oldExpansionInfo, newCriteria, session, reportDate, GetDepth(oldExpansionInfo.HierarchyOptions));
                    }
                    else // was not expanded
                    {
                        // try to restore the expansion level that was used during the initiall exansion
                        updatedExpansionInfo = GetExpansionInfoInternal(elementSet, newCriteria, session, reportDate, depth -1);
                    }
                }
                else
                {
                    // try to reinflate the child using the new expansion info
                    updatedExpansionInfo = GetExpansionInfoInternal(elementSet, newCriteria, session, reportDate, depth - 1);
                }

                if(updatedExpansionInfo != null)
                {
                    updatedInfo.AddExpandedChild(newCriteria, session.DataInstance, updatedExpansionInfo);
                    continue;
                }

                updatedInfo.AddNonExpandedChild(newCriteria, session.DataInstance);
            }

            return updatedInfo;
        }

        /// <summary>
        /// Maps the hierarchy type to the level count used by the update path, matching the mapping
        /// in the public GetExpansionInfo overload. None or any other type gives 0, which makes
        /// UpdateExpansionInfoInternal return null at once.
        /// </summary>
        private static int GetDepth(HierarchyOptions hierarchyOptions)
        {
            switch (hierarchyOptions.Type)
            {
                case HierarchyType.ExpandToLevel:
                    return hierarchyOptions.Depth;
                case HierarchyType.ExpandToLeafLevel:
                    return 1;
                case HierarchyType.ExpandAll:
                    return int.MaxValue;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Entities whose node has no children are skipped and not counted as expanded, so they
        /// stay among the secondary elements of each child criteria.
        /// </summary>
        private static ExpandData GetExpandData(
            ReportCriteria criteria, 
            IEnumerable<EntityIdentity> expandedElements, 
            HierarchyOptions hierarchyOptions, 
            DataSession session, 
            DateTime reportDate)
        {
            var expandedEntities = new List<EntityIdentity>();
            var expandElementSets = new List<IEnumerable<ReportElementIdentity>>();

            //A parent entity is one that was expanded before.
            //We should expand for its child elements.
            var getChildrenMethod = (hierarchyOptions is { Type: HierarchyType.ExpandToLeafLevel }) 
                ? (Func<ReportElementNode, IEnumerable<ReportElementIdentity>>)GetLeafElements
                : GetChildElements;

            // ExpandToLeafLevel gathers every leaf below each entity; all other types take only
            // direct children.
            foreach (var elementSet in GetChildElementSets(expandedElements, session, reportDate, getChildrenMethod))
            {
                var parent = elementSet.parent;
                var children = elementSet.children;

                if (!children.Any()) continue;

                expandedEntities.Add(parent);
                expandElementSets.Add(children);
            }

            // If no entity has children, the result is null. A single set becomes single-element
            // combinations, so children {x, y, z} give {x}, {y} and {z}; several sets are combined
            // by CartesianProduct. Secondary elements are the criteria's identities minus the
            // expanded entities, listed once and shared by every combination.
            if(!expandElementSets.Any())
            {
                return null;
            }

            //if there is only one expand (explode) the entity we shouldn't do this operation
            var primaryElementSets = expandElementSets.Count == 1 
                ? expandElementSets[0].Select(id => new[] { id }) 
                : expandElementSets.CartesianProduct();

            //Get Secondary elements set i.e. elements that are not expanded before.
            var secondaryElements = criteria.GetElementIdentities(session.DataInstance)
                .Except(expandedEntities)
                .Cast<ReportElementIdentity>()
                .ToList();

            return new ExpandData
            {
                PrimaryElementSets = primaryElementSets,
                SecondaryElements = secondaryElements,
                ExpandedEntities = expandedEntities,
            };
        }

        /// <summary>
        /// Lazily pairs each entity with its children from the session's element tree. An entity
        /// missing from the tree is tried as a relative calendar element resolved at the report
        /// date. Entities that resolve neither way are skipped. With no getter the children are
        /// null, which lets callers test resolution alone.
        /// </summary>
        private static IEnumerable<(EntityIdentity parent, IEnumerable<ReportElementIdentity> children)> GetChildElementSets(
            IEnumerable<EntityIdentity> elements,
            DataSession session,
            DateTime reportDate,
            Func<ReportElementNode, IEnumerable<ReportElementIdentity>> getChildren = null)
        {
            // The element result is fetched once per enumeration and reused for every entity.
            var elementResult = session.GetElements();
            foreach (var element in elements)
            {
                var node = elementResult.GetElementNode(element);

                if(node != null)
                {
                    yield return (element, getChildren?.Invoke(node));
                }
                else
                {
                    //The element might be a relative calendar element mostly because the element identity contains
                    //something like (Day=1/24/18;Month+=0);
                    if (element is not ReportingCalendarElementIdentity calendarElementIdentity) { continue; }

                    // The original relative identity is still yielded as parent, while its
                    // children are looked up through the concrete element found for the report
                    // date.
                    var reportCalendarElement = session.CalendarManager.GetElement(calendarElementIdentity, reportDate);
                    if (reportCalendarElement == null) { continue; }

                    var elementNode = elementResult.GetElementNode(reportCalendarElement.Id);
                    // Children are cast to CalendarElementIdentity. Each is then resolved to a
                    // concrete calendar element and converted back to an identity relative to the
                    // report date, so the children stay relative like their parent.
                    var children = getChildren?.Invoke(elementNode).Cast<CalendarElementIdentity>();
                    var convertedChildren = children?.Select(x => session.CalendarManager.GetElement(x, reportDate))
                                                     .Select(x => session.CalendarManager.GetRelativeElementIdentity(x, reportDate));

                    yield return (element, convertedChildren);
                }
            }
        }

        /// <summary>
        /// Collects all descendants without children, at any depth, keeping only those whose value
        /// is a ReportElement.
        /// </summary>
        private static IEnumerable<ReportElementIdentity> GetLeafElements(ReportElementNode node)
        {
            return node.Descendants
                .Where(n => !n.HasChildren)
                .Select(n => n.Value)
                .OfType<ReportElement>()
                .Select(r => r.Id);
        }

        /// <summary>
        /// Returns only the direct children whose value is a ReportElement.
        /// </summary>
        private static IEnumerable<ReportElementIdentity> GetChildElements(ReportElementNode node)
        {
            return node.Children
                .Select(n => n.Value)
                .OfType<ReportElement>()
                .Select(r => r.Id);
        }

        /// <summary>
        /// Creates a criteria with a single element set for the instance, holding the given
        /// identities in enumeration order.
        /// </summary>
        private static ReportCriteria CreateCriteria(DataInstance instance, IEnumerable<ReportElementIdentity> elements)
        {
            var result = new ReportCriteria();
            var elementSet = result.AddElementSet(instance);
            foreach (var eId in elements)
            {
                elementSet.AddElementIdentity(eId);
            }

            return result;
        }

        #endregion Private members
    }
}
