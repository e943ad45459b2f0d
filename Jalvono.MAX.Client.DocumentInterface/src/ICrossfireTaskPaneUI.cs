using ElvaVio.OfficeConnect.Reporting.Clients;
using System.Windows.Forms;

namespace Jalvono.MAX.Client.DocumentInterface
{
   #region TaskPane visibility
   /// <summary>
   /// Visibility of the TaskPane/Ribbon within the Word and Excel applications
   /// </summary>
   public enum TaskPaneVisibility
   {
      /// <summary>
      /// TaskPane will not be visible
      /// </summary>
      Hidden,
      /// <summary>
      /// TaskPane will be visible
      /// </summary>
      Visible,
      /// <summary>
      /// Toggle visibiity based on current value
      /// </summary>
      ToggleVisibility,
      /// <summary>
      /// Restores whatever visibility was last stored rather than choosing one.
      /// </summary>
      SavedVisibility
   }
   #endregion
}

namespace Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces
{
   /// <summary>
   /// This interface declares exactly the set of functionality that CrossfireUIManager
   /// can delegate to Excel and Word. In Excel, it is a .NET Task pane,
   /// in Word it is a dockable .NET UserControl
   /// </summary>
   public interface ICrossfireTaskPaneUI
   {
      /// <summary>
      /// Visibility is tracked per document container, so each open document has its own pane
      /// state.
      /// </summary>
      bool IsTaskPaneVisible(DocumentContainerIdentity documentContainerId);

      void SetTaskPaneVisibility(DocumentContainerIdentity documentContainerId, TaskPaneVisibility newVisibility);

      UserControl GetTaskPaneControl(DocumentContainerIdentity documentContainerId);
   }
}
