/*
 * Asks the planning service for all dimensions, including uncategorized values, and turns them
 * into a report tree: a root group, one non-addable type group per dimension, and beneath it the
 * dimension values nested as in the response. Dimensions found among the data instance's secured
 * dimensions mark their top-level values as default. AddChildren recurses through the value
 * hierarchy, so the tree depth follows the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Provider implementation for dimensions
    /// </summary>
    public class DimensionProvider : PlanningElementProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DimensionProvider"/> class.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="sortOrder">The index.</param>
        public DimensionProvider(PlanningDataProvider provider, int sortOrder) : base(provider, sortOrder)
        {
        }

        /// <summary>
        /// Gets the element tree of the dimension.
        /// </summary>
        /// <param name="dataInstance">The data instance</param>
        /// <returns>
        /// The hierarchical structure of elements in the element tree
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="dataInstance"/> is <c>null</c>.</exception>
        public override async Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof (dataInstance));
            }
            // Uncategorized values are requested so AddChildren can build them with a separate
            // uncategorized element id; attributes are left out.
            var request = new DimensionRequest {
                Uncategorized = true
                ,IncludeAttributes = false
            };
            var response = await PlanningDataProvider.SubmitAsync(request, cancellationToken, true).ConfigureAwait(false);
            // A null response yields no tree at all rather than an empty group.
            if (response == null)
            {
                return null;
            }
            ReportElementGroup dimensionGroup = new ReportElementGroup(new StringEntityIdentity("Dimension.GroupId"), Strings.DimensionsGroupName);
            ReportElementNode tree = new ReportElementNode(dimensionGroup);
            // Only secured entries of type Dimension count; their ids are parsed once into a set,
            // so each dimension's check is a hash lookup and repeated ids collapse.
            HashSet<int> secured = new HashSet<int>(GetSecuredDimensions(dataInstance).Where((SecuredDimension d) => d.DimensionType == SecuredDimensionType.Dimension).Select((SecuredDimension d) => d.Id.ParseAsInt()));
            foreach (Dimension dimension in response.Output.Dimensions)
            {
                PlanningElementTypeIdentity entityIdentity = new PlanningElementTypeIdentity(EntityType.Dimension, dimension.Id.ParseAsInt());
                ReportElementTypeGroup typeGroup = new ReportElementTypeGroup(entityIdentity, dimension.Name);
                bool isDefault = secured.Contains(dimension.Id.ParseAsInt());
                PlanningElementType typeDescription = new PlanningElementType(entityIdentity, PlanningElementType.GetUniqueTypeName(dimension.Name, EntityType.Dimension), isDefault);
                // The per-dimension group is flagged as not addable to the report; its value
                // elements below are appended separately.
                typeGroup.CanAddToTheReport = false;
                ReportElementNode typeNode = this.AppendChild(tree, typeGroup);
                foreach (DimensionValue value in dimension.DimensionValues)
                {
                    this.AddChildren(typeDescription, typeNode, value, dimension.Id.ParseAsInt(), isDefault);
                }
            }
            return tree;
        }

        /// <summary>
        /// isDefault applies only to the values passed from GetElementTree; recursive calls pass
        /// false, so nested values are never default.
        /// </summary>
        private void AddChildren(PlanningElementType dimensionType, ReportElementNode parentNode, DimensionValue dimensionValue, int dimensionId, bool isDefault = false)
        {
            DimensionElement element = null;
            if (dimensionValue.IsUncategorized)
            {
                // Uncategorized values do not use their own Id as the element id;
                // GetUncategorizedElementId combines the owning dimension id with the value id.
                int uncategorizedElementId = GetUncategorizedElementId(dimensionId, dimensionValue.Id.ParseAsInt());
                element = new DimensionElement(uncategorizedElementId, dimensionValue.Name, dimensionValue.ShortName, dimensionType, dimensionValue.IsUncategorized);
            }
            else
            {
                element = new DimensionElement(dimensionValue, dimensionType);
            }
            element.IsDefault = isDefault;
            ReportElementNode childNode = this.AppendChild(parentNode, element);
            // Children hang under the node just appended and keep the same dimension type and
            // dimension id.
            foreach (DimensionValue value in dimensionValue.DimensionValues)
            {
                this.AddChildren(dimensionType, childNode, value, dimensionId, false);
            }
        }
    }
}
