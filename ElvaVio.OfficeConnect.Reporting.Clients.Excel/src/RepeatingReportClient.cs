/*
 * Lets the user choose which element identities a report is repeated over and how the repeated
 * sheets are named. GetSelection checks its inputs, builds a view model from the session's
 * elements minus the excluded types, and shows a modal form. Only an OK result produces a
 * populated selection result; every other path returns Failed.
 */
using System;
using System.Collections.Generic;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Excel.Properties;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.Reporting.DataAdapter;

using ApplicationMessageBox = ElvaVio.OfficeConnect.Windows.ApplicationMessageBox;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
	public class RepeatingReportClient : IRepeatingReportClient
	{
		#region Fields

		private readonly IDialogClient dialogClient;

		#endregion

		#region Constructors

		public RepeatingReportClient(IDialogClient dialogClient)
		{
			this.dialogClient = dialogClient ?? throw new ArgumentNullException(nameof(dialogClient));
		}

		#endregion

		#region Public Methods

		public RepeatingReportSelectionResult GetSelection(DataSession dataSession, string reportName, IEnumerable<ReportElementType> excludedTypes)
		{
			if (dataSession == null)
			{
				throw new ArgumentNullException(nameof(dataSession));
			}

			if (string.IsNullOrEmpty(reportName))
			{
				throw new ArgumentException("The report name cannot be null or empty.", nameof(reportName));
			}

			var viewModel = new RepeatingReportsViewModel(dataSession.GetElements(), reportName, excludedTypes);

			// When every element type is excluded there is nothing to choose, so the user is told
			// and no form is shown.
			if (!viewModel.HasElementTypes)
			{
				this.dialogClient.ShowMessage(Resources.AllElementTypesInUseAsParameters);

				return RepeatingReportSelectionResult.Failed;
			}

			using (RepeatingReportsForm form = new RepeatingReportsForm(viewModel))
			{
				if (form.ShowDialog(ApplicationMessageBox.DefaultOwner) == System.Windows.Forms.DialogResult.OK)
				{
					// The choices are read from the view model that was passed to the form; its
					// sheet-name-first flag is inverted into elementNameFirst.
					RepeatingReportNameFormat nameFormat =
					new RepeatingReportNameFormat(elementNameFirst: !viewModel.SelectedReportNameOption.SheetNameFirst,
												delimiter: viewModel.SelectedReportNameOption.Delimiter.Value);

					return new RepeatingReportSelectionResult(nameFormat, viewModel.SelectedIdentities, viewModel.RefreshRepeatedReports);
				}
			}

			return RepeatingReportSelectionResult.Failed;
		}
		#endregion
	}
}
