namespace Jalvono.MAX.Crossfire.DesignerControls
{
    using Client.DocumentInterface.Data;
    using Data.Document;
    using Data;

    /// <summary>
    /// Holds state information about a drag and drop operation which allows us to get around
    /// drag and drop limitations in the DotNetTools / Syncfusion controls.
    /// </summary>
    public class DragDrop
    {
        /// <summary>
        /// The data being dragged, expected to always be a TemplateRegion but might be a Recordset table
        /// </summary>
        public object Data { get; private set; }

        /// <summary>
        /// Gets a value indicating whether currently dragging.
        /// </summary>
        public bool IsDragging
        {
            // Dragging is inferred purely from Data being non-null, so beginning a drag with null
            // data leaves IsDragging false.
            get { return Data != null; }
        }

        /// <summary>
        /// Identification of the type of command associated with the DragDrop
        /// </summary>
        public string CommandDescType { get; private set; } = string.Empty;

        /// <summary>
        /// The target range from when dragdrop started
        /// </summary>
        private TemplateRegion targetRange;

        /// <summary>
        /// Destructor
        /// </summary>
        ~DragDrop()
        {
            if (targetRange != null)
            {
                targetRange = null;
            }
        }

        /// <summary>
        /// Start a drag/drop operation.
        /// </summary>
        /// <param name="data">The data being dragged.</param>
        /// <param name="commandDesc">The suffix in the command description.  For drag/drop CommandDesc_Type_{type}</param>
        public void BeginDragDrop(object data, string commandDesc)
        {
            // Data and CommandDescType are set before the selection lookup, so if that lookup
            // throws, the drag is already marked as in progress.
            Data = data;
            CommandDescType = commandDesc;

            // The targetRange is used for constructing the associated undo command
            TemplateRegion[] selectedRegions = Crossfire.Data.DocumentData.MyDesignTemplate.GetSelectedRegions();
            // A null or empty selection clears targetRange, so a range from an earlier drag is
            // never reused for the undo command.
            if ((selectedRegions == null) || (0 == selectedRegions.Length))
            {
                targetRange = null;
            }
            else
            {
                // Only expecting one selected range
                targetRange = selectedRegions[0];
            }
        }

        /// <summary>
        /// Stop a drag/drop operation.
        /// </summary>
        public void StopDragDrop()
        {
            // Only Data is cleared; CommandDescType and targetRange keep their values until the
            // next BeginDragDrop overwrites them.
            Data = null;
        }
    }
}
