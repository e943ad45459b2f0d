/*
 * Turns the planning service's secured-dimension list into planning element type identities,
 * mapping each secured kind to an entity type. Attribute restrictions need the attribute's own
 * type, so the full attribute list is fetched lazily, once per instance, and only when an
 * attribute restriction is met. Missing or unknown attributes raise PlanningDataSourceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;
using Attribute = ElvaVio.Planning.Client.Attribute;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    public class RestrictedElementTypesProvider
    {
        private readonly PlanningDataProvider provider;
        /// <summary>
        /// Maps each parsed attribute id to its type; it is null when the attribute response has no
        /// output, and ToDictionary throws on duplicate ids.
        /// </summary>
        private readonly Lazy<Dictionary<int, AttributeType>> attributeTypes;

        public RestrictedElementTypesProvider(PlanningDataProvider provider)
        {
            this.provider = provider ?? throw new ArgumentNullException(nameof (provider));
            this.attributeTypes = new Lazy<Dictionary<int, AttributeType>>(() => {
                var attributes = this.provider.Submit(new AttributeRequest { IncludeAll = true }, true).Output;
                return attributes?.Attributes.ToDictionary((Attribute a) => a.Id.ParseAsInt(), (Attribute a) => a.AttributeType);
            });
        }

        public IEnumerable<PlanningElementTypeIdentity> GetRestrictedElementTypes()
        {
            var response = this.provider.Submit(new SecuredDimensionsRequest());
            // A null or unsuccessful response yields an empty sequence; otherwise Select is
            // deferred, so type lookups and their exceptions happen only when the caller
            // enumerates.
            return response?.Success != true ? Enumerable.Empty<PlanningElementTypeIdentity>() : response.Output.SecuredDimensions.Select((SecuredDimension d) => new PlanningElementTypeIdentity(this.GetElementType(d), d.Id.ParseAsInt()));
        }

        private EntityType GetAttributeType(SecuredDimension securedDimension)
        {
            // An attribute restriction can't be typed without the lookup, so a null or empty
            // lookup is reported as a data-source error.
            if (this.attributeTypes.Value.IsNullOrEmpty()) {
                throw new PlanningDataSourceException("Couldn't retrieve the list of dimensions required to determine the restricted attribute type.");
            }
            AttributeType attributeType;
            if (!this.attributeTypes.Value.TryGetValue(securedDimension.Id.ParseAsInt(), out attributeType))
            {
                throw new PlanningDataSourceException("Couldn't retrieve the attribute specified as restricted attribute type.");
            }
            switch (attributeType)
            {
                case AttributeType.Account:
                    return EntityType.AccountAttribute;
                case AttributeType.Level:
                    return EntityType.LevelAttribute;
                case AttributeType.Dimension:
                    return EntityType.DimensionAttribute;
                default:
                    // Attribute types other than account, level and dimension map to
                    // EntityType.None.
                    return EntityType.None;
            }
        }

        private EntityType GetElementType(SecuredDimension securedDimension)
        {
            switch (securedDimension.DimensionType)
            {
                case SecuredDimensionType.Account:
                    return EntityType.Account;
                case SecuredDimensionType.Level:
                    return EntityType.Level;
                case SecuredDimensionType.Version:
                    return EntityType.Version;
                case SecuredDimensionType.Dimension:
                    return EntityType.Dimension;
                case SecuredDimensionType.Attribute:
                    // Only attribute restrictions trigger the lazy attribute fetch.
                    return this.GetAttributeType(securedDimension);
                default:
                    return EntityType.None;
            }
        }
    }
}
