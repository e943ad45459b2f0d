namespace Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces
{
    using System.Collections.Generic;
    using Jalvono.MAX.Common.Data;
    using Jalvono.MAX.Common.Data.Folio;

   public interface INoteTagger
   {
      NoteblockInfo MyNoteblockInfo
      { get;
      }

      NoteblockInfo GetNoteblockInfo();

       /// <summary>
       /// Applies one markup per cache entry to the active region.
       /// </summary>
       void ApplyMarkupToActiveRegion(NuggetFolioCache[] nfcArray);

       /// <summary>
       /// Set the paragraph markup.
       /// </summary>
       /// <param name="replaceexistingmarkup">if false it will remove the existing but keep the comments from the old node if there already is an existing node for the id and type. Set to true if you don't want the comments or follow.</param>
       /// <returns>false if the block already exist</returns>
       bool SetDetailLevelMarkup(DocumentNuggetFolioCache nfc, DetailBlockKey blockKey, bool replaceExistingMarkup);

       DocumentNuggetFolioCache GetParagraphLevelMarkup(string blockId);

       DocumentNuggetFolioCache GetCellLevelMarkup(string tableId, string cellId);

       void RemoveMarkup(DetailBlockKey blockKey);

       void RemoveMarkup(DetailBlockKey blockKey, bool ignoreComments);

       void ActivateRegion(DetailBlockKey blockKey);

      bool IsTextSelected();

      /// <summary>
      /// Is the current selection totally within a locked section?
      /// </summary>
      bool IsSelectionPartOfLockedSection(out string sectionName, out string sectionId);

      bool IsCursorInTable();

      void ShowDetailTaggingParagraph();

      /// <summary>
      /// Ids come back in document order, limited to the given section.
      /// </summary>
      List<string> GetOrderedMarkupIdsFromSection(string sectionID);

      List<string> GetOrderedMarkupIds();
   }
}
