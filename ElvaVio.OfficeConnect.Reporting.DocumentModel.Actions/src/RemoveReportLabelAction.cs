/*
 * Clears label content from report parts as the RemoveInternal hook of
 * RemoveReportDefinitionAction. Parts holding anything other than a ReportLabel are left as they
 * are and reported as not removed.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class RemoveReportLabelAction : RemoveReportDefinitionAction
    {
        /// <summary>
        /// Both constructors pass either location infos or resolved locations straight to the base
        /// class and add no state of their own.
        /// </summary>
        public RemoveReportLabelAction(DocumentManager documentManager, Document document, ILocationManager locationManager, IEnumerable<ILocationInfo> locations) : base(documentManager, document, locationManager, locations)
        {
        }

        public RemoveReportLabelAction(DocumentManager documentManager, Document document, ILocationManager locationManager, IEnumerable<Location> locations) : base(documentManager, document, locationManager, locations)
        {
        }

        protected override bool RemoveInternal(ReportPart part, Locations.Location location)
        {
            if (part == null)
            {
                throw new ArgumentNullException(nameof(part));
            }

            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            // Only a ReportLabel is cleared; null content or any other content type fails the type
            // test and returns false.
            if (part.Content is ReportLabel)
            {
                part.Content = null;
                return true;
            }
            return false;
        }
    }
}
