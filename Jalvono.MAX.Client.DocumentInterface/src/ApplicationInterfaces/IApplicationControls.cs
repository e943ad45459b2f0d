namespace Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces
{
   using System;
   using ElvaVio.OfficeConnect.Reporting.Clients;

   /// <summary>
   /// This interface should be implmented by any OC AddIn (or Adapter)
   /// which relies on the hosting application (Excel or Word) to manage documents
   /// which it creates (or opens).
   /// </summary>
   public interface IApplicationControls
   {
      /// <summary>
      /// Very nice to clean up after a document changes.
      /// Should be implemented by classes that relies only on the
      /// OfficeConnect framework for document management.
      /// </summary>
      void DocumentChangedHandler(DocumentContainerIdentity documentContainerId, bool isOpeningDocument);

      void ShowHelp();

      /// <summary>
      /// enable the Slider and Preview sheet buttons
      /// </summary>
      void EnableOrDisableSlider(bool enable);

      /// <summary>
      /// Indicates if the application is doing an open or a save as new
      /// </summary>
      bool UniviewIgnoreEvents { get; set; }

      void ClickUserPreferences(bool showGeneral, bool showPallete);

      /// <summary>
      /// Save the folio as XML in the same parent directory as the Excel file
      /// </summary>
      /// <remarks>In case of workbook name changing, the workbook will be renamed.
      /// In case new folio name being applied, we will prompt user to remove current folio and whether delete workbook.
      /// </remarks>
      void SaveFolio(DocumentContainerIdentity id, string documentPath, bool saveAs);

      void InitializeDocumentDataManager();

      /// <summary>
      /// Builds the document for the given container from a folio; the Try prefix implies failure
      /// is handled inside rather than thrown.
      /// </summary>
      void TryBuildDocument(DocumentContainerIdentity documentContainerId, Common.Data.NuggetFolio folio);

      

      void SelectFolioReviewTab();

      bool OpenDesignDocument(IDocumentProperties documentProperties, string documentContent, string documentPath);

      /// <summary>
      /// appClosing tells the implementer the whole host is shutting down, not just this folio.
      /// </summary>
      void CloseFolio(DocumentContainerIdentity documentContainerId, bool appClosing);
   }

   #region ICrossFireReviewPane
   /// <summary>
   /// This interface declares exactly the set of functionality that ReviewPanel
   /// can delegate to Excel and Word. In Excel, it is a .NET Task pane,
   /// in Word it is a dockable .NET UserControl
   /// </summary>
   public interface ICrossfireReviewPane
   {
      bool AutoScroll
      {
         get;
         set;
      }

      System.Windows.Forms.Control.ControlCollection Controls
      {
         get;
      }

      int Height
      {
         get;
         set;
      }

      int Width
      {
         get;
         set;
      }
      bool Visible
      {
         get;
         set;
      }

      bool ContainsFocus
      {
         get;
      }

      /// <summary>
      /// Where the task pane is dockable, allow the control to
      /// ask for a consistent spot
      /// </summary>
      int DockPositionValue
      {
         get;
         set;
      }

      event EventHandler VisibleChanged;
   }

   #endregion
}
