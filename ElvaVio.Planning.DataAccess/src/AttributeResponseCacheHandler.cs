/*
 * Caches attribute definitions and their value trees in a SQLite database for the generic element
 * cache handler. Each attribute is stored as its own entity row, carrying name, type, sequence
 * number and dimension, with its values flattened depth-first into element rows under that entity.
 * Retrieve reads the attribute entities, limited to the requested ids when any are given, rebuilds
 * each value tree and returns the attributes ordered by type group and then by name.
 * ShouldResponseBeCached keeps responses without attributes out of the store.
 */
namespace ElvaVio.Planning.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;

    using ElvaVio.Common;
    using ElvaVio.Planning.Client;

    internal class AttributeResponseCacheHandler : ElementResponseCacheHandler<AttributeResponse, AttributeRequest>
    {
        public AttributeResponseCacheHandler(string databaseFilePath)
            : base(databaseFilePath)
        { }

        public AttributeResponseCacheHandler()
        { }

        protected override AttributeResponse Retrieve(AttributeRequest request, SQLiteConnection connection)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            AttributeOutput output = new AttributeOutput();
            using (PlanningDbContext planningDbContext = GetPlanningDbContext(connection))
            {
                // An empty set means no filter, and GetAttributes then returns every attribute
                // entity.
                var filteredIds = new HashSet<string>(request.FilteredIds.Select(id => id));

                // OrderBy consumes the whole lazy sequence here, inside the using block, so every
                // entity and element query runs before the context is disposed.
                foreach (var attribute in GetAttributes(planningDbContext, filteredIds).OrderBy(a => GetAttributeTypeSortOrder(a.AttributeType)).ThenBy(a => a.Name))
                {
                    output.Attributes.Add(attribute);
                }
            }

            return new AttributeResponse
            {
                Output = output,
                Success = true
            };
        }

        protected override async Task StoreInternal(SQLiteConnection connection, AttributeResponse response)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            // Attributes are written one at a time, each entity awaited before its value rows,
            // which name the attribute Id as their owning entity.
            foreach (var attribute in response.Output.Attributes)
            {
                var attributeEntity = new Entity(
                    attribute.Id,
                    ModelElementType.Attribute,
                    attribute.Name,
                    (int)attribute.AttributeType,
                    attribute.SequenceNumber,
                    attribute.DimensionId);

                await DatabaseQueryHelper.InsertEntities(
                    connection,
                    new[]
                    {
                        attributeEntity,
                    })
                    .ConfigureAwait(false);

                await DatabaseQueryHelper.InsertElements(
                    connection,
                    GetModelElements(attribute.AttributeType, attribute.AttributeValues, attribute.Id, 0))
                    .ConfigureAwait(false);
            }
        }

        protected override bool ShouldResponseBeCached(AttributeResponse response)
        {
            // A null response or Output yields null, which is not equal to false, so such
            // responses are never cached.
            return response?.Output?.Attributes.IsNullOrEmpty() == false;
        }

        private IEnumerable<Element> GetModelElements(AttributeType attributeType, ICollection<AttributeValue> attributeValues, string entityId, int sortOrder, string parentId = null)
        {
            foreach (AttributeValue attributeValue in attributeValues)
            {
                var element = CreateElement(attributeValue, entityId, sortOrder++, parentId);
                // Every value row, at any depth, takes the attribute's type rather than a type of
                // its own.
                element.Type = (short)attributeType;
                yield return element;

                // The recursive call gets its own copy of sortOrder, one past this value's, so
                // siblings are numbered consecutively and the caller's counter is unaffected by
                // the subtree.
                foreach (Element subElement in GetModelElements(attributeType, attributeValue.AttributeValues, entityId, sortOrder, attributeValue.Id))
                {
                    yield return subElement;
                }
            }
        }

        private static Planning.Client.Attribute CreateAttribute(PlanningDbContext planningDbContext, Entity attributeEntity)
        {
            var attribute = new Planning.Client.Attribute
            {
                Id = attributeEntity.Id.ToString(CultureInfo.InvariantCulture),
                Name = attributeEntity.Name,
                DimensionId = attributeEntity.RelatedEntityId?.ToString(CultureInfo.InvariantCulture),
            };

            // Without a stored custom type the attribute keeps the default AttributeType.
            if (attributeEntity.CustomEntityType.HasValue)
            {
                attribute.AttributeType = (AttributeType)attributeEntity.CustomEntityType.Value;
            }

            var attributeValues = new Dictionary<string, AttributeValue>();
            foreach (Element element in GetElements(planningDbContext, attributeEntity.Id))
            {
                var attributeValue = new AttributeValue
                {
                    Id = element.Id,
                    Name = element.Name
                };

                attributeValues.Add(attributeValue.Id, attributeValue);

                AttributeValue parent;
                // A value is linked only when its parent row came earlier in the element sequence;
                // a repeated Id makes Dictionary.Add throw.
                if (element.ParentId != null && attributeValues.TryGetValue(element.ParentId, out parent))
                {
                    parent.AttributeValues.Add(attributeValue);
                }

                // Only root values go on the attribute; deeper ones are reached through their
                // parents.
                if (element.ParentId == null)
                {
                    attribute.AttributeValues.Add(attributeValue);
                }
            }

            return attribute;
        }

        private static IEnumerable<Planning.Client.Attribute> GetAttributes(PlanningDbContext planningDbContext, HashSet<string> filters)
        {
            // Count == 0 short-circuits the predicate, so an empty filter set matches all
            // attribute entities.
            foreach (var attributeEntity in planningDbContext.Entities.Where(e => e.Type == ModelElementType.Attribute && (filters.Count == 0 || filters.Contains(e.Id))))
            {
                yield return CreateAttribute(planningDbContext, attributeEntity);
            }
        }

        /// <summary>
        /// Ranks types for display: Flow 1, Balance 2, Nonadditive 3, anything else last; with
        /// ThenBy on Name, a Flow named Z still precedes a Balance named A.
        /// </summary>
        private static int GetAttributeTypeSortOrder(AttributeType attributeType)
        {
            switch (attributeType)
            {
                case AttributeType.Flow:
                    return 1;
                case AttributeType.Balance:
                    return 2;
                case AttributeType.Nonadditive:
                    return 3;
                default:
                    return int.MaxValue;
            }
        }
    }
}
