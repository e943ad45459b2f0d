using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
   #region Selection related classes

   /// <summary>
   /// Encapsulates a contiguous region of sheet cells. Carries the region's spreadsheet key and
   /// collection of detail line keys (rows or cols) which it intersects with.
   /// </summary>
   [Serializable]
   public class TemplateRegion
   {
      /// <summary>
      /// The sheet name is compared with string.Equals in Equals, so it must be set before two
      /// regions are compared or Equals throws.
      /// </summary>
      private string sheetName;
      public string SheetName
      {
         get { return this.sheetName; }
         set { this.sheetName = value; }
      }

       /// <summary>
       /// Starts as an empty list; the constructors append to it rather than replace it.
       /// </summary>
       private List<SelectionInfo> regions = new List<SelectionInfo>();
       public List<SelectionInfo> MyRegions
      {
         get { return this.regions; }
         set { this.regions = value; }
      }

       public bool EntireColumnSelected { get; set; }

       public bool EntireRowSelected { get; set; }

        public TemplateRegion()
        {
        }

        public TemplateRegion(string sheetName, SelectionInfo si)
        {
            this.sheetName = sheetName;
            this.MyRegions.Add(si);
        }

        public TemplateRegion(string sheetName, List<SelectionInfo> sis)
        {
            this.sheetName = sheetName;
            this.MyRegions.AddRange(sis);
        }
        /// <summary>
        /// Sorts both region lists in place as a side effect, so comparing two regions reorders
        /// their cells. Regions match only when sheet names match exactly and the sorted cells
        /// match pairwise.
        /// </summary>
        public override bool Equals(object obj)
        {
            var tr = obj as TemplateRegion;
            if (tr == null)
                return false;
            if (!this.sheetName.Equals(tr.sheetName))
                return false;

            this.regions.Sort();
            tr.regions.Sort();
            if (this.regions.Count != tr.regions.Count)
                return false;

            for (int i = 0; i < this.regions.Count; i++)
            {
                if (!regions[i].Equals(tr.regions[i]))
                    return false;
            }
            return true;
        }

      /// <summary>
      /// Returns the reference-based hash, so two regions that Equals calls equal can still hash
      /// differently.
      /// </summary>
      public override int GetHashCode()
      {
          return base.GetHashCode();
      }

      /// <summary>
      /// Folds every cell kind into one flag set; Folio and Any entries add no flag, so a region
      /// holding only those gives None.
      /// </summary>
      public ExcelSelectionTypes GetAllSelectionTypes()
      {
          ExcelSelectionTypes types = ExcelSelectionTypes.None;
          foreach (var si in MyRegions)
          {
              switch (si.MyExcelSelection)
              {
                  case ExcelSelection.Cell:
                      types |= ExcelSelectionTypes.Cell;
                      break;
                  case ExcelSelection.Row:
                      types |= ExcelSelectionTypes.Row;
                      break;
                  case ExcelSelection.Col:
                      types |= ExcelSelectionTypes.Column;
                      break;
              }
          }
          return types;
      }


       /// <summary>
       /// True only for a single selection whose block key carries a non-empty noteblock id; an
       /// empty or multi-cell region is never a noteblock.
       /// </summary>
       public bool CheckIfNoteblockSelected()
       {
           if (this.MyRegions == null || this.MyRegions.Count != 1)
               return false;

           SelectionInfo selection = this.MyRegions[0];

           if (selection.BlockKey == null || string.IsNullOrEmpty(selection.BlockKey.NoteblockId))
               return false;
            
           return true;
       }

       /// <summary>
       /// For one area, joins the first cell's description with the last cell's address, e.g. a
       /// first cell description plus ":C4" for a block ending at C4. Assumes at least one cell.
       /// </summary>
       private string GetExcelSelectionDescriptionSingleArea()
        {
            if (this.MyRegions.Count == 1)
                return this.MyRegions[0].GetExcelSelectionDescription();
            else
            {
                return string.Format("{0}:{1}", this.MyRegions[0].GetExcelSelectionDescription(), this.MyRegions[this.MyRegions.Count - 1].GetExcelAddress());
            }
        }

       /// <summary>
       /// Groups the cells into rectangular areas first and lists them comma-separated. An empty
       /// region throws, because CreateAreas yields no area and the single-cell branch is not taken
       /// only when Count is not 1.
       /// </summary>
       public string GetExcelSelectionDescription()
       {
           if (this.MyRegions.Count == 1)
               return this.MyRegions[0].GetExcelSelectionDescription();
           else
           {
               var templateRegions = this.CreateAreas();
               StringBuilder sb = new StringBuilder();
               for (int i = 0; i < templateRegions.Length;i++)
               {
                   sb.Append(templateRegions[i].GetExcelSelectionDescriptionSingleArea());
                   if (i != templateRegions.Length - 1)// this is not last template region
                       sb.Append(", ");
               }
               return sb.ToString();
           }
       }

       /// <summary>
       /// Draw multiple cells selection single area
       /// </summary>
       private string GetExcelAddressSingleArea()
       {
           if (this.MyRegions.Count == 1)
               return this.MyRegions[0].GetExcelSingleCellAddress();
           else
           {
               return string.Format("{0}:{1}", this.MyRegions[0].GetExcelAddress(), this.MyRegions[this.MyRegions.Count - 1].GetExcelAddress());
           }
       }

       /// <summary>
       /// Same grouping as the description, but every part is a plain address, e.g. "A1:B2, D5".
       /// </summary>
       public string GetExcelAddress()
       {
           if (this.MyRegions.Count == 1)
               return this.MyRegions[0].GetExcelSingleCellAddress();
           else
           {
               var templateRegions = this.CreateAreas();
               StringBuilder sb = new StringBuilder();
               for (int i = 0; i < templateRegions.Length; i++)
               {
                   sb.Append(templateRegions[i].GetExcelAddressSingleArea());
                   if (i != templateRegions.Length - 1)// this is not last template region
                       sb.Append(", ");
               }
               return sb.ToString();
           }
       }

       /// <summary>
       /// Sorts MyRegions in place, then merges cells into rectangles scanning in sorted order. A
       /// cell joins an area when the area is a single row and the cell sits right of its last cell,
       /// or starts the next row at the area's first column and the following cells fill that row
       /// out to the area's widest column. Otherwise it starts a new area.
       /// </summary>
       public TemplateRegion[] CreateAreas()
       {
           List<Area> areas = new List<Area>();
           MyRegions.Sort();
           for (int i = 0; i < MyRegions.Count; i++)
           {
               var current = MyRegions[i];
               Area area = null;
               foreach (Area temp in areas)
               {
                   //check if c extend temp. temp could extend multiple rows
                   var last = temp.MultiCells[temp.MultiCells.Count - 1];
                   if (last.Row == current.Row && last.Row == temp.MultiCells[0].Row && current.Column == last.Column + 1)  //c extends r horizontically
                   {
                       area = temp;
                       area.MultiCells.Add(current);
                       if (area.maxCol < current.Column)
                       {
                           area.maxCol = current.Column;
                       }
                       break;
                   }
                   else if (current.Row == last.Row + 1 && current.Column == temp.MultiCells[0].Column)
                   {
                       bool extends = true;
                       //verify if c extends temp vertically
                       for (int offset = 1; offset <= temp.maxCol - temp.MultiCells[0].Column; offset++)
                       {
                           int tempIndex = i + offset;
                           if (tempIndex >= MyRegions.Count) { extends = false; break; }

                           var t = MyRegions[tempIndex];
                           if (t.Row != current.Row || t.Column != current.Column + offset)
                           {
                               extends = false;
                               break;
                           }
                       }
                       //temp is extended vertically by c, so combine them
                       if (extends)
                       {
                           area = temp;
                           // Takes the whole next row of the area in one step; with an area
                           // spanning columns 2 to 4, maxCol minus first column plus one is 3,
                           // so the width added is the area's full width.
                           area.MultiCells.AddRange(MyRegions.GetRange(i, temp.maxCol - temp.MultiCells[0].Column + 1)); //all region piccked has greater that selection row (we sorted it earlier).
                           // Skips the cells just consumed so they are not placed again.
                           i = i + temp.maxCol - temp.MultiCells[0].Column;
                           break;
                       }
                   }
               }

               if (area == null)
               {
                   area = new Area();
                   area.MultiCells.Add(current);
                   area.maxCol = current.Column;
                   areas.Add(area);
               }
           }

            List<TemplateRegion> retVal = new List<TemplateRegion>();
            foreach (var a in areas)
            {
                TemplateRegion t = new TemplateRegion();
                t.sheetName = this.sheetName;
                // The new region shares the area's list rather than copying it.
                t.MyRegions = a.MultiCells;
                retVal.Add(t);
            }
            return retVal.ToArray();
       }

       private class Area
       {
           public List<SelectionInfo> MultiCells = new List<SelectionInfo>();
           /// <summary>
           /// Widest column reached by the area, used to size the rows that extend it.
           /// </summary>
           public int maxCol = 0;
       }
       #endregion

   }
}
