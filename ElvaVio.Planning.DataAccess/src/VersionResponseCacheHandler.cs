/*
 * Moves the version hierarchy of a VersionResponse between the client model and the SQLite cache.
 * On store, the nested versions are flattened depth first into element rows and version property
 * rows under the built-in Version entity, and the default version found in the tree is written to
 * the instance properties. On retrieval, the flat query rows are rebuilt into a tree through a
 * dictionary keyed by version id, and the default flag is restored by comparing each id with the
 * stored default id. ShouldResponseBeCached accepts only responses that carry at least one
 * top-level version.
 */
namespace ElvaVio.Planning.DataAccess
{
    using ElvaVio.Common;
    using ElvaVio.Planning.Client;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data.SQLite;
    using System.Threading.Tasks;

    /// <summary>
    /// Cache handler for VersionResponse, it is responsible for extracting the data of the response and store it in the local SQLite dB and vice versa.
    /// </summary>
    internal partial class VersionResponseCacheHandler : ElementResponseCacheHandler<VersionResponse, VersionRequest>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VersionResponseCacheHandler"/> class.
        /// </summary>
        /// <param name="databaseFilePath"> The path of the Database File.</param>
        public VersionResponseCacheHandler(string databaseFilePath)
            : base(databaseFilePath)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionResponseCacheHandler"/> class.
        /// </summary>
        public VersionResponseCacheHandler()
        {
        }

        /// <inheritdoc />
        protected override VersionResponse Retrieve(VersionRequest request, SQLiteConnection connection)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            VersionOutput versionOutput = new VersionOutput();
            using (PlanningDbContext dbContext = GetPlanningDbContext(connection))
            {
                var instanceProp = GetInstanceProperties(dbContext);
                // When there is no instance properties row, or its default id is null, "0" is
                // used, so no version is flagged default unless one has that id.
                var defaultVersionId = instanceProp?.DefaultVersionId ?? "0";

                // Maps every version id read so far to its object so CreateVersion can attach each
                // child to its parent; it lives for the whole loop.
                var dictionary = new Dictionary<string, Client.Version>();
                foreach (VersionQueryResult queryResult in GetVersions(dbContext))
                {
                    var version = CreateVersion(queryResult, defaultVersionId, dictionary);
                    // Only roots are added to the output; every other version is reachable only
                    // through the Versions collection of the parent it was attached to in
                    // CreateVersion.
                    if (queryResult.Version.ParentId == null)
                    {
                        versionOutput.Versions.Add(version);
                    }
                }
            }

            return new VersionResponse
            {
                Output = versionOutput,
                Success = true
            };
        }

        /// <inheritdoc />
        protected override async Task StoreInternal(SQLiteConnection connection, VersionResponse response)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            // add entity row for versions.
            Entity versionEntity = Entity.GetKnownEntity(BuiltInEntityId.Version);
            // The entity row carries the sequence number of the versions container and is inserted
            // first; the element rows below are created with its Id.
            versionEntity.SequenceNumber = response.Output.VersionsContainer.SequenceNumber;
            await DatabaseQueryHelper.InsertEntities(connection, new[] { versionEntity }).ConfigureAwait(false);

            // add elements rows for versions.
            var modelElements = GetModelElements(response.Output.Versions, versionEntity.Id, 0);
            // Item1 holds the flattened element rows and Item2 the property rows, one per version,
            // in the same order.
            await DatabaseQueryHelper.InsertElements(connection, modelElements.Item1).ConfigureAwait(false);
            await DatabaseQueryHelper.InsertVersionProperties(connection, modelElements.Item2).ConfigureAwait(false);

            // Item3 is null when no version in the tree is flagged default, and the stored default
            // is then left unchanged; otherwise it is written only when it differs from the stored
            // value.
            if (modelElements.Item3 != null)
            {
                var instanceProperty = DatabaseQueryHelper.GetInstanceProperties(connection);
                var defaultVersionId = modelElements.Item3;
                if (defaultVersionId != instanceProperty.DefaultVersionId)
                {
                    instanceProperty.DefaultVersionId = modelElements.Item3;
                    DatabaseQueryHelper.SetInstanceProperties(connection, instanceProperty);
                }
            }
        }

        /// <inheritdoc />
        protected override bool ShouldResponseBeCached(VersionResponse response)
        {
            if (response == null)
            {
                return false;
            }

            VersionOutput output = response.Output;
            if (output == null)
            {
                return false;
            }

            // False for a null response, a null output, or a null or empty Versions collection.
            return !output.Versions.IsNullOrEmpty();
        }

        /// <summary>
        /// Flattens the tree depth first, emitting each version before its children. sortOrder
        /// counts siblings, and the children of a version start at the value after that version's
        /// own. Example: roots A and B passed with 0 give A 0 and B 1, while A's children get 1, 2
        /// and so on. The returned default id is the last flagged version met.
        /// </summary>
        private (IEnumerable<Element>, IEnumerable<VersionProperty>, string) GetModelElements(Collection<ElvaVio.Planning.Client.Version> versions, string entityId, int sortOrder, string parentId = null)
        {
            List<Element> modelElements = new List<Element>();
            List<VersionProperty> versionPropertyElements = new List<VersionProperty>();
            string defaultVersionId = null;

            foreach (ElvaVio.Planning.Client.Version version in versions)
            {
                // add the current version to the list
                var modelElement = CreateElement(version, entityId, sortOrder++, parentId);
                modelElement.ShortName = version.ShortName;
                // The VersionType is kept as a short in the element's Type column and cast back in
                // CreateVersion.
                modelElement.Type = (short)version.VersionType;
                modelElements.Add(modelElement);
                versionPropertyElements.Add(GetVersionProperties(version));

                if (version.IsDefaultVersion)
                {
                    defaultVersionId = version.Id;
                }

                // handle child versions if any.
                var tuple = this.GetModelElements(version.Versions, entityId, sortOrder, version.Id);
                modelElements.AddRange(tuple.Item1);
                versionPropertyElements.AddRange(tuple.Item2);
                // A default found among the children replaces one set by this version or by an
                // earlier sibling.
                if (tuple.Item3 != null)
                {
                    defaultVersionId = tuple.Item3;
                }
            }
            return (modelElements, versionPropertyElements, defaultVersionId);
        }

        /// <summary>
        /// EntityId ties the property row to the built-in Version entity, the same entity
        /// StoreInternal inserts.
        /// </summary>
        private static VersionProperty GetVersionProperties(ElvaVio.Planning.Client.Version version)
        {
            return new VersionProperty()
            {
                ElementId = version.Id,
                EntityId = BuiltInEntityId.Version.ValueToString(),
                StartVersion = version.StartVersion,
                EndVersion = version.EndVersion,
                StartPlan = version.StartPlan,
                EndPlan = version.EndPlan,
                LeftScroll = version.LeftScroll,
                StartScroll = version.StartScroll,
                IsActualsVersion = version.IsActualsVersion
            };
        }

        /// <summary>
        /// Builds one client version from an element row and its property row and registers it in
        /// versions; Dictionary.Add throws ArgumentException if the same id comes twice.
        /// </summary>
        private static ElvaVio.Planning.Client.Version CreateVersion(VersionQueryResult versionQueryResult, string defaultVersionId, Dictionary<string, ElvaVio.Planning.Client.Version> versions)
        {
            Element versionElement = versionQueryResult.Version;
            VersionProperty versionProperties = versionQueryResult.VersionProperties;

            // A null Type becomes VersionType value 0.
            ElvaVio.Planning.Client.Version version = new ElvaVio.Planning.Client.Version
            {
                Id = versionElement.Id,
                Name = versionElement.Name,
                ShortName = versionElement.ShortName,
                IsDefaultVersion = (versionElement.Id == defaultVersionId),
                LeftScroll = versionProperties.LeftScroll,
                VersionType = (VersionType)versionElement.Type.GetValueOrDefault(),
                Description = versionElement.Description,
                EndPlan = versionProperties.EndPlan,
                EndVersion = versionProperties.EndVersion,
                StartPlan = versionProperties.StartPlan,
                StartScroll = versionProperties.StartScroll,
                StartVersion = versionProperties.StartVersion
            };

            versions.Add(version.Id, version);

            // handle parent version if any.
            if (versionElement.ParentId != null)
            {
                // A child is linked only when its parent was registered before it; the parent is
                // the same instance held in the dictionary, so children added to it appear in the
                // returned tree.
                if (versions.TryGetValue(versionElement.ParentId, out ElvaVio.Planning.Client.Version parentVersion))
                {
                    parentVersion.Versions.Add(version);
                }
            }

            return version;
        }

        /// <summary>
        /// Represents the results of Versions.
        /// </summary>
        private class VersionQueryResult
        {
            /// <summary> Versions.</summary>
            public Element Version { get; set; }

            /// <summary> Version properties.</summary>
            public VersionProperty VersionProperties { get; set; }
        }
    }
}
