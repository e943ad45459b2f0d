using ElvaVio.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
	[SerializationName("reportSheetDefinition", typeof(ISheetDefinition))]
	public class ReportSheetDefinition : SheetDefinition<ReportPart>, ICriteriaDefinition
	{
		/// <summary>
		/// Sheets with more parts than this count are reported as very large.
		/// </summary>
		private const int VeryLargeSheetThreshold = 10000;
		private const string IsCriteriaEnabledElementName = "isCriteriaEnabled";
		private const string LastRefreshTimeElementName = "lastRefreshTime";
		private const string ShowContentIntersectionsElementName = "showContentIntersections";
		private const string HasChangesElementName = "hasChanges";
		private ReportGroupCollection reportGroups = new ReportGroupCollection();

		private readonly Dictionary<Location, ReportGroup> locationToGroup = new Dictionary<Location, ReportGroup>();

		/// <summary>
		/// Nodes are compared by the part's Id alone, so a new ReportPartNode wrapping a part works
		/// as a lookup key for the stored node with its parent entities and options.
		/// </summary>
		private readonly HierarchicalSet<ReportPartNode> partNodes =
			new HierarchicalSet<ReportPartNode>(new GenericEqualityComparer<ReportPartNode>(w => w.Part.Id));

		public override string ElementName => "reportSheetDefinition";

		public ReportCriteria Criteria { get; set; }

		public bool IsCriteriaEnabled { get; set; }

		public DateTime LastRefreshTime { get; set; }

		public bool HasChanges { get; set; }

		public bool ShowContentIntersections { get; set; }

		public IEnumerable<Location> HiddenLocations { get; set; }

		public bool IsVeryLargeSheet => PartCount > VeryLargeSheetThreshold;

		public IEnumerable<ReportGroup> Groups => reportGroups;

		public bool HasGroups => reportGroups.Count > 0;

		public bool HasHierarchies => partNodes.Any();

		public IEnumerable<ReportPart> HierarchyRootParts => partNodes.Roots.Select(w => w.Part);

		public IEnumerable<ReportPart> HierarchyParentParts => partNodes.Parents.Select(w => w.Part);

		internal ReportGroup AddGroup(GroupEntity primaryIdentity, IEnumerable<ReportElementIdentity> elements)
		{
			return AddGroup(primaryIdentity, elements, null);
		}

		internal ReportGroup AddGroup(
			GroupEntity primaryIdentity,
			IEnumerable<ReportElementIdentity> enabledElements,
			IEnumerable<ReportElementIdentity> disabledElements)
		{
			if (primaryIdentity == null)
			{
				throw new ArgumentNullException(nameof(primaryIdentity));
			}

			if (enabledElements.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(enabledElements));
			}

			var newGroup = new ReportGroup(primaryIdentity);

			reportGroups.Add(newGroup);

			// Group events keep locationToGroup in step as parts join or leave the group.
			newGroup.PartAdded += GroupPartAdded;
			newGroup.PartRemoved += GroupPartRemoved;

			// Set the active and inactive report elements.
			// If updating the group fails, the group will be left in an incomplete state.
			UpdateGroup(newGroup.Id, enabledElements, disabledElements);

			return newGroup;
		}

		/// <summary>
		/// Gets a group with a specified identity.
		/// </summary>
		/// <param name="identity">The group's identity.</param>
		/// <returns>The group</returns>
		public ReportGroup GetGroup(Guid identity)
		{
			return reportGroups.Get(identity);
		}

		/// <summary>
		/// Gets the group to which a part with a specified location belongs.
		/// </summary>
		/// <param name="location">The part location.</param>
		/// <returns>The group.</returns>
		public ReportGroup GetGroup(Location location)
		{
			locationToGroup.TryGetValue(location, out var group);

			return group;
		}

		/// <summary>
		/// Removes the part with a specified location.
		/// If the part belongs to a group, the part is removed from oll affected hierarchies.
		/// </summary>
		/// <param name="location">The part's location.</param>
		/// <returns>The result of the operation.</returns>
		public override bool RemovePart(Location location)
		{
			return RemovePart(location, true);
		}

		/// <summary>
		/// Removes the part with a specified location.
		/// If the part belongs to a group, the part is removed from oll affected hierarchies.
		/// If the specified parameter value is true the part is also removed from its owning group.
		/// </summary>
		/// <param name="location">The part's location.</param>
		/// <param name="removeFromGroup">Whether or not to remove the part from the owning group.</param>
		/// <returns>The result of the operation.</returns>
		public bool RemovePart(Location location, bool removeFromGroup)
		{
			ReportPart partToRemove = GetPart(location);
			if (partToRemove == null)
			{
				return false;
			}

			// The root is taken before the base removal, because once the part is gone GetRoot can
			// no longer find it and the hierarchy would not be removed.
			ReportPart root = GetRoot(partToRemove.Location);

			bool result = base.RemovePart(location);
			if (result)
			{
				// The whole hierarchy containing the part is dissolved from its root, not just the
				// removed node.
				RemoveHierarchy(root);

				if (removeFromGroup)
				{
					ReportGroup group = GetGroup(location);
					if (group != null)
					{
						// When the part belongs to a group, the result is the group's removal
						// result, not the sheet's; the group's PartRemoved event also clears the
						// locationToGroup entry.
						return group.RemovePart(location);
					}
				}

				return true;
			}

			return result;
		}

		/// <summary>
		/// Creates a new hierarchy with the specified part as the top level part.
		/// </summary>
		/// <param name="partLocation">The location of the top-level part.</param>
		/// <param name="parentEntities">The parents which should be used when expanding the top level part.</param>
		/// <param name="childPartLocations">Child parts to this part. All children that exist as parts need to be specified.</param>
		/// <param name="options">Options than can be specifed for the hierarchy.</param>
		public void CreateHierarchy(
			Location partLocation,
			IEnumerable<EntityIdentity> parentEntities,
			IEnumerable<Location> childPartLocations,
			HierarchyOptions options = null)
		{
			ReportPart part = GetPart(partLocation);
			if (part == null)
			{
				throw new ArgumentException("A part doesn't exist on the specified location", nameof(partLocation));
			}

			if (parentEntities.IsNullOrEmpty())
			{
				throw new ArgumentException("Value can't be null or empty.", nameof(parentEntities));
			}

			if (childPartLocations == null)
			{
				throw new ArgumentNullException(nameof(childPartLocations));
			}

			var children = new List<ReportPartNode>();
			foreach (Location partOnLocation in childPartLocations)
			{
				ReportPart childPart = GetPart(partOnLocation);
				if (childPart == null)
				{
					throw new ArgumentException("A part wasn't found on the specified child part locations.", nameof(childPartLocations));
				}

				// Lookup if the part already exists in another hierarchy.
				// This because the child part might already be part of another hierarchy in which case the part would need to be
				// removed from the other hierarchy in order for a new hierarchy to be created.
				var fictiveNode = new ReportPartNode(childPart);
				// An existing node is reused so its stored entities and options travel into the
				// new hierarchy instead of being replaced by a bare node.
				if (partNodes.TryGetItem(fictiveNode, out ReportPartNode existingNode))
				{
					children.Add(existingNode);
				}
				else
				{
					children.Add(fictiveNode);
				}
			}

			// Checked after the loop, so an empty childPartLocations fails here while a missing
			// child part fails earlier with its own message.
			if (children.Count == 0)
			{
				throw new ArgumentException("At least one child part should be specified.", nameof(childPartLocations));
			}

			var partNodeToAdd = options == null
				? new ReportPartNode(part, parentEntities)
				: new ReportPartNode(part, parentEntities, options);

			partNodes.Add(partNodeToAdd, children);
		}

		/// <summary>
		/// Updates a hierarchy's options with a specified location.
		/// </summary>
		/// <param name="partLocation">The part location.</param>
		/// <param name="options">The new options</param>
		/// <returns>The result of the operation.</returns>
		public bool UpdateHierarchyOptions(Location partLocation, HierarchyOptions options)
		{
			if (partLocation == null)
			{
				throw new ArgumentNullException(nameof(partLocation));
			}

			ReportPart part = GetPart(partLocation);
			if (part == null)
			{
				return false;
			}

            if (!partNodes.TryGetItem(new ReportPartNode(part), out ReportPartNode node))
            {
				return false;
			}

            // The node is rebuilt instead of mutated, keeping the stored parent entities and
            // swapping only the options; because equality is by part Id, Replace keeps the node's
            // position in the hierarchy.
            var updatedNode = new ReportPartNode(part, node.ParentEntities, options);

            partNodes.Replace(node, updatedNode);

			return true;
		}

		/// <summary>
		/// Removes a hierarchy with a specified location.
		/// </summary>
		/// <param name="partLocation">The part location.</param>
		/// <returns>The result of the operation.</returns>
		public bool RemoveHierarchy(Location partLocation)
		{
			return RemoveHierarchy(GetPart(partLocation));
		}

		/// <summary>
		/// Gets the child parts of the hierarchry root part with the specified location.
		/// </summary>
		/// <param name="partLocation">The part location.</param>
		/// <returns>An enumerable of part.</returns>
		public IEnumerable<ReportPart> GetChildParts(Location partLocation)
		{
			ReportPart part = GetPart(partLocation);
			if (part == null)
			{
				return Enumerable.Empty<ReportPart>();
			}

			return partNodes.GetChildren(new ReportPartNode(part)).Select(w => w.Part);
		}

		/// <summary>
		/// Gets the child part count of the hierarchry root part with the specified location.
		/// </summary>
		/// <param name="partLocation">The part location.</param>
		/// <returns>The child part count.</returns>
		public int GetChildPartsCount(Location partLocation)
		{
			ReportPart part = GetPart(partLocation);
			if (part == null)
			{
				return 0;
			}

			return partNodes.GetChildrenCount(new ReportPartNode(part));
		}

		/// <summary>
		/// Gets the descendant parts of the hierarchry root part with the specified location.
		/// </summary>
		/// <param name="partLocation">The part location.</param>
		/// <returns>An enumerable of part.</returns>
		public IEnumerable<ReportPart> GetDescendantParts(Location partLocation)
		{
			ReportPart part = GetPart(partLocation);
			if (part == null)
			{
				return Enumerable.Empty<ReportPart>();
			}

			return partNodes.GetDescendants(new ReportPartNode(part)).Select(w => w.Part);
		}

		/// <summary>
		/// Gets the descendant part count of the hierarchry root part with the specified location.
		/// </summary>
		/// <param name="partLocation">The part location.</param>
		/// <returns>The descendant part count.</returns>
		public int GetDescendantPartsCount(Location partLocation)
		{
			ReportPart part = GetPart(partLocation);
			if (part == null)
			{
				return 0;
			}

			return partNodes.GetDescendantsCount(new ReportPartNode(part));
		}

		/// <summary>
		/// Gets the parent part with the specified location.
		/// </summary>
		/// <param name="partLocation">The part location.</param>
		/// <returns>A part.</returns>
		public ReportPart GetParent(Location partLocation)
		{
			ReportPart part = GetPart(partLocation);
			if (part == null)
			{
				return null;
			}

			var parent = part == null ? null : partNodes.GetParent(new ReportPartNode(part));
			return parent?.Part;
		}

		/// <summary>
		/// Gets the root part in the hierarchy with the specified location.
		/// </summary>
		/// <param name="partLocation">The part location.</param>
		/// <returns>A part.</returns>
		public ReportPart GetRoot(Location partLocation)
		{
			ReportPart part = GetPart(partLocation);
			if (part == null)
			{
				return null;
			}

			var root = part == null ? null : partNodes.GetRoot(new ReportPartNode(part));
			return root?.Part;
		}

		/// <summary>
		/// Gets the root part in hierarchies with the specified locations.
		/// </summary>
		/// <param name="locations">The part locations.</param>
		public IEnumerable<ReportPart> GetRoots(IEnumerable<Location> locations)
		{
			GeneralUtility.CheckNotNullOrEmpty(locations, nameof(locations));

			var roots = new HashSet<ReportPart>();
			foreach (var partLocation in locations)
			{
				// GetRoot returns null for a location without a part, so a null root can be
				// yielded once.
				ReportPart root = GetRoot(partLocation);

				// Avoid duplicates.
				if (roots.Add(root))
				{
					yield return root;
				}
			}
		}

		/// <summary>
		/// Indicates whether or not the part with the specified location has child parts.
		/// </summary>
		/// <param name="partLocation">The part location.</param>
		/// <returns>The result of the lookup.</returns>
		public bool HasChildParts(Location partLocation)
		{
			var part = GetPart(partLocation);
			return part != null && partNodes.HasChildren(new ReportPartNode(part));
		}

		/// <summary>
		/// Indicates whether or not the part with the specified location has a parent part.
		/// </summary>
		/// <param name="partLocation">The part location.</param>
		/// <returns>The result of the lookup.</returns>
		public bool HasParentPart(Location partLocation)
		{
			ReportPart part = GetPart(partLocation);
			return part != null && partNodes.HasParent(new ReportPartNode(part));
		}

		/// <summary>
		/// Indicates whether or not the part with the specified location is part of a hierarchy.
		/// </summary>
		/// <param name="partLocation">The part location.</param>
		/// <returns>The result of the lookup.</returns>
		public bool IsPartInHierarchy(Location partLocation)
		{
			var part = GetPart(partLocation);
			return IsPartInHierarchy(part);
		}

		/// <summary>
		/// Indicates whether or not the specified part is part of a hierarchy.
		/// </summary>
		/// <param name="part">The part to check.</param>
		/// <returns>The result of the lookup.</returns>
		public bool IsPartInHierarchy(ReportPart part)
		{
			return part != null && partNodes.Contains(new ReportPartNode(part));
		}

		/// <summary>
		/// Gets the parent entities of a hierarchy's top-level part.
		/// </summary>
		/// <param name="partLocation">The part location.</param>
		/// <returns>An enumerable of <see cref="EntityIdentity"/> instances.</returns>
		public IEnumerable<EntityIdentity> GetParentEntities(Location partLocation)
		{
			ReportPart part = GetPart(partLocation);
            if (part == null || !partNodes.TryGetItem(new ReportPartNode(part), out ReportPartNode node))
            {
				return Enumerable.Empty<EntityIdentity>();
			}

            return node.ParentEntities;
		}

		/// <summary>
		/// Gets the parts's hierarchy options.
		/// If the part at the specified location isn't part of a hierarchy, <code>null</code> is returned.
		/// </summary>
		/// <param name="partLocation">The part location.</param>
		/// <returns>Returns the part's hierarchy options.</returns>
		public HierarchyOptions GetHierarchyOptions(Location partLocation)
		{
			ReportPart part = GetPart(partLocation);
            if (part == null || !partNodes.TryGetItem(new ReportPartNode(part), out ReportPartNode node))
            {
				return null;
			}

            return node.HierarchyOptions;
		}

		internal IEnumerable<ReportGroup> GetGroupsByEntity(GroupEntity primaryEntity)
		{
			return this.reportGroups.Where(g => g.ContainsPrimaryEntity(primaryEntity));
		}

		/// <summary>
		/// Removes the group with the specified identity.
		/// </summary>
		/// <param name="identity">The group's identity.</param>
		internal void RemoveGroup(Guid identity)
		{
			RemoveGroup(identity, false);
		}


		/// <summary>
		/// Removes the group with the specified identity.
		/// </summary>
		/// <param name="groupId">The group's identity.</param>
		/// <param name="removeParts">
		/// If true removes all parts belonging to the group.
		/// If false the group is removed but the the parts will stay.
		/// </param>
		internal void RemoveGroup(Guid groupId, bool removeParts)
		{
			ReportGroup group = GetGroup(groupId);

			if (group == null)
			{
				throw new InvalidOperationException("A group with the specified identity doesn't exist.");
			}

			// Entries are dropped from locationToGroup before RemovePart runs, so GetGroup finds
			// no group and the part is not removed from the group while the group's parts are
			// being enumerated.
			foreach (Part part in group.Parts)
			{
				locationToGroup.Remove(part.Location);

				if (removeParts)
				{
					RemovePart(part.Location);
				}
			}

			// Handlers are detached so a removed group no longer writes into this sheet's location
			// map.
			group.PartAdded -= GroupPartAdded;
			group.PartRemoved -= GroupPartRemoved;

			reportGroups.Remove(group);
		}

		/// <summary>
		/// Updates the a group's report elements with the specified identity.
		/// </summary>
		/// <param name="groupId">The group's identity.</param>
		/// <param name="enabledElements">The enabled report elements.</param>
		/// <param name="disabledElements">The disabled report elements.</param>
		public void UpdateGroup(
			Guid groupId,
			IEnumerable<ReportElementIdentity> enabledElements,
			IEnumerable<ReportElementIdentity> disabledElements)
		{
			ReportGroup group = GetGroup(groupId);
			if (group == null)
			{
				throw new InvalidOperationException("A group with the specified identity doesn't exist.");
			}

			group.SetEnabledElements(enabledElements);
			group.SetDisabledElements(disabledElements);
		}

		/// <summary>
		/// Updates the a group's report elements with the specified identity.
		/// </summary>
		/// <param name="groupId">The group's identity.</param>
		/// <param name="elements">The elements specifying which report element is active and which ones are inactive.</param>
		public void UpdateGroup(Guid groupId, IEnumerable<ReportElementIdentity> elements)
		{
			ReportGroup group = GetGroup(groupId);
			if (group == null)
			{
				throw new InvalidOperationException("A group with the specified identity doesn't exist.");
			}

			group.UpdateElements(elements);
		}

		public ReportPart AddPart(Location location, IReportPartContent content)
		{
			var part = new ReportPart(location, content);

			AddOrUpdatePart(location, part);

			return part;
		}

		public void AddPart(ReportPart part)
		{
			if (part == null)
			{
				throw new ArgumentNullException(nameof(part));
			}

			base.AddPart(part.Location, part);
		}

		public ReportPart GetOrCreatePart(Location location)
		{
			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			var part = GetPart(location);

			if (part == null)
			{
				part = new ReportPart(location);
				AddOrUpdatePart(location, part);
			}

			return part;
		}

		public ReportPart GetOrCreatePart(Location location, IReportPartContent reportPartContent)
		{
			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			if (reportPartContent == null)
			{
				throw new ArgumentNullException(nameof(reportPartContent));
			}

			var part = GetPart(location);

			if (part == null)
			{
				part = new ReportPart(location, reportPartContent);
				AddOrUpdatePart(location, part);
			}

			return part;
		}

		public ReportPart UpdateOrCreatePart(Location location, IReportPartContent reportPartContent)
		{
			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			if (reportPartContent == null)
			{
				throw new ArgumentNullException(nameof(reportPartContent));
			}

			var part = GetPart(location);

			if (part == null)
			{
				part = new ReportPart(location, reportPartContent);
				AddOrUpdatePart(location, part);
			}
			else
			{
				part.Content = reportPartContent;
			}

			return part;
		}

		/// <summary>
		/// Indicates whether a part with the specified report location exists.
		/// </summary>
		/// <param name="location">The part location to lookup.</param>
		/// <returns>The result of the lookup.</returns>
		public bool ContainsLocation(Location location)
		{
			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}

			// A location also counts as taken when it is one of a part's suppression locations,
			// not only its own location.
			return GetParts().Any(x => x.Location.Equals(location) || x.Suppressions.SuppressionLocations.Any(l => l.Equals(location)));
		}

		public override ISheetDefinition DeepClone()
		{
			var clone = new ReportSheetDefinition();

			// Groups are cloned first and mapped by location; their handlers are wired to the
			// clone so later changes update the clone's map, not this one.
			foreach (ReportGroup group in this.reportGroups)
			{
				ReportGroup groupClone = group.DeepClone();
				clone.reportGroups.Add(groupClone);
				foreach (Part part in group.Parts)
				{
					clone.locationToGroup.Add(part.Location, groupClone);
				}

				groupClone.PartAdded += clone.GroupPartAdded;
				groupClone.PartRemoved += clone.GroupPartRemoved;
			}

			var clonedParts = new Dictionary<Guid, ReportPart>(PartCount);
			foreach (ReportPart part in GetParts())
			{
				var partClone = part.DeepClone() as ReportPart;
				clone.AddPart(partClone);
				clonedParts.Add(partClone.Id, partClone);
			}

			// Hierarchies are rebuilt depth first so every parent node is in the clone's set
			// before its children are added under it; node clones are re-pointed at the cloned
			// parts through clonedParts.
			foreach ((ReportPartNode partNode, IEnumerable<ReportPartNode> children) in GetPartNodesDepthFirst())
			{
				clone.partNodes.Add(partNode.DeepClone(clonedParts), children.Select(c => c.DeepClone(clonedParts)));
			}

			clone.Criteria = Criteria?.DeepClone() as ReportCriteria;
			clone.IsCriteriaEnabled = IsCriteriaEnabled;
			clone.LastRefreshTime = LastRefreshTime;
			clone.ShowContentIntersections = ShowContentIntersections;
			clone.HasChanges = HasChanges;

			return clone;
		}

		public override void ReadXml(XmlReader reader)
		{
			// The lookup is lazy so that it is built only once a groups or hierarchy element is
			// read, after base.ReadXml has loaded the parts; building it earlier would capture an
			// empty part set.
			var partsLookup =
				new Lazy<Dictionary<Guid, ReportPart>>(() => GetParts().ToDictionary(p => p.Id), false);

			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			base.ReadXml(reader);

			while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case "criteria":
							Criteria = new ReportCriteria();
							Criteria.ReadXml(reader);
							break;
						case IsCriteriaEnabledElementName:
							IsCriteriaEnabled = reader.GetElementValue<bool>();
							break;
						case LastRefreshTimeElementName:
							// The time is written in UTC and converted back to local time on read,
							// so a sheet saved in one time zone shows the same instant in another.
							LastRefreshTime = XmlConvert
								.ToDateTime(reader.ReadElementContentAsString(), XmlDateTimeSerializationMode.Utc)
								.ToLocalTime();
							break;
						case ShowContentIntersectionsElementName:
							ShowContentIntersections = reader.GetElementValue<bool>();
							break;
						case HasChangesElementName:
							HasChanges = reader.GetElementValue<bool>();
							break;
						case "groups":
							ReadGroups(reader, partsLookup);
							break;
						case "hierarchyParts":
							ReadHierarchyParts(reader, partsLookup);
							break;
						default:
							reader.Skip();
							break;
					}
				}
				else
				{
					reader.Skip();
				}

				// Moves back from any attribute the element readers leave the reader on, so the
				// loop tests the node type of an element.
				reader.MoveToElement();
			}

			// Consumes the sheet's closing tag so the caller's reader continues after this
			// element.
			reader.ReadEndElement();
		}

		public override void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			base.WriteXml(writer);

			writer.WriteElementString(HasChangesElementName, XmlConvert.ToString(HasChanges));
			writer.WriteElementString(IsCriteriaEnabledElementName, XmlConvert.ToString(this.IsCriteriaEnabled));

			if (Criteria != null)
			{
				writer.WriteStartElement("criteria");
				Criteria.WriteXml(writer);
				writer.WriteEndElement();
			}

			writer.WriteElementString(
				LastRefreshTimeElementName,
				XmlConvert.ToString(LastRefreshTime.ToUniversalTime(), XmlDateTimeSerializationMode.Utc));

			writer.WriteElementString(ShowContentIntersectionsElementName, XmlConvert.ToString(ShowContentIntersections));

			if (this.reportGroups.Count > 0)
			{
				// The groups element is written only when groups exist; ReadXml keeps the current
				// groups when the element is absent.
				writer.WriteEnumerable(this.reportGroups, "groups", (w, g) =>
				{
					w.WriteStartElement("group");
					g.WriteXml(w);
					w.WriteEndElement();
				});
			}

			if (partNodes.Any())
			{
				// Written depth first, each entry holding a parent node and its direct children,
				// so the reader can add hierarchies top down in file order.
				writer.WriteEnumerable(GetPartNodesDepthFirst(), "hierarchyParts", (w, p) =>
				{
					w.WriteStartElement("hierarchyPart");
					p.partNode.WriteXml(w);

					writer.WriteEnumerable(p.children, "children", (wr, c) => c.WriteXml(wr));

					w.WriteEndElement();
				});
			}
		}

		public void SyncGroups()
		{
			// Rebuilds the location map from scratch after each group resyncs its parts against
			// the current part set by Id.
			this.locationToGroup.Clear();

			var partsLookup = new Lazy<Dictionary<Guid, ReportPart>>(() => GetParts().ToDictionary(p => p.Id), false);

			foreach (var group in this.reportGroups)
			{
				group.SyncParts(partsLookup.Value);

				foreach (var part in group.Parts)
				{
					locationToGroup.Add(part.Location, group);
				}
			}
		}

		/// <summary>
		/// The collection is replaced, but locationToGroup is only added to, so reading into a
		/// sheet whose map already holds these locations throws on the duplicate key.
		/// </summary>
		private void ReadGroups(XmlReader reader, Lazy<Dictionary<Guid, ReportPart>> partsLookup)
		{
			reportGroups = new ReportGroupCollection(reader.GetCollection("group", r =>
				{
					var group = new ReportGroup();
					group.ReadXml(r, GetPartFunc(partsLookup));

					foreach (var groupPart in group.Parts)
					{
						locationToGroup.Add(groupPart.Location, group);
					}

					group.PartAdded += GroupPartAdded;
					group.PartRemoved += GroupPartRemoved;

					return group;
				}));
		}

		private void ReadHierarchyParts(XmlReader reader, Lazy<Dictionary<Guid, ReportPart>> partsLookup)
		{
			var parts = reader.GetCollection(
				"hierarchyPart",
				rdr => GetHierarchyPart(reader, partsLookup));

			foreach (var (parent, children) in parts)
		{
				partNodes.Add(parent, children);
			}
		}

		private void GroupPartRemoved(object sender, GroupPartEventArgs e)
		{
			locationToGroup.Remove(e.Part.Location);
		}

		private void GroupPartAdded(object sender, GroupPartEventArgs e)
		{
			// The indexer overwrites, so a part moving to another group points at the newest
			// group.
			locationToGroup[e.Part.Location] = sender as ReportGroup;
		}

		private IEnumerable<(ReportPartNode partNode, IEnumerable<ReportPartNode> children)> GetPartNodesDepthFirst()
		{
			// Roots are looked up again to get the stored nodes carrying entities and options;
			// descendants without children are skipped because they only appear in their parent's
			// children list.
			foreach (ReportPartNode partNode in partNodes.Roots)
			{
				if (partNodes.TryGetItem(partNode, out ReportPartNode rootParent))
				{
					yield return ValueTuple.Create(rootParent, partNodes.GetChildren(rootParent));

					foreach (ReportPartNode child in partNodes.GetDescendants(rootParent))
					{
						if (partNodes.TryGetItem(child, out ReportPartNode childToSerialize))
						{
							IEnumerable<ReportPartNode> cs = partNodes.GetChildren(childToSerialize);

							if (cs.Any())
							{
								yield return ValueTuple.Create(childToSerialize, cs);
							}
						}
					}
				}
			}
		}

		private static Func<Guid, ReportPart> GetPartFunc(Lazy<Dictionary<Guid, ReportPart>> partsLookup)
		{
			return id =>
			{
				partsLookup.Value.TryGetValue(id, out var part);
				return part;
			};
		}

		/// <summary>
		/// Reads one hierarchyPart element; a missing partNode or empty children list is rejected,
		/// since HierarchicalSet entries always need a parent and at least one child.
		/// </summary>
		private static (ReportPartNode parentNode, List<ReportPartNode> children) GetHierarchyPart(
			XmlReader reader,
			Lazy<Dictionary<Guid,ReportPart>> partsLookup)
		{
			var node = new ReportPartNode();
			var children = new List<ReportPartNode>();

			reader.ReadStartElement();
			reader.MoveToContent();

			while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					switch (reader.LocalName)
					{
						case "partNode":
							node = GetPartNode(reader, partsLookup);
							break;
						case "children":
							foreach (var child in reader.GetCollection("partNode", rdr => GetPartNode(rdr, partsLookup)))
				{
								children.Add(child);
							}

							break;
						default:
							reader.Skip();
							break;
					}
				}
				else
				{
					reader.Skip();
				}
			}

			reader.ReadEndElement();

			if (node == null || children.IsNullOrEmpty())
			{
				throw new InvalidOperationException("Invalid hierarchy part with no parent or empty children.");
			}

			return (parentNode: node, children: children);
		}

		private static ReportPartNode GetPartNode(XmlReader reader, Lazy<Dictionary<Guid, ReportPart>> partsLookup)
		{
			var node = new ReportPartNode();

			node.ReadXml(reader, GetPartFunc(partsLookup));

			return node;
		}

		/// <summary>
		/// Removes the descendants and then replaces the stored root with a bare node holding no
		/// entities or options; the part stays in the set, but its hierarchy data is dropped.
		/// </summary>
		private bool RemoveHierarchy(ReportPart part)
		{
			if (part == null)
			{
				return false;
			}

			var partToRemove = new ReportPartNode(part);

			if (!partNodes.TryGetItem(partToRemove, out ReportPartNode node))
			{
				return false;
			}

			partNodes.RemoveDescendants(partToRemove);
			partNodes.Replace(node, partToRemove);

			return true;
		}
	}
}
