/*
 * Removes one kind of suppression setting from the report parts at the given locations, while
 * RemoveReportDefinitionAction handles the locations themselves. The content type is fixed at
 * construction, where Element and Label are rejected. RemoveInternal maps each of the four
 * suppression types to clearing its matching setting on the part and throws for any other type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ElvaVio.OfficeConnect.DocumentModel;

using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    /// <summary>
    /// Action to remove one type of suppression property against a given location or part
    /// </summary>
    public sealed class RemoveSuppressionPropertiesAction : RemoveReportDefinitionAction
    {
        /// <summary>
        /// The suppression setting that RemoveInternal clears; never Element or Label.
        /// </summary>
        private readonly ContentType contentTypeToRemove;

        public RemoveSuppressionPropertiesAction(DocumentManager documentManager, Document document, ILocationManager locationManager, IEnumerable<ILocationInfo> locations, ContentType contentTypeToRemove)
            : base(documentManager, document, locationManager, locations)
        {
            // Element and Label are not suppression types. Only the four suppression types are
            // handled further on; any other value throws when the action runs.
            if (contentTypeToRemove == ContentType.Element || contentTypeToRemove == ContentType.Label)
            {
                throw new ArgumentOutOfRangeException(nameof(contentTypeToRemove), "This action can only remove suppression ContentTypes.");
            }

            this.contentTypeToRemove = contentTypeToRemove;
        }

        /// <summary>
        /// Same as the other constructor, but passes Location values instead of ILocationInfo to
        /// the base class.
        /// </summary>
        public RemoveSuppressionPropertiesAction(DocumentManager documentManager, Document document, ILocationManager locationManager, IEnumerable<Location> locations, ContentType contentTypeToRemove)
            : base(documentManager, document, locationManager, locations)
        {
            if (contentTypeToRemove == ContentType.Element || contentTypeToRemove == ContentType.Label)
            {
                throw new ArgumentOutOfRangeException(nameof(contentTypeToRemove), "This action can only remove suppression ContentTypes.");
            }

            this.contentTypeToRemove = contentTypeToRemove;
        }

        /// <summary>
        /// Returns whether the part was changed. A part with no suppressions gives false without
        /// looking at the content type, so an unsupported type throws only when the part has
        /// suppressions.
        /// </summary>
        protected override bool RemoveInternal(ReportPart part, Location location)
        {
            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }
            
            if (!part.Suppressions.HasSuppressions)
            {
                return false;
            }

            switch (this.contentTypeToRemove)
            {
                case ContentType.LabelSuppression:
                    // Label suppression is held as a set of locations, so it is cleared as a whole
                    // rather than set to null.
                    part.Suppressions.ClearSuppressionLocations();
                    return true;
                case ContentType.ZeroSuppression:
                    // Returns true even if this setting was already null, as long as the part had
                    // some other suppression.
                    part.Suppressions.SuppressZero = null;
                    return true;
                case ContentType.NullSuppression:
                    part.Suppressions.SuppressNull = null;
                    return true;
                case ContentType.RoundingSuppression:
                    part.Suppressions.SuppressRounding = null;
                    return true;
                default:
                    throw new InvalidOperationException(FormattableString.Invariant($"Cannot remove {this.contentTypeToRemove} content from part {part} suppressions."));
            }
        }
    }
}
