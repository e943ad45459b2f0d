using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Locations;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Windows;
using ElvaVio.OfficeConnect.Reporting.Windows.Legacy;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    /// <summary>
    /// Client class that provides user prompts needed for reporting apply operations.
    /// </summary>
    public class ApplyUserClient : ReportGroupUserClient, IApplyUserClient
    {
        #region Implementation of IApplyUserClient

        /// <summary>
        /// Show a message indicating that the user is trying to apply a report to a cell
        /// previously reserved for master data.
        /// </summary>
        /// <returns>The type of location to which to apply the report.</returns>
        public LocationType WarnAboutApplyingToSingleCell()
        {
            using (var applyDialog = new ApplyMasterData())
            {
                applyDialog.ShowDialog();

                // Any choice other than Cancel, Cell or Row falls through to Column, so Column is
                // the default whenever the dialog reports no recognised choice.
                switch (applyDialog.Choice)
                {
                    case ApplyMasterData.ApplyMasterDataChoice.Cancel:
                        // None tells the caller that the user cancelled the apply.
                        return LocationType.Unknown;

                    case ApplyMasterData.ApplyMasterDataChoice.Cell:
                        return LocationType.Cell;

                    case ApplyMasterData.ApplyMasterDataChoice.Row:
                        return LocationType.Row;

                    case ApplyMasterData.ApplyMasterDataChoice.Column:
                    default:
                        return LocationType.Column;
                }
            }
        }

        /// <summary>
        /// Prompt the user to confirm applying a report to multiple cells.
        /// </summary>
        /// <returns>true if the user chooses to proceed.</returns>
        public bool WarnAboutApplyingToMultipleCells()
        {
            return GetYesNoInput(Strings.ApplyToMultipleCellsMessage);
        }

        /// <summary>
        /// Query the user to see if they want to overwrite existing reports.
        /// </summary>
        /// <remarks>
        /// The "X" button should cancel the apply.
        /// </remarks>
        /// <param name="locationInfo">The <see cref="ILocationInfo"/> objects that represent the locations in which to overwrite the existing reports.</param>
        /// <param name="canReplace">True if the existing output supports output Overwriting.</param>
        /// <param name="mustReplace">True if the existing output must be overwritten.</param>
        /// <param name="elementType">the type of output to be applied (for message display)</param>
        /// <returns>enumeration value representing the user's choice</returns>
        public ReplacePromptResponse ShouldReplaceExistingElements(IEnumerable<ILocationInfo> locationInfo, bool canReplace, bool mustReplace, string elementType)
        {
            // No locations, or output that cannot be overwritten, means no prompt is shown, and
            // the caller gets None instead of a user choice.
            if (locationInfo.IsNullOrEmpty() || canReplace == false)
            {
                return ReplacePromptResponse.None;
            }

            // Only the first location decides the target type named in the message, even when
            // several locations are passed.
            var location = LocationHelper.GetTargetLocationInfoIdentity(locationInfo.First());
            string applyTargetType = GetApplyTargetType(location);

            string query = string.Format(CultureInfo.CurrentCulture, Strings.CanReplaceElementMessage, applyTargetType);

            // When replacement is mandatory, appending is not offered: answering No cancels the
            // whole apply.
            if (mustReplace)
            {
                query = string.Format(CultureInfo.CurrentCulture, Strings.MustReplaceElementMessage, elementType, applyTargetType);

                return this.GetYesNoInput(query)
                           ? ReplacePromptResponse.Yes
                           : ReplacePromptResponse.Cancel;
            }

            // The three buttons map to Replace, Append and Cancel. Closing the dialog also lands
            // on Cancel.
            using (var removeParametersDialog = new CommandMessageBox(
                CommonStrings.ProductName,
                query,
                Strings.ReplaceButton,
                Strings.AppendButton,
                Strings.Cancel))
            {
                switch (removeParametersDialog.ShowDialog())
                {
                    case DialogResult.Yes:
                        return ReplacePromptResponse.Yes;

                    // No corresponds to the Append button, so the existing reports are kept and
                    // the new one is added.
                    case DialogResult.No:
                        return ReplacePromptResponse.No;
                    
                    // Any other result, including closing with the "X" button, cancels the apply.
                    default:
                        return ReplacePromptResponse.Cancel;
                }
            }
        }

        /// <summary>
        /// Returns an empty string for a null or unrecognised identity, so the message is formatted
        /// with no target type rather than failing.
        /// </summary>
        private static string GetApplyTargetType(LocationInfoIdentity location)
        {
            if (location != null)
            {
                if (location == LocationInfo.RowLocationInfoIdentity)
                {
                    return Strings.Row;
                }

                if (location == LocationInfo.ColumnLocationInfoIdentity)
                {
                    return Strings.Column;
                }

                if (location == LocationInfo.CellLocationInfoIdentity)
                {
                    return Strings.Cell;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Query the user to see if the group should be broken.
        /// </summary>
        /// <remarks>
        /// The "X" button implies that the whole operation should be cancelled.
        /// </remarks>
        /// <param name="workbookClient">The workbook whose report group settings are being checked.</param>
        /// <returns>Response from the user as to how the group should be (or not be) broken</returns>
        public BreakGroupPromptResponse ShouldBreakExistingGroup(IWorkbookClient workbookClient)
        {
            // The workbook is only checked for null and is not used to build the prompt.
            _ = workbookClient ?? throw new ArgumentNullException(nameof(workbookClient));
            return this.GetBreakGroupPromptResponse(Strings.BreakOrKeepReportGroupMessage);
        }

        #endregion
    }
}
