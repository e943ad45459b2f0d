/*
 * Exposes four explore options of a report document definition as read/write boolean properties
 * for binding. Each property passes straight through to definition.Options, so an edit changes the
 * shared definition at once, with no undo and no change notification. IsEnabled reports the ad hoc
 * analysis flag given at construction.
 */
using System;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    public class DocumentPropertiesExploreViewModel
    {
        private readonly ReportDocumentDefinition definition;

        private readonly bool adHocAnalysisEnabled;

        /// <summary>
        /// A null definition throws ArgumentNullException, and the flag is stored once and never
        /// changes afterwards.
        /// </summary>
        public DocumentPropertiesExploreViewModel(ReportDocumentDefinition definition, bool adHocAnalysisEnabled)
        {
            this.definition = definition ?? throw new ArgumentNullException(nameof(definition));
            this.adHocAnalysisEnabled = adHocAnalysisEnabled;
        }

        public bool IsEnabled => this.adHocAnalysisEnabled;

        public bool ExpandColumnsLeft
        {
            get => this.definition.Options.ExpandColumnsLeft;
            set => this.definition.Options.ExpandColumnsLeft = value;
        }
        
        public bool ExpandRowsBelow
        {
            get => this.definition.Options.ExpandRowsBelow;
            set => this.definition.Options.ExpandRowsBelow = value;
        }
        
        public bool RefreshOnExpand
        {
            get => this.definition.Options.RefreshOnExpand;
            set => this.definition.Options.RefreshOnExpand = value;
        }
        
        public bool UpdateExpandedElementsOnRefresh
        {
            get => this.definition.Options.UpdateExpandedElementsOnRefresh;
            set => this.definition.Options.UpdateExpandedElementsOnRefresh = value;
        }
    }
}
