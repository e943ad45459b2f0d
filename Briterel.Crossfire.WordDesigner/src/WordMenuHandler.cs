/*
 * Builds the Word add-in's ribbon groups and answers the context-menu callbacks that Office makes
 * through COM. The constructor adds four control groups to the base handler's Controls collection.
 * Each control's IsVisible, IsEnabled and IsPressed delegates read the add-in's login state and
 * VSTOController.TheMgr when Office asks for them. OnAction lambdas pass the click on to handler
 * methods such as UpdateLinks. Login and logout invalidate the ribbon so that these delegates are
 * asked again. Context-menu callbacks resolve the active WordDesignDocument through a cached
 * design application and run inside ExecuteAction, which logs an exception and then rethrows it.
 */
using System;
using System.Collections.Generic;
using ElvaVio.Common;
using Jalvono.MAX.Client.DocumentInterface;
using ElvaVio.Common.Office.CustomUi;
using ElvaVio.OfficeConnect.Reporting.Clients;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.Resources;
using Briterel.Crossfire.VSTOCommon;
using Office = Microsoft.Office.Core;

namespace Briterel.Crossfire.WordDesigner
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class WordMenuHandler : VSTOMenuHandler
	{
		/// <summary>
		/// The class can only be built through the ThisAddIn overload; calling this constructor
		/// always throws NotImplementedException.
		/// </summary>
		public WordMenuHandler()
		{
			throw new NotImplementedException("This constructor is not supported, but is required by COM Visible.");
		}

		/// <summary>
		/// A null add-in is rejected here because every visibility and enablement delegate reads
		/// this.addIn when Office calls it.
		/// </summary>
		public WordMenuHandler(ThisAddIn addIn)
		{
			this.addIn = addIn ?? 
				throw new ArgumentNullException(nameof(addIn));
			
			InitializeControls();
		}

		/// <summary>
		/// The returned delegate only logs the exception and does not rethrow it.
		/// </summary>
		protected override Action<Exception> UnhandledExceptionHandler
		{
			get
			{
				return ex =>
				{
					Logger.LogException(ex, "Unhandled exception caught on ribbon action.");
				};
			}
		}

		/// <summary>
		/// Groups are added in this order, and each getter builds a new array, so the controls are
		/// created once, here.
		/// </summary>
		private void InitializeControls()
		{
			base.Controls.Add(ConnectionGroupControls);
			base.Controls.Add(ShowLinksGroupControls);
			base.Controls.Add(OptionsGroupControls);
			base.Controls.Add(OtherGroupControls);
		}

		/// <summary>
		/// The first entry is the group itself, and the buttons follow it. LogIn and LogOut test
		/// opposite values of IsLoggedIn, so only one of them is visible at a time. Refresh tables
		/// and refresh paragraphs need only a login, while the other buttons also need an active
		/// folio.
		/// </summary>
		private IEnumerable<OfficeControl> ConnectionGroupControls
		{
			get
			{
				return new OfficeControl[]
				{
					new OfficeControl(
						"ConnectionGroup",
						WordStrings.ConnectionRibbonGroupLabel),

					new Button(
						buttonId: "LogInButton",
						label: WordStrings.UserLoginLoggedOutButtonLabel,
						screentip: WordStrings.UserLoginLoggedOutButtonScreentip,
						superTip: string.Empty,
						image: Properties.Resources.Login)
					{
						IsVisible = () => !this.addIn.IsLoggedIn,
						OnAction = () =>
						{
							this.addIn.LogIn();
							// Invalidate makes Office query IsVisible again so that LogOut
							// replaces LogIn. The null-conditional skips this step when no ribbon
							// is set.
							this.ApplicationRibbon?.Invalidate();
						}
					},

					new Button(
						buttonId: "LogOutButton",
						label: WordStrings.UserLoginLoggedInButtonLabel,
						screentip: WordStrings.UserLoginLoggedInButtonScreentip,
						superTip: string.Empty,
						image: Properties.Resources.Logout)
					{
						IsVisible = () => this.addIn.IsLoggedIn,
						OnAction = () =>
						{
							// ProcessSaveOnLogout runs before LogOut, so it still runs while the
							// user is logged in.
							this.ProcessSaveOnLogout();
							this.addIn.LogOut();
							this.ApplicationRibbon?.Invalidate();
						}
					},

					new Button(
						buttonId: "LinkToWorkbookButton",
						label: WordStrings.LinkToWorkbookLabel,
						screentip: WordStrings.LinkToWorkbookScreenTip,
						superTip: WordStrings.LinkToWorkbookSuperTip,
						image: Properties.Resources.LinkToWorkbook)
					{
						IsEnabled = () => this.addIn.IsLoggedIn && VSTOController.TheMgr.HasActiveFolio,
						OnAction = () => CreateNewExcelLink()
					},

					new Button(
						buttonId: "ParagraphLinksButton",
						label: WordStrings.ParagraphLinksLabel,
						screentip: WordStrings.ParagraphLinksScreenTip,
						superTip: WordStrings.ParagraphLinksSuperTip,
						image: Properties.Resources.ParagraphLinks)
					{
						IsEnabled = () => this.addIn.IsLoggedIn && VSTOController.TheMgr.HasActiveFolio,
						OnAction = () => ShowDetailTaggingParagraph()
					},

					new Button(
						buttonId: "ManageLinksButton",
						label: WordStrings.ManageLinksLabel,
						screentip: WordStrings.ManageLinksScreenTip,
						superTip: WordStrings.ManageLinksSuperTip,
						image: Properties.Resources.ManageLinks)
					{
						IsEnabled = () => this.addIn.IsLoggedIn && VSTOController.TheMgr.HasActiveFolio,
						OnAction = () => ShowLinkManager()
					},

					new Button(
						buttonId: "RefreshDataButton",
						label: WordStrings.RefreshDataLabel,
						screentip: WordStrings.RefreshDataScreenTip,
						superTip: WordStrings.RefreshDataSuperTip,
						image: Properties.Resources.RefreshData)
					{
						IsEnabled = () => this.addIn.IsLoggedIn && VSTOController.TheMgr.HasActiveFolio,
						OnAction = () => UpdateLinks(UpdateLinkOptions.UpdateCurrentSectionAll)
					},

					new Button(
						buttonId: "RefreshTablesButton",
						label: WordStrings.RefreshTablesLabel,
						screentip: WordStrings.RefreshTablesScreenTip,
						superTip: WordStrings.RefreshTablesSuperTip,
						image: Properties.Resources.Table_small)
					{
						IsEnabled = () => this.addIn.IsLoggedIn,
						OnAction = () => UpdateLinks(UpdateLinkOptions.UpdateCurrentSectionTables)
					},

					new Button(
						buttonId: "RefreshParagraphsButton",
						label: WordStrings.RefreshParagraphsLabel,
						screentip: WordStrings.RefreshParagraphsScreenTip,
						superTip: WordStrings.RefreshParagraphsSuperTip,
						image: Properties.Resources.Paragraph_small)
					{
						IsEnabled = () => this.addIn.IsLoggedIn,
						OnAction = () => UpdateLinks(UpdateLinkOptions.UpdateCurrentSectionNaratives)
					}
				};
			}
		}

		

		/// <summary>
		/// The pressable controls ignore the isPressed argument that Office passes. Their pressed
		/// state is taken from IsFilterActive or IsHighlightingEnabled, so the toggle shows the
		/// current filter state instead of the click value.
		/// </summary>
		private IEnumerable<OfficeControl> ShowLinksGroupControls
		{
			get
			{
				return new OfficeControl[]
				{
					new OfficeControl(
						"ShowLinksGroup",
						WordStrings.ShowLinksGroupLabel),

					new PressableControl(
						buttonId: "ShowTableLinksButton",
						label: WordStrings.ShowTableLinksLabel,
						screentip: WordStrings.ShowTableLinksScreenTip,
						superTip: WordStrings.ShowTableLinksSuperTip,
						image: Properties.Resources.Table)
					{
						OnAction = (isPressed) => ShowLinkedResults(
							filterType:PredefinedFilterType.LinkedTable, 
							isReapplyHighlight: false),
						IsEnabled = () => this.addIn.IsLoggedIn && VSTOController.TheMgr.HasActiveFolio,
						IsPressed = () => IsFilterActive(PredefinedFilterType.LinkedTable)
					},

					new PressableControl(
						buttonId: "ShowParagraphLinksButton",
						label: WordStrings.ShowParagraphLinksLabel,
						screentip: WordStrings.ShowParagraphLinksScreenTip,
						superTip: WordStrings.ShowParagraphLinksSuperTip,
						image: Properties.Resources.Paragraph)
					{
						OnAction = (isPressed) => ShowLinkedResults(
							filterType:PredefinedFilterType.LinkedNarrative, 
							isReapplyHighlight: false),
						IsEnabled = () => this.addIn.IsLoggedIn && VSTOController.TheMgr.HasActiveFolio,
						IsPressed = () => IsFilterActive(PredefinedFilterType.LinkedNarrative)
					},

					new PressableControl(
						buttonId: "HighlightResultsCheckBox",
						label: WordStrings.HighlightResultsLabel,
						screentip: WordStrings.HighlightResultsScreenTip,
						superTip: WordStrings.HighlightResultsSuperTip)
					{
						OnAction = (isPressed) => ToggleHighlighting(),
						IsEnabled = () => this.addIn.IsLoggedIn && VSTOController.TheMgr.HasActiveFolio,
						IsPressed = () => IsHighlightingEnabled()	
					},

					new Button(
						buttonId: "RefreshResultsButton",
						label: WordStrings.RefreshResultsLabel,
						screentip: WordStrings.RefreshResultsScreenTip,
						superTip: WordStrings.RefreshResultsSuperTip,
						image: Properties.Resources.RefreshData_small)
					{
						OnAction = () => RefreshLinkList(),
						IsEnabled = () => this.addIn.IsLoggedIn && VSTOController.TheMgr.HasActiveFolio
					}
				};
			}
		}

		/// <summary>
		/// Unlike the other groups, this array has no group header entry.
		/// </summary>
		private IEnumerable<OfficeControl> OptionsGroupControls
		{
			get
			{
				return new PressableControl[]
				{
					new PressableControl(
						buttonId: "ShowLinksPane",
						label: WordStrings.ShowLinksPaneLabel)
					{
						OnAction = (isPressed) => ToggleTaskPaneVisibility(),
						IsPressed = () =>
						{
							// When there is no document container identity, the button reports
							// itself as not pressed and TheMgr.IsTaskPaneVisible is not called.
							var documentIdentity = VSTOController.TheMgr.DesignApplication.GetDocumentContainerIdentity();
							return documentIdentity == null ? false : VSTOController.TheMgr.IsTaskPaneVisible(documentIdentity);
						},
						IsEnabled = () => this.addIn.IsLoggedIn
					}
				};
			}
		}

		/// <summary>
		/// The HelpMenu entry passes null as its third argument and passes a supertip.
		/// </summary>
		private IEnumerable<OfficeControl> OtherGroupControls
		{
			get
			{
				return new OfficeControl[]
				{
					new OfficeControl(
						"HelpMenu",
						Strings.HelpMenuLabel,
						null,
						Strings.HelpMenuSupertip),

					new Button(
						buttonId: "HelpButton",
						label: Strings.HelpHelpLabel,
						superTip: Strings.HelpHelpSupertip)
					{
						OnAction = () => VSTOController.TheMgr.ShowHelp()
					},

					new Button(
						buttonId: "AboutButton",
						label: Strings.HelpAboutLabel,
						superTip: Strings.HelpAboutSupertip,
						image: Briterel.Crossfire.WordDesigner.Properties.Resources.About_16)
					{
						OnAction = () => VSTOController.ShowAboutDialog()
					}
				};
			}
		}

		#region Context menu Action Handlers

		/// <summary>
		/// The ?? keeps the first non-null design application. If the as cast yields null, the
		/// field stays null and the lookup runs again on the next access.
		/// </summary>
		private WordDesignDocument DesignDocument
		{
			get
			{
				designApplication = designApplication ?? VSTOController.TheMgr.DesignApplication as WordDesignApplication;
				return designApplication.GetActiveDesignDocument() as WordDesignDocument;
			}
		}

		/// <summary>
		/// These callbacks have the Office ribbon callback signature, and none of them reads the
		/// control argument. Exceptions are logged by ExecuteAction and then reach Office.
		/// </summary>
		public void ParagraphContextMenuHandler(Office.IRibbonControl ribbonControl)
		{
			ExecuteAction(() => DesignDocument.ShowDetailTaggingParagraph());
		}

		public void OpenLinkedItem(Office.IRibbonControl ribbonControl)
		{
			ExecuteAction(() => VSTOController.TheMgr.OpenLinkedItemforCurrentSelection());
		}

		public void RefreshLinkedItem(Office.IRibbonControl ribbonControl)
		{
			ExecuteAction(() => VSTOController.TheMgr.UpdateLinkedItemforCurrentSelection());
		}

		public void ManageLinkedItem(Office.IRibbonControl ribbonControl)
		{
			ExecuteAction(() => VSTOController.TheMgr.ManageLinkedItemforCurrentSelection());
		}

		/// <summary>
		/// The linked-item menu is enabled only when the selection lies inside a link range.
		/// </summary>
		public bool EnableLinkedItemMenu(Office.IRibbonControl ribbonEventControl)
		{
			return ExecuteAction(() => DesignDocument.IsSelectionInLinkRange());
		}

		/// <summary>
		/// The OpenLinkedItem tag is always hidden. Otherwise the menu shows when the cursor is
		/// outside a table, or inside a table with the selection in a link range. For example, a
		/// cursor in an unlinked table gives false || false, which is false.
		/// </summary>
		public bool ShowLinkedItemMenu(Office.IRibbonControl ribbonEventControl)
		{
			return ExecuteAction(() =>
			{
				if(ribbonEventControl.Tag == "OpenLinkedItem")
				{
					return false;
				}

				var documentWrapper = DesignDocument;

				return (!documentWrapper.IsCursorInTable() || documentWrapper.IsSelectionInLinkRange());
			});
		}

		/// <summary>
		/// Linking is enabled only when the link manager is not showing and the cursor is not in a
		/// table. Either condition alone disables it.
		/// </summary>
		public bool EnableLinkingMenu(Office.IRibbonControl ribbonEventControl)
		{
			return ExecuteAction(() =>
			{
				var documentWrapper = DesignDocument;
				return !documentWrapper.IsShowingLinkManager && !documentWrapper.IsCursorInTable();
			});
		}

		public bool ShowLinkingMenu(Office.IRibbonControl ribbonEventControl)
		{
			return ExecuteAction(() => !DesignDocument.IsCursorInTable());
		}

		/// <summary>
		/// The tag selects the label, and an unrecognised or null tag returns null.
		/// </summary>
		public string GetContextMenuLabel(Office.IRibbonControl ribbonEventControl)
		{
			switch(ribbonEventControl.Tag)
			{
				case "ViewLinkingParagraph":
					return WordStrings.ParagraphLinksContextMenuLabel;
				case "ViewBandingTable":
					return WordStrings.BandingTableContextMenuLabel;
				case "OpenLinkedItem":
					return WordStrings.OpenLinkContextMenuLabel;
				case "RefreshLinkedItem":
					return WordStrings.RefreshLinkContextMenuLabel;
				case "ManageLinkedItem":
					return WordStrings.ManageLinkContextMenuLabel;
			}
			return null;
		}

		/// <summary>
		/// The bare throw rethrows the same exception with its original stack trace after it has
		/// been logged, so the caller still sees the failure.
		/// </summary>
		private static void ExecuteAction(Action action)
		{
			try
			{
				action();
			}
			catch(Exception ex)
			{
				Logger.LogException(ex, "Exception caught while handling menu items.");
				throw;
			}
		}

		/// <summary>
		/// This overload does the same as the void version but returns the action's result. The
		/// enable and show callbacks use it to hand their bool back to Office.
		/// </summary>
		private static T ExecuteAction<T>(Func<T> action)
		{
			try
			{
				return action();
			}
			catch(Exception ex)
			{
				Logger.LogException(ex, "Exception caught while handling menu items.");
				throw;
			}
		}

		#endregion Context menu Action Handlers
	}
}
