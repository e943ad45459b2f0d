using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Jalvono.MAX.Client.DocumentInterface.Data;
using Jalvono.MAX.Common.Data;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using Jalvono.MAX.Common.Resources;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.DesignerControls.ExcelLinking;
using Jalvono.MAX.Crossfire.DesignerControls.ReviewersGuide;
using Jalvono.MAX.Crossfire.Managers;
using Jalvono.MAX.Crossfire.Data;
using Jalvono.MAX.Crossfire.Data.Document;
using Briterel.Crossfire.Presenters.DesignerManager.Interfaces;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients;

namespace Jalvono.MAX.Crossfire.DesignerControls.TabbedPanes
{
	/// <summary>
	/// A tab pane which allows the user to change between review, folio review and Crossfire links.
	/// </summary>
	public class DynamicTabbedActionPane : UserControl
	{
		#region Private fields

		private IDesignerManager designerManager;
		private TabControl tabControlTaskPane;
		private TabPage tabReview;
		private TabPage tabPageFolioReview;
		private TabPage tabCrossfireLinks;
		private UserControlCellProperties myUniview;
		private ExplorerControl navigationDock;
		private readonly DocumentContainerIdentity documentContainerId;
		#endregion

		/// <summary>
		/// Converts the passed in value to its resource string
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static string GetEnumDescription(TabPageNames value)
		{
			var key = "DesignerControls.TabbedPanes.TabPageNames." + value;
			var isWordDocument = DocumentData.MyDesignTemplate.GetDocumentProperties() is WordDocumentProperties;
			if (value == TabPageNames.Review && isWordDocument)
			{
				key += ".Word";
			}

			return StringResourceUtility.GetString(key);
		}

		/// <summary>
		/// Control for the Crossfire Link Creation/Management
		/// </summary>
		public UCCrossfireLinks CrossfireLinks { get; private set; }
		

		/// <summary>
		/// Constructor for the control
		/// </summary>
		public DynamicTabbedActionPane(DocumentContainerIdentity documentContainerId)
		{
			this.documentContainerId = documentContainerId ?? throw new ArgumentNullException(nameof(documentContainerId));
		}

		/// <summary>
		/// Load the controls for each available tab (Review, Folio Review, Crossfire Links)
		/// </summary>
		/// <param name="designManager">The active designer manager</param>
		public void LoadControls(IDesignerManager designManager)
		{
			this.designerManager = designManager ?? throw new ArgumentNullException(nameof(designManager));
			InitializeTabs();
			InitializeDefaultPage();
		}

		/// <summary>
		/// Selects the cross fire links page of the tabbed action pane
		/// </summary>
		public void SelectCrossfireLinksTab()
		{
			SelectTabPage(tabCrossfireLinks);
		}

		/// <summary>
		/// Selects the folio review page of the tabbed action pane
		/// </summary>
		public void SelectFolioReviewTab()
		{
			SelectTabPage(tabPageFolioReview);
		}

		/// <summary>
		/// Selects the passed in tab if it is not null.  otherwise does nothing.
		/// </summary>
		/// <param name="tabPage"></param>
		private void SelectTabPage(TabPage tabPage)
		{
			if (tabPage != null)
			{
				tabControlTaskPane.SelectedTab = tabPage;
				Visible = true;
				Refresh();
			}
		}

		#region Initialize Tabs

		/// <summary>
		/// Fills the review, folio review and Crossfire links tabs for the control task pane.
		/// </summary>
		private void InitializeTabs()
		{
			SuspendLayout();
			try
			{
				tabControlTaskPane = GeneralUtility.SafeDisposableExecute(
					t =>
					{
						t.Dock = DockStyle.Fill;
						t.Location = new Point(0, 0);
						t.Multiline = true;
						t.Name = "tabControlTaskPane";
						t.Size = new Size(264, 334);
						t.TabIndex = 0;
					},
					() => new TabControl()); 
				tabControlTaskPane.Selected += tabControlTaskPane_Selected;
				tabReview = AddTabPage(TabPageNames.Review);
				tabPageFolioReview = AddTabPage(TabPageNames.FolioReview);
				tabCrossfireLinks = AddTabPage(TabPageNames.CrossfireLinks);

				AutoScaleDimensions = new SizeF(6F, 13F);
				AutoScaleMode = AutoScaleMode.Font;
				Controls.Add(tabControlTaskPane);
				Name = "TabbedActionPane";
				Size = new Size(264, 334);
			}
			finally
			{
				ResumeLayout(false);
			}
		}

		/// <summary>
		/// Creates the controls for the tab pages
		/// </summary>
		private void InitializeDefaultPage()
		{
			if (tabReview != null)
			{
				CreateReview();
			}
			
			if (tabPageFolioReview != null)
			{
				CreateFolioReview();
			}

			if (tabCrossfireLinks != null)
			{
				CreateLinking();
			}
		}

		/// <summary>
		/// Creates the folio review pane
		/// </summary>
		private void CreateFolioReview()
		{
			if (navigationDock != null)
			{
				return;
			}

			tabPageFolioReview.SuspendLayout();
			this.SuspendLayout();

			navigationDock = new ExplorerControl();
			tabPageFolioReview.Controls.Add(navigationDock);
			tabPageFolioReview.Padding = new Padding(3);

			navigationDock.Name = "NavigationDock";
			navigationDock.Dock = DockStyle.Fill;

			tabPageFolioReview.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Adds a tab to the taskpane.
		/// </summary>
		/// <param name="tab">The tab to add.</param>
		private TabPage AddTabPage(TabPageNames tab)
		{
			TabPage newTab = null;
			var tabName = GetEnumDescription(tab);

			newTab = new TabPage(tabName)
			{
				AccessibleName = tabName,
				Name = tabName,
				Padding = new Padding(3),
				BackColor = SystemColors.Window,
				UseVisualStyleBackColor = true
			};

			tabControlTaskPane.Controls.Add(newTab);
			return newTab;
		}

		private void tabControlTaskPane_Selected(object sender, TabControlEventArgs e)
		{
			if (e.TabPage == tabCrossfireLinks)
			{
				CreateLinking();
			} 
			else if (e.TabPage == tabReview)
			{
				CreateReview();
			}
			else if (e.TabPage == tabPageFolioReview)
			{
				CreateFolioReview();
			}
		}

		/// <summary>
		/// Creates the Link control and adds it to the Task Pane.
		/// </summary>
		private void CreateLinking()
		{
			if (CrossfireLinks != null)
			{
				return;
			}

			tabCrossfireLinks.SuspendLayout();
			SuspendLayout();

			CrossfireLinks = new UCCrossfireLinks(documentContainerId);
			tabCrossfireLinks.Controls.Add(CrossfireLinks);
			tabCrossfireLinks.Padding = new Padding(3);

			CrossfireLinks.Dock = DockStyle.Fill;

			tabCrossfireLinks.ResumeLayout(false);
			ResumeLayout(false);
		}

		/// <summary>
		/// Creates a the review tab and adds it to the task pane.
		/// </summary>
		private void CreateReview()
		{
			if (myUniview != null)
			{
				//review pane is already created so just exit
				return;
			}

			tabReview.SuspendLayout();
			SuspendLayout();
            
			myUniview = new UserControlCellProperties(documentContainerId);
			tabReview.Controls.Add(myUniview);
			tabReview.Padding = new Padding(3);

			myUniview.Dock = DockStyle.Fill;
			myUniview.RegisterWith(designerManager);
			myUniview.Visible = true;
            
			tabReview.ResumeLayout(false);
			ResumeLayout(false);
		}
		#endregion

		public void SetReviewFilter(IEnumerable<IExplorerItem> explorerItems)
		{
			if (navigationDock != null)
			{
				navigationDock.SetReviewFilter(explorerItems);
			}
		}

		public void ClearFilterDefinition()
		{
			if (navigationDock != null)
			{
				navigationDock.ClearFilterDefinition();
			}
		}
	}
}
