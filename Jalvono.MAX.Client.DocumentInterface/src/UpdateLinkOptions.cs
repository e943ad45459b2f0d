using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.Utilities;
using ElvaVio.OfficeConnect.Common;

namespace Jalvono.MAX.Client.DocumentInterface
{
   #region UpdateLink options
   /// <summary>
   /// Options for updating links in the Word document
   /// </summary>
   public enum UpdateLinkOptions
   {
      /// <summary>
      /// Update related sheets of current active section
      /// </summary>
      UpdateCurrentSectionAll,

      /// <summary>
      /// Update related tables of current active section
      /// </summary>
      UpdateCurrentSectionTables,

      /// <summary>
      /// Update related cells of current active section
      /// </summary>
      UpdateCurrentSectionNaratives,

      /// <summary>
      /// Update all sheets of checked out sections of current user
      /// </summary>
      UpdateCheckedOutAll,

      /// <summary>
      /// Update checked out tables of current user
      /// </summary>
      UpdateCheckedOutTables,

      /// <summary>
      /// Update checked out cells of current user
      /// </summary>
      UpdateCheckedOutNaratives
   }
   #endregion
}
