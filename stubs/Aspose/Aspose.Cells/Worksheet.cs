// Stand-in for Aspose.Cells.Worksheet and WorksheetCollection: the sheets of a workbook read from .xlsx, by
// position and name, with the workbook's defined names and the lookup of a range by defined name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Aspose.Cells
{
    public class Worksheet
    {
        internal Worksheet(Workbook workbook, string name)
        {
            Workbook = workbook;
            Name = name;
            Cells = new Cells(this);
        }

        public Workbook Workbook { get; }

        public string Name { get; }

        public Cells Cells { get; }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> sheets = new List<Worksheet>();

        internal WorksheetCollection()
        {
            Names = new NameCollection();
        }

        public NameCollection Names { get; }

        public int Count => sheets.Count;

        public Worksheet this[int index] => sheets[index];

        public Worksheet this[string sheetName] =>
            sheets.FirstOrDefault(s => string.Equals(s.Name, sheetName, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The range a defined name refers to (a sheet's own name as "Sheet!Name"), or null when no
        /// name has that text or it refers to no single area of cells.
        /// </summary>
        public Range GetRangeByName(string rangeName)
        {
            return Names[rangeName]?.GetRange();
        }

        internal void Add(Worksheet worksheet)
        {
            sheets.Add(worksheet);
        }

        public IEnumerator<Worksheet> GetEnumerator() => sheets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
