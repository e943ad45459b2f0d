namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>
    /// Provides extension methods for use with the ReportGroup class.
    /// </summary>
    public static class ReportGroupExtensions
    {
        /// <summary>
        /// Add a group to the specified report sheet with the initially enabled identities for customization.
        /// </summary>
        /// <param name="sheetDefinition">The sheet definition to add the created group to.</param>
        /// <param name="documentDefinition">The document definition that the sheet belongs to.</param>
        /// <param name="sheet">The sheet that the group belongs to.</param>
        /// <param name="instance">The instance that the group is associated with.</param>
        /// <param name="primaryIdentity">The primary identity associated with the group.</param>
        /// <param name="elements">The elements associated with the group.</param>
        /// <returns>Newly created report group in the sheet.</returns>
        public static ReportGroup AddGroup(this ReportSheetDefinition sheetDefinition, ReportDocumentDefinition documentDefinition, Sheet sheet, DataInstance instance, EntityIdentity primaryIdentity, IEnumerable<ReportElementIdentity> elements)
        {
            // With no disabled elements, every given element starts enabled.
            return AddGroup(sheetDefinition, documentDefinition, sheet, instance, primaryIdentity, elements, Enumerable.Empty<ReportElementIdentity>());
        }

        /// <summary>
        /// Add a group to the specified report sheet.
        /// </summary>
        /// <param name="sheetDefinition">The sheet definition to add the created group to.</param>
        /// <param name="documentDefinition">The document definition that the sheet belongs to.</param>
        /// <param name="sheet">The sheet that the group belongs to.</param>
        /// <param name="instance">The instance that the group is associated with.</param>
        /// <param name="primaryIdentity">The primary identity associated with the group.</param>
        /// <param name="enabledElements">The enabled elements associated with the group.</param>
        /// <param name="disabledElements">The disbaled elements associated with the group.</param>
        /// <returns>Newly created report group in the sheet.</returns>
        public static ReportGroup AddGroup(this ReportSheetDefinition sheetDefinition, ReportDocumentDefinition documentDefinition, Sheet sheet, DataInstance instance, EntityIdentity primaryIdentity, IEnumerable<ReportElementIdentity> enabledElements, IEnumerable<ReportElementIdentity> disabledElements)
        {
            if (sheetDefinition == null)
            {
                throw new ArgumentNullException("sheetDefinition");
            }

            if (documentDefinition == null)
            {
                throw new ArgumentNullException("documentDefinition");
            }

            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }

            if (primaryIdentity == null)
            {
                throw new ArgumentNullException("primaryIdentity");
            }

            // At least one enabled element is required; the reported parameter name is
            // primaryIdentity although the value checked is enabledElements.
            if (enabledElements.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "primaryIdentity");
            }

            // The group entity ties the primary identity to the instance's adapter and instance
            // id; this same value keys the document's group info.
            var groupEntity = new GroupEntity(instance.DataAdapterId, instance.Id, primaryIdentity);
            var group = sheetDefinition.AddGroup(groupEntity, enabledElements, disabledElements);

            // Registers which sheet and group hold this entity so later instance updates and
            // removals can find it.
            documentDefinition.AddGroupInfo(groupEntity, new ReportGroupSheetCorrelation(sheet.Id, group.Id));

            return group;
        }

        /// <summary>
        /// Remove a group from a given sheet as well as the associated group information.
        /// </summary>
        /// <param name="sheetDefinition">The sheet definition to remove the group from.</param>
        /// <param name="documentDefinition">The document definition that the sheet belongs to.</param>
        /// <param name="sheet">The sheet that the group belongs to.</param>
        /// <param name="group">The group that is to be removed.</param>
        public static void RemoveGroup(this ReportSheetDefinition sheetDefinition, ReportDocumentDefinition documentDefinition, Sheet sheet, ReportGroup group)
        {
            // Defaults to keeping the group's parts.
            sheetDefinition.RemoveGroup(documentDefinition, sheet, group, false);
        }

        /// <summary>
        /// Remove a group from a given sheet as well as the associated group information.
        /// </summary>
        /// <param name="sheetDefinition">The sheet definition to remove the group from.</param>
        /// <param name="documentDefinition">The document definition that the sheet belongs to.</param>
        /// <param name="sheet">The sheet that the group belongs to.</param>
        /// <param name="group">The group that is to be removed.</param>
        /// <param name="removeParts">True if the parts have to removed with the group.</param>
        public static void RemoveGroup(this ReportSheetDefinition sheetDefinition, ReportDocumentDefinition documentDefinition, Sheet sheet, ReportGroup group, bool removeParts)
        {
            if (sheetDefinition == null)
            {
                throw new ArgumentNullException("sheetDefinition");
            }

            if (documentDefinition == null)
            {
                throw new ArgumentNullException("documentDefinition");
            }

            if (sheet == null)
            {
                throw new ArgumentNullException("sheet");
            }

            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            // The group is removed from the sheet before its info, and the info is removed once
            // per primary entity using only this sheet's correlation, so the entity's entries for
            // other sheets remain.
            sheetDefinition.RemoveGroup(group.Id, removeParts);

            foreach (var primaryEntity in group.PrimaryEntities)
            {
                // Remove group info by primary entity and specific sheet correlation
                documentDefinition.RemoveGroupInfo(primaryEntity, new ReportGroupSheetCorrelation(sheet.Id, group.Id));
            }
        }

        /// <summary>
        /// Updates the instance identity for all groups in all sheets in a document.
        /// </summary>
        /// <param name="document">The document definition.</param>
        /// <param name="newInstanceIdentity">The new instance identity.</param>
        public static void UpdateInstanceIdentityForAllGroups(this Document document, Identity newInstanceIdentity)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (newInstanceIdentity == null)
            {
                throw new ArgumentNullException("newInstanceIdentity");
            }

            var documentDefinition = document.GetDefinition<ReportDocumentDefinition>();

            // Pairs are collected first instead of updating inside the loop, because updating
            // re-keys GroupEntities and changing it while enumerating would throw.
            var groupEntityPairs = new List<(GroupEntity, GroupEntity)>();
            foreach (var groupEntity in documentDefinition.GroupEntities)
            {
                // Only the instance part changes; adapter and entity identity are kept.
                var newGroupEntity = new GroupEntity(groupEntity.AdapterId, newInstanceIdentity, groupEntity.Identity);
                groupEntityPairs.Add((groupEntity, newGroupEntity));
            }

            // UpdateGroupEntities rejects an empty list, so a document with no groups is left
            // unchanged.
            if (groupEntityPairs.Count > 0)
            {
                document.UpdateGroupEntities(groupEntityPairs);
            }
        }

        /// <summary>
        /// Updates the group entities.
        /// </summary>
        /// <param name="document">The document definition.</param>
        /// <param name="groupEntityPairs">The existing and new group entity pairs.</param>
        internal static void UpdateGroupEntities(this Document document, IEnumerable<(GroupEntity oldGroupEntity, GroupEntity newGroupEntity)> groupEntityPairs)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (groupEntityPairs.IsNullOrEmpty())
            {
                throw new ArgumentException("Value can't be null or empty.", "groupEntityPairs");
            }

            // Get Report document definition
            var documentDefinition = document.GetDefinition<ReportDocumentDefinition>();

            // Iterate over group entity pairs and update each group
            foreach (var (groupEntity, newGroupEntity) in groupEntityPairs)
            {
                // Get all sheet correlations from the report document and update each group for the current entity
                foreach (var correlation in documentDefinition.GetGroupInfo(groupEntity))
                {
                    // Sheets or groups that no longer resolve are skipped rather than failing the
                    // whole update.
                    var sheet = document.GetSheet(correlation.SheetId);
                    var sheetDefinition = sheet?.GetDefinition<ReportSheetDefinition>();

                    if (sheetDefinition != null)
                    {
                        var group = sheetDefinition.GetGroup(correlation.GroupId);
                        group?.UpdateGroupEntity(newGroupEntity);
                    }
                }

                // The document key is re-keyed after all sheets are updated, because GetGroupInfo
                // above looks up by the old entity.
                documentDefinition.UpdateGroupKey((groupEntity, newGroupEntity));
            }
        }
    }
}
