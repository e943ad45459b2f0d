/*
 * Stores dimension responses in the SQLite cache as entity and element rows and rebuilds them on
 * request. StoreInternal runs inside the base class's single transaction. It writes one entity row
 * per dimension and flattens that dimension's value tree into element rows that point to their
 * parent through ParentId. Retrieve reads the dimension entities ordered by name. CreateDimension
 * then reads each dimension's elements by SortOrder and relinks them into a tree, which works
 * because a child's SortOrder is always above its parent's.
 */
using System;
using System.Collections.Generic;
 using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;

namespace ElvaVio.Planning.DataAccess
{
    using ElvaVio.Planning.Client;
    using System.Data.SQLite;

    /// <inheritdoc />
    internal class DimensionResponseCacheHandler : ElementResponseCacheHandler<DimensionResponse, DimensionRequest>
    {
        public DimensionResponseCacheHandler(string databaseFilePath) : base(databaseFilePath)
        {
        }

        /// <summary>
        /// Leaves the database file path unset; Retrieve works on the connection the caller passes
        /// in.
        /// </summary>
        public DimensionResponseCacheHandler()
        {
        }

        /// <inheritdoc />
        protected override DimensionResponse Retrieve(DimensionRequest request, SQLiteConnection connection)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            var dimensionOutput = new DimensionOutput();
            using (var planningDbContext = GetPlanningDbContext(connection))
            {
                // An empty FilteredIds gives an empty set, which the query below treats as no
                // filter, so every dimension entity is returned.
                var filters = new HashSet<string>(request.FilteredIds.Select(id => id));
                var dimensionEntities = planningDbContext.Entities
                    .Where(e => e.Type == ModelElementType.Dimension && (filters.Count == 0 || filters.Contains(e.Id)))
                    .OrderBy(e => e.Name);

                foreach (var dimensionEntity in dimensionEntities)
                {
                    dimensionOutput.Dimensions.Add(CreateDimension(planningDbContext, dimensionEntity));
                }
            }

            // Success is true even when no entity matched and the dimension list is empty.
            return new DimensionResponse { Output = dimensionOutput, Success = true };
        }

        /// <inheritdoc />
        protected override async Task StoreInternal(SQLiteConnection connection, DimensionResponse response)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));
            if (response == null) throw new ArgumentNullException(nameof(response));

            foreach (var item in response.Output.Dimensions)
            {
                var queryEntity = new Entity(item.Id, ModelElementType.Dimension, item.Name);
                queryEntity.SequenceNumber = item.SequenceNumber;

                // Each dimension is written with two calls, the entity first and then its values,
                // and value numbering restarts at 0 for each dimension.
                await DatabaseQueryHelper.InsertEntities(connection, new[] { queryEntity }).ConfigureAwait(false);
                await DatabaseQueryHelper.InsertElements(connection, GetModelElements(item.DimensionValues, item.Id, 0)).ConfigureAwait(false);
            }
        }

        /// <inheritdoc />
        protected override bool ShouldResponseBeCached(DimensionResponse response)
        {
            if (response == null)
            {
                return false;
            }

            // A null Output makes the left side null, which is not equal to false, so such a
            // response is not cached.
            return response.Output?.Dimensions.IsNullOrEmpty() == false;
        }

        /// <summary>
        /// Yields each value before its descendants. Siblings take consecutive numbers and children
        /// start just after their parent, but a child's numbering does not advance its parent's
        /// siblings: roots A and B, with A's children A1 and A2, get A=0, A1=1, A2=2, B=1.
        /// </summary>
        private IEnumerable<Element> GetModelElements(System.Collections.ObjectModel.Collection<DimensionValue> dimensionValues, string entityId, int sortOrder, string parentId = null)
        {
            foreach (var dimensionValue in dimensionValues)
            {
                var element = CreateElement(dimensionValue, entityId, sortOrder++, parentId);
                element.ShortName = dimensionValue.ShortName;
                element.Description = dimensionValue.Description;

                yield return element;

                foreach (var childDimension in GetModelElements(dimensionValue.DimensionValues, entityId, sortOrder, dimensionValue.Id))
                {
                    yield return childDimension;
                }
            }
        }

        /// <summary>
        /// ShortName is filled from the entity name, since StoreInternal keeps only the dimension's
        /// id, name and sequence number.
        /// </summary>
        private static Dimension CreateDimension(PlanningDbContext planningDbContext, Entity dimensionEntity)
        {
            var dimension = new Dimension
            {
                Id = dimensionEntity.Id.ToString(CultureInfo.InvariantCulture),
                Name = dimensionEntity.Name,
                ShortName = dimensionEntity.Name,
            };

            var dimensionValues = new Dictionary<string, DimensionValue>();
            foreach (var element in GetElements(planningDbContext, dimensionEntity.Id))
            {
                var dimensionValue = new DimensionValue
                {
                    Id = element.Id,
                    Name = element.Name,
                    Description = element.Description,
                    ShortName = element.ShortName,
                };
                // Add throws if two elements of one dimension share an id.
                dimensionValues.Add(dimensionValue.Id, dimensionValue);
                // Relinking needs the parent to have been read first, which ordering by SortOrder
                // gives for rows written by StoreInternal; an element whose parent is absent ends
                // up neither under a parent nor at the top level.
                if (element.ParentId != null && dimensionValues.TryGetValue(element.ParentId, out var parentDimension))
                {
                    parentDimension.DimensionValues.Add(dimensionValue);
                }

                if (element.ParentId == null)
                {
                    dimension.DimensionValues.Add(dimensionValue);
                }
            }

            return dimension;
        }
    }
}
