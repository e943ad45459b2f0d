using System;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Client.DocumentInterface.Data;

namespace Briterel.Crossfire.Presenters.Events
{
    /// <summary>
    /// What the selection in a design document is: a bare cursor (reported as a table cell) or a
    /// range of content.
    /// </summary>
    public enum DocumentSelectionType
    {
        TableCell,
        Range
    }

    /// <summary>
    /// The selection in the design document moved.
    /// </summary>
    public class SelectionChangedArgs : EventArgs
    {
        public DocumentSelectionType SelectionType { get; set; }

        public bool InTable { get; set; }
    }

    public delegate void SelectionChangedHandler(object sender, SelectionChangedArgs args);

    /// <summary>
    /// The selection moved to another tagged region of a document container.
    /// </summary>
    public class SelectedRegionChangedArgs : EventArgs
    {
        public SelectedRegionChangedArgs(DocumentContainerIdentity documentContainerId, TemplateRegion selectedRegion, INoteTagger noteTagger)
        {
            DocumentContainerId = documentContainerId;
            SelectedRegion = selectedRegion;
            NoteTagger = noteTagger;
        }

        public DocumentContainerIdentity DocumentContainerId { get; }

        public TemplateRegion SelectedRegion { get; }

        public INoteTagger NoteTagger { get; }
    }

    public delegate void SelectedRegionChangedHandler(object sender, SelectedRegionChangedArgs args);

    /// <summary>
    /// The selection moved into another content section.
    /// </summary>
    public class SelectedSectionChangedArgs : EventArgs
    {
        public SelectedSectionChangedArgs(string sectionId)
        {
            SectionId = sectionId;
        }

        public string SectionId { get; }
    }

    public delegate void SelectedSectionChangedHandler(object sender, SelectedSectionChangedArgs args);

    /// <summary>
    /// The tagging (metadata) of a region changed.
    /// </summary>
    public class MetaDataChangedArgs : EventArgs
    {
        public MetaDataChangedArgs(TemplateRegion region)
        {
            Region = region;
        }

        public TemplateRegion Region { get; }
    }

    public delegate void MetaDataChangedHandler(object sender, MetaDataChangedArgs args);

    /// <summary>
    /// Dragged metadata was dropped on a region.
    /// </summary>
    public class MetaDataDroppedArgs : EventArgs
    {
        public MetaDataDroppedArgs(TemplateRegion region)
        {
            Region = region;
        }

        public TemplateRegion Region { get; }
    }

    public delegate void MetaDataDroppedHandler(object sender, MetaDataDroppedArgs args);
}
