/*
 * Stores level responses in the SQLite cache and rebuilds them on request; each level carries a
 * currency and a workflow status and may hold child levels. StoreInternal writes the built-in
 * level entity, then flattens the tree into element rows with parent links plus one level property
 * row per level. Retrieve first checks that a level entity exists. It then walks the level rows,
 * paired with their properties, from GetLevels and rebuilds the tree through CreateLevel and a
 * dictionary of the levels seen so far. Only the roots are returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Planning.Client;

namespace ElvaVio.Planning.DataAccess
{
    using System.Data.SQLite;

    /// <inheritdoc />
    internal partial class LevelResponseCacheHandler : ElementResponseCacheHandler<LevelResponse, LevelRequest>
    {
        public LevelResponseCacheHandler(string databaseFilePath) : base(databaseFilePath)
        {
        }

        public LevelResponseCacheHandler()
        {
        }

        /// <inheritdoc />
        protected override LevelResponse Retrieve(LevelRequest request, SQLiteConnection connection)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));

            var levelOutput = new LevelOutput();
            using (var planningDbContext = GetPlanningDbContext(connection))
            {
                // Only the existence of a Level entity is checked here; its id is not used
                // further.
                var levelEntityId = planningDbContext.Entities.FirstOrDefault(e => e.Type == ModelElementType.Level)?.Id.ToString(CultureInfo.InvariantCulture);
                if (levelEntityId == null)
                {
                    // With no level entity the handler returns null instead of a response.
                    return null;
                }

                var levels = new Dictionary<string, Level>();
                foreach (var element in GetLevels(planningDbContext))
                {
                    var level = CreateLevel(element, levels);
                    if (level != null)
                    {
                        // Children were already attached to their parent inside CreateLevel, so
                        // only roots go into the output.
                        if (element.Level.ParentId == null)
                        {
                            levelOutput.Levels.Add(level);
                        }
                    }
                }
            }

            return new LevelResponse { Output = levelOutput, Success = true };
        }

        /// <inheritdoc />
        protected override async Task StoreInternal(SQLiteConnection connection, LevelResponse response)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));
            if (response == null) throw new ArgumentNullException(nameof(response));

            var levelEntity = Entity.GetKnownEntity(BuiltInEntityId.Level);

            // The entity row comes from the known level entity, with only its sequence number
            // taken from the response.
            levelEntity.SequenceNumber = response.Output.LevelsContainer.SequenceNumber;
            await DatabaseQueryHelper.InsertEntities(connection, new[] { levelEntity }).ConfigureAwait(false);

            var (modelElements, levelProperties) = GetModelElements(response.Output.Levels, levelEntity.Id, 0);
            await DatabaseQueryHelper.InsertElements(connection, modelElements).ConfigureAwait(false);
            // Element rows are inserted before the level property rows, and both lists are built
            // in full before either insert.
            await DatabaseQueryHelper.InsertLevelProperties(connection, levelProperties).ConfigureAwait(false);
        }

        /// <inheritdoc />
        protected override bool ShouldResponseBeCached(LevelResponse response)
        {
            if (response == null)
            {
                return false;
            }

            // As for dimensions, a null Output compares as null, not false, so such a response is
            // not cached.
            return response.Output?.Levels.IsNullOrEmpty() == false;
        }

        /// <summary>
        /// Builds both lists eagerly in pre-order, each level before its descendants. Numbering
        /// follows the dimension scheme: siblings count up and children continue from just past
        /// their parent, so a child's SortOrder is always greater than its parent's, while numbers
        /// can repeat across branches.
        /// </summary>
        private (IEnumerable<Element> elements, IEnumerable<LevelProperty> levelProperies) GetModelElements(System.Collections.ObjectModel.Collection<Level> levels, string entityId, int sortOrder, string parentId = null)
        {
            var modelElements = new List<Element>();
            var levelProperties = new List<LevelProperty>();

            foreach (var level in levels)
            {
                var element = CreateElement(level, entityId, sortOrder++, parentId);
                element.ShortName = level.ShortName;
                modelElements.Add(element);
                // WorkflowStatus is stored as its integer value, and CreateLevel casts it back.
                levelProperties.Add(new LevelProperty(level.Id, entityId, level.Currency, (int)level.WorkflowStatus));

                var (childModelElements, childLevelProperties) = GetModelElements(level.Levels, entityId, sortOrder, level.Id);
                modelElements.AddRange(childModelElements);
                levelProperties.AddRange(childLevelProperties);
            }

            return (modelElements, levelProperties);
        }

        private static Level CreateLevel(LevelQueryResult levelQueryResult, Dictionary<string, Level> levels)
        {
            var element = levelQueryResult.Level;
            var levelProperty = levelQueryResult.LevelProperties;

            var level = new Level
            {
                Id = element.Id,
                Name = element.Name,
                ShortName = element.ShortName,
                Currency = levelProperty.Currency,
                WorkflowStatus = (WorkflowStatus)levelProperty.WorkflowStatus,
            };
            // Add throws on a repeated level id. The dictionary is shared across calls so that
            // later rows can find their parent.
            levels.Add(level.Id, level);

            // A level whose parent has not been read yet is attached to no parent, and Retrieve
            // also leaves it out because its ParentId is not null.
            if (element.ParentId != null && levels.TryGetValue(element.ParentId, out var parentLevel))
            {
                parentLevel.Levels.Add(level);
            }

            return level;
        }

        /// <summary>
        /// Pairs an element row with its level property row, as read by GetLevels.
        /// </summary>
        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Small helper class.")]
        private class LevelQueryResult
        {
            public Element Level
            {
                get;
                set;
            }

            public LevelProperty LevelProperties
            {
                get;
                set;
            }
        }
    }
}
