/*
 * Loads the level hierarchy, including uncategorized levels, and turns it into a report tree under
 * one level type group. ProcessLevel and AddChildLevels call each other recursively, so each level
 * and its sublevels become nested nodes. A user with no visible levels gets a
 * PlanningDataSourceException instead of an empty tree.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using ElvaVio.Common;
using ElvaVio.Planning.Client;
using ElvaVio.Planning.DataAccess;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Provider implementation for levels
    /// </summary>
    public class LevelProvider : PlanningElementProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LevelProvider"/> class.
        /// </summary>
        /// <param name="provider">The provider.</param>
        public LevelProvider(PlanningDataProvider provider) : this(provider, int.MaxValue)
        {
        }

        public LevelProvider(PlanningDataProvider provider, int sortOrder) : base(provider, sortOrder)
        {
        }

        public override async Task<ReportElementNode> GetElementTree(DataInstance dataInstance, CancellationToken cancellationToken)
        {
            LevelResponse response = await this.PlanningDataProvider.SubmitAsync(new LevelRequest { 
                Include = new LevelInclude { 
                    IncludeAttributes = false
                    ,Uncategorized = true
                }
            }, cancellationToken).ConfigureAwait(false);
            if (response == null)
            {
                return null;
            }
            Collection<Level> responseLevels = response.Output.Levels;
            // Unlike a null response, which returns null, an empty level list is treated as
            // missing access and throws.
            if (responseLevels.Count == 0)
            {
                throw new PlanningDataSourceException(Strings.ErrorUserHasNoLevelAccess);
            }
            ReportElementTypeGroup typeGroup = new ReportElementTypeGroup(new PlanningElementTypeIdentity(EntityType.Level), Strings.LevelsGroupName);
            ReportElementNode root = new ReportElementNode(typeGroup);
            foreach (Level level in responseLevels)
            {
                this.ProcessLevel(root, root, level);
            }
            // Levels may have come back yet none ended up as children of root, which is reported
            // the same way.
            if (!root.HasChildren)
            {
                throw new PlanningDataSourceException(Strings.ErrorUserHasNoLevelAccess);
            }
            return root;
        }

        private void ProcessLevel(ReportElementNode levelsRoot, ReportElementNode parentNode, Level level)
        {
            // Uncategorized levels are built from the absolute parsed id, so an id of -7 becomes
            // element id 7.
            LevelElement levelElement = level.IsUncategorized ? new LevelElement(Math.Abs(level.Id.ParseAsInt()), level.Name, level.Currency, level.IsUncategorized) : new LevelElement(level);
            // Only levels appended directly to root are default; sublevels normally get false.
            levelElement.IsDefault = parentNode == levelsRoot;
            ReportElementNode levelNode = this.AppendChild(parentNode, levelElement);
            // When AppendChild yields null, sublevels attach to the same parent instead, so under
            // root they are marked default too.
            this.AddChildLevels(levelsRoot, levelNode ?? parentNode, level);
        }

        private void AddChildLevels(ReportElementNode levelsRoot, ReportElementNode parentNode, Level parentLevel)
        {
            foreach (Level level in parentLevel.Levels)
            {
                this.ProcessLevel(levelsRoot, parentNode, level);
            }
        }
    }
}
