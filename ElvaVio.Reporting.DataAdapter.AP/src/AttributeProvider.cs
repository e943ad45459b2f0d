/*
 * Builds the attributes branch of the classification tree from one attribute request that includes
 * uncategorized values. GetElementTree sorts each attribute under an account group, a level group
 * or a per-dimension group, and it creates the dimension groups on demand from a lazily loaded
 * dimension lookup. It also marks attributes that the data instance lists as secured attribute
 * dimensions. AddAttributeNodes adds a typed group per attribute, and AddChildren walks the
 * attribute's value hierarchy recursively, turning every value into an AttributeElement. Account
 * and level groups are appended to the root first; dimension groups are appended last, ordered by
 * name.
 */
namespace ElvaVio.Reporting.DataAdapter.AP
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ElvaVio.Common;
    using ElvaVio.Planning.Client;
    using ElvaVio.Planning.DataAccess;
    using Attribute = ElvaVio.Planning.Client.Attribute;

    /// <summary>
    /// Converts AttributeResponse entries into ReportElementNode objects which can be added to the
    /// root ReportElementNode object which represents the attributes tree root.
    /// </summary>
    public class AttributeProvider : PlanningElementProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributeProvider"/> class.
        /// </summary>
        /// <param name="provider"><see cref="PlanningDataProvider"/> which will be used to fetch planning data.</param>
        /// <param name="sortOrder">The order of this provider's nodes in the resulting classification tree.</param>
        public AttributeProvider(PlanningDataProvider provider, int sortOrder)
            : base(provider, sortOrder)
        {
        }

        /// <summary>
        /// Asynchronously creates and populates a ReportElementNode tree with attributes from
        /// AttributeResponse objects.
        /// </summary>
        /// <param name="dataInstance">Planning instance for which to build the element tree.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>ReportElementNode of known element types for the attributes tree.</returns>
        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "The nodes are not disposed on purpose. They must stay alive while the report is rendering.")]
        public override async Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException("dataInstance");
            }

            // Uncategorized = true asks for uncategorized values as well, and AddChildren gives
            // those values their own element IDs.
            var response = await
                this.PlanningDataProvider
                .SubmitAsync(new AttributeRequest { Uncategorized = true }, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);

            if (response == null)
            {
                return null;
            }

            // Create root node
            var rootGroup = new ReportElementGroup(new StringEntityIdentity("Attributes_GroupId"), Strings.AttributesGroupName);
            var rootNode = new ReportElementNode(rootGroup);

            // create top level source types groups
            ReportElementNode accountGroup = this.AppendChild(rootNode, new ReportElementGroup(new StringEntityIdentity("AttributeAccount.GroupId"), Strings.AccountAttributeGroupName));
            // These two groups are appended at once, so they always come before the dimension
            // groups, even when no account or level attributes arrive.
            ReportElementNode levelGroup = this.AppendChild(rootNode, new ReportElementGroup(new StringEntityIdentity("AttributeLevel.GroupId"), Strings.LevelAttributeGroupName));
            // Dimension groups are keyed by the parsed dimension Id and held back here until the
            // loop ends, so that they can be sorted before they are attached.
            var dimensionGroups = new Dictionary<int, ReportElementNode>();

            // Nothing is requested yet. The dimension request runs only when the first dimension
            // attribute without a group needs it, and its result is reused for every later one. A
            // response with no dimension attributes never triggers the fetch.
            Lazy<Task<Dictionary<int, Dimension>>> dimensions = this.GetDimensions(cancellationToken);

            // Only secured dimensions of type Attribute count here. Their parsed IDs go into a
            // set, so the secured check for each attribute is a single lookup.
            var securedAttributesIds = new HashSet<int>(
                GetSecuredDimensions(dataInstance)
                .Where(d => d.DimensionType == SecuredDimensionType.Attribute)
                .Select(d => d.Id.ParseAsInt()));

            foreach (Attribute apiAttribute in response.Output.Attributes)
            {
                ReportElementNode parent;
                EntityType entityType;

                switch (apiAttribute.AttributeType)
                {
                    case AttributeType.AccountAttributeType:
                        parent = accountGroup;
                        entityType = EntityType.AccountAttribute;
                        break;

                    case AttributeType.LevelAttributeType:
                        parent = levelGroup;
                        entityType = EntityType.LevelAttribute;
                        break;

                    case AttributeType.DimensionAttributeType:
                        if (!dimensionGroups.TryGetValue(apiAttribute.DimensionId.ParseAsInt(), out parent))
                        {
                            Dimension dimension;

                            // An attribute whose dimension is not in the lookup is skipped and
                            // gets no group. A later attribute of the same dimension is checked
                            // again against the same cached lookup.
                            if (!(await dimensions.Value.ConfigureAwait(continueOnCapturedContext: false)).TryGetValue(apiAttribute.DimensionId.ParseAsInt(), out dimension))
                            {
                                continue;
                            }

                            // The group is created detached and is attached to the root only after
                            // the loop. For example, dimension 7 named Region gets the identity
                            // AttributeDimension7.GroupId and a label made from the localized
                            // format filled with Region.
                            parent = new ReportElementNode(
                                new ReportElementGroup(
                                    new StringEntityIdentity(string.Format(
                                            CultureInfo.InvariantCulture,
                                            "AttributeDimension{0}.GroupId",
                                            dimension.Id)),
                                    string.Format(
                                        CultureInfo.CurrentCulture,
                                        Strings.DimensionAttributeGroupName,
                                        dimension.Name)));

                            dimensionGroups.Add(apiAttribute.DimensionId.ParseAsInt(), parent);
                        }

                        entityType = EntityType.DimensionAttribute;
                        break;

                    default:
                        // Debug.Fail signals only in debug builds; in a release build the
                        // attribute is simply skipped.
                        Debug.Fail("Only the predefined attributes are returned when there are no filters.");
                        continue;
                }

                if (parent != null)
                {
                    this.AddAttributeNodes(entityType, apiAttribute, parent, securedAttributesIds.Contains(apiAttribute.Id.ParseAsInt()));
                }
            }

            // Dimension groups are ordered by their group names, not by the order in the response.
            foreach (var dimensionGroup in dimensionGroups.Values.OrderBy(g => g.Value.Name))
            {
                this.AppendChild(rootNode, dimensionGroup);
            }

            return rootNode;
        }

        private void AddAttributeNodes(EntityType entityType, Attribute apiAttribute, ReportElementNode assignedGroup, bool isSecured)
        {
            // The same identity serves both the attribute's group and its element type, which ties
            // the values to their group.
            var identity = new PlanningElementTypeIdentity(entityType, apiAttribute.Id.ParseAsInt());
            var attributeGroup = new ReportElementTypeGroup(identity, apiAttribute.Name);
            // One element type is built per attribute and shared by every value node beneath it;
            // it carries the secured flag.
            var elementType = new PlanningElementType(identity, PlanningElementType.GetUniqueTypeName(apiAttribute.Name, entityType), isSecured);

            ReportElementNode newChild = this.AppendChild(assignedGroup, attributeGroup);

            foreach (AttributeValue attributeValue in apiAttribute.AttributeValues)
            {
                // isSecured is also passed as isDefault here, so only the first-level values of a
                // secured attribute get IsDefault set; the recursive calls use the false default.
                this.AddChildren(entityType, elementType, newChild, attributeValue, apiAttribute.Id.ParseAsInt(), isSecured);
            }
        }

        private Lazy<Task<Dictionary<int, Dimension>>> GetDimensions(CancellationToken cancellationToken)
        {
            var request = new DimensionRequest { Uncategorized = true, IncludeAttributes = false };

            async Task<Dictionary<int, Dimension>> LoadDimensions()
            {
                var response = await PlanningDataProvider.SubmitAsync(request, cancellationToken, true).ConfigureAwait(false);

                if (response != null)
                {
                    // ToDictionary throws if two dimensions parse to the same Id.
                    return response.Output.Dimensions.ToDictionary(d => d.Id.ParseAsInt());
                }

                // A null response gives an empty lookup, which causes every dimension attribute to
                // be skipped.
                return new Dictionary<int, Dimension>();
            }

            return new Lazy<Task<Dictionary<int, Dimension>>>(LoadDimensions);
        }

        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "The nodes are not disposed on purpose. They must stay alive while the report is rendering.")]
        private void AddChildren(EntityType entityType, PlanningElementType elementType, ReportElementNode parentNode, AttributeValue responseAttributeValue, int attributeId, bool isDefault = false)
        {
            AttributeElement newChild = null;

            // Uncategorized values get an element Id from GetUncategorizedElementId, built from
            // both the attribute Id and their own Id. Categorized values keep their own parsed Id
            // through the other constructor.
            if (responseAttributeValue.IsUncategorized)
            {
                int elementId = GetUncategorizedElementId(attributeId, responseAttributeValue.Id.ParseAsInt());
                newChild = new AttributeElement(elementId, responseAttributeValue.Name, elementType, responseAttributeValue.IsUncategorized);
            }
            else
            {
                newChild = new AttributeElement(responseAttributeValue, elementType);
            }

            newChild.IsDefault = isDefault;

            ReportElementNode newNode = this.AppendChild(parentNode, newChild);

            // Nested values reuse the attribute's element type and attribute Id, so at any depth
            // they stay under the same attribute type.
            foreach (AttributeValue child in responseAttributeValue.AttributeValues)
            {
                this.AddChildren(entityType, elementType, newNode, child, attributeId);
            }
        }
    }
}
