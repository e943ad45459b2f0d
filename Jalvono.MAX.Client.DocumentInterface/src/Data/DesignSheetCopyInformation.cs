/*
 * Serializable holder for a design sheet selection to be copied: the sheet name, a boundary row
 * and column, and the NuggetFolioCache entries of its cells. It has no logic; callers fill and
 * read the properties.
 */
using System;
using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    /// <summary>
    /// The Design Sheet Selection to be Copied object.
    /// </summary>
    [Serializable]
    public class DesignSheetCopyInformation
    {
        private string designSheetName;
        private int boundaryRow;
        private int boundaryColumn;
        private NuggetFolioCache[] cellNuggets;

        public string DesignSheetName { get => designSheetName; set => designSheetName = value; }

        public int BoundaryRow { get => boundaryRow; set => boundaryRow = value; }

        public int BoundaryColumn { get => boundaryColumn; set => boundaryColumn = value; }

        public NuggetFolioCache[] CellNuggets { get => cellNuggets; set => cellNuggets = value; }
    }
}
