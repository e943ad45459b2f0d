using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
namespace Jalvono.MAX.Common.Data
{
  /// <summary>
  /// Encapsulates logic to get/set results for cells based on the sheet they appear on.   This allows us to optimize
  /// the data we send back and forth via the web service.
  /// </summary>
  public class FolioResult : ICloneable
  {
    /// <summary>
    /// List of all cell results
    /// </summary>
    private ArrayList sheetResultsList = new ArrayList();

    /// <summary>
    /// lets xml serializer know what object will be in the array list
    /// </summary>
    [XmlArrayItem(typeof(SheetResults))]
    public ArrayList SheetResultsList
    {
      get
      {
        return this.sheetResultsList;
      }
      set
      {
        this.sheetResultsList = value;
      }
    }


    /// <summary>
    /// public constructor
    /// </summary>
    public FolioResult()
    {
    }

    /// <summary>
    /// copy constructor
    /// </summary>
    public FolioResult(FolioResult copy)
    {
      // Copies the list through Utilities.CloneArrayList, so the copy does not share the source
      // list object.
      this.sheetResultsList = Utilities.CloneArrayList(copy.sheetResultsList);
    }

    /// <summary>
    /// Deletes a set of results from the list
    /// </summary>
    /// <param name="sheetKey">the unique sheet key</param>
    /// <param name="row">the row id to delete</param>
    /// <param name="col">the col id to delete</param>
    public void DeleteResultSet(Guid sheetKey, int row, int col)
    {
      SheetResults sheetResults;
      if (this.TryGetSheetResults(sheetKey, out sheetResults) == true && sheetResults.Results != null && sheetResults.Results.Length > 0)
      {
        // Only called when the sheet has results, since SheetResults.DeleteResultSet needs a
        // non-null array.
        sheetResults.DeleteResultSet(row, col);
      }
    }

    /// <summary>
    /// Adds a set of results for a sheet to the current list.  If the sheet already has
    /// results, it overwrites them.
    /// </summary>
    /// <param name="sheetKey">the unique key of the sheet</param>
    /// <param name="resultList">the full result list to add</param>
    public void AddResultSet(Guid sheetKey, CellResult[] resultList)
    {
      // find the sheet in the list...
      SheetResults dummy = new SheetResults();
      dummy.SheetKey = sheetKey;
      // Finds the sheet by SheetKey through SheetResults.CompareTo; a negative result is the
      // bitwise complement of the insertion point that keeps the list sorted.
      int index = this.sheetResultsList.BinarySearch(dummy);
      if (index < 0)
      {
        // add it at the insertion point
        this.sheetResultsList.Insert(~index, dummy);

      }
      else
      {
        // it's found, so just grab the existing object
        dummy = this.sheetResultsList[index] as SheetResults;
      }

      // now the sheet itself is wrapped up, apply the results...
      if (dummy.Results != null && dummy.Results.Length > 0)
      {
        // we're going to have to update the existing results for this sheet
        // add each new result according to its index
        List<CellResult> newResults = new List<CellResult>(dummy.Results);
        foreach (CellResult result in resultList)
        {
          // The existing results must already be sorted by CellResult's order for the binary
          // search and insert to keep them sorted.
          index = newResults.BinarySearch(result);
          if (index >= 0)
          {
            // just set the value (it's already in the stack)
            newResults[index] = result;
          }
          else
          {
            // add it to the correct index
            newResults.Insert(~index, result);
          }
        }

        // Results whose position already exists replace the old entry; all others are inserted in
        // order, so for existing cells A and C plus new cells B and C the sheet ends with A, B and
        // the new C.
        dummy.Results = newResults.ToArray();
      }
      else
      {
        // if there is not existing results, just replace the entire results...
        dummy.Results = resultList;
      }
    }

    /// <summary>
    /// Tries to find cell results for the given sheet
    /// </summary>
    /// <param name="sheetKey">the unique id of the sheet</param>
    /// <param name="cellResults">if found, the results are returned as an array</param>
    /// <returns>true if the sheet is founds, false if not</returns>
    public bool TryGetCellResults(Guid sheetKey, out CellResult[] cellResults)
    {
      cellResults = null;
      SheetResults sheetResults;
      if (this.TryGetSheetResults(sheetKey, out sheetResults))
      {
        cellResults = sheetResults.Results;
      }

      // Reports false both when the sheet is missing and when it has no results array.
      return (cellResults != null);
    }

    /// <summary>
    /// Tries to find sheet results for the given sheet
    /// </summary>
    /// <param name="sheetKey">the unique id of the sheet</param>
    /// <param name="results">the sheet results object</param>
    /// <returns>true if the sheet is found, false if not</returns>
    private bool TryGetSheetResults(Guid sheetKey, out SheetResults results)
    {
      results = null;

      // find the sheet in the list
      SheetResults dummy = new SheetResults();
      dummy.SheetKey = sheetKey;

      int index = this.sheetResultsList.BinarySearch(dummy);
      if (index >= 0)
      {
        // get the result back
        results = this.sheetResultsList[index] as SheetResults;
      }

      return (results != null);
    }

    /// <summary>
    /// Overrides the base Equals
    /// </summary>
    /// <param name="obj">the object to compare</param>
    /// <returns>true if equal, false if not</returns>
    public override bool Equals(object obj)
    {
      FolioResult compare = obj as FolioResult;
      if (compare == null)
      {
        return false;
      }

      if (!Utilities.CheckEquals(this.sheetResultsList, compare.sheetResultsList))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Overrides the base GetHashCode
    /// </summary>
    /// <returns>the hashcode of the object</returns>
    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    #region ICloneable Members

    /// <summary>
    /// Clone this object
    /// </summary>
    /// <returns>a copy of this object</returns>
    public object Clone()
    {
      return new FolioResult(this);
    }

    #endregion
  }
}
