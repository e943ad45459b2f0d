namespace Briterel.Crossfire.WordDesigner
{
    // The designer half of Globals and the add-in's ribbon collection (what VSTO generates beside
    // ThisAddIn): the add-in instance and the ribbon collection that Globals hands out.
    internal sealed partial class Globals
    {
        private static ThisAddIn _ThisAddIn;

        private static ThisRibbonCollection _ThisRibbonCollection;
    }

    /// <summary>
    /// The add-in's designer ribbons; this add-in builds its ribbon from XML (WordMenuHandler), so the
    /// collection holds none.
    /// </summary>
    internal sealed partial class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory)
            : base(factory)
        {
        }
    }
}
