/*
 * Runs the copy or move of worksheets chosen in the application's copy/move sheet dialog.
 * StartCopyMoveSheet shows the dialog through the spreadsheet client and asks
 * ICopyMoveSheetService whether the chosen operation is allowed. CanCopyMove then turns that
 * answer into a message or a yes/no question. Only after that is the copy or move performed,
 * inside the client's busy wrapper. The dialog result decides the target: a new book, the end of
 * an existing book, or before a given sheet.
 */
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Services;
using ElvaVio.OfficeConnect.ViewModels;
using System.Linq;
using System;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    internal static class CopyMoveSheetHandler
    {
        /// <summary>
        /// The three services checked below must be non-null; dialogClient is used only when the
        /// check result needs a message or a question.
        /// </summary>
        public static void StartCopyMoveSheet(ISpreadsheetApplicationClient applicationClient, IDialogClient dialogClient, 
            ICopyMoveSheetService copySheetMoveService, IApplicationDataStorage applicationDataStorage)
        {
            if (applicationClient == null)
            {
                throw new ArgumentNullException(nameof(applicationClient));
            }

            if (copySheetMoveService == null)
            {
                throw new ArgumentNullException(nameof(copySheetMoveService));
            }

            if(applicationDataStorage==null)
            {
                throw new ArgumentNullException(nameof(applicationDataStorage));
            }

            // A null dialog result ends the call with nothing done.
            var result = applicationClient.CopyMoveSheetClient.ShowDialog(applicationDataStorage);

            if (result == null)
            {
                return;
            }

            CanCopyMoveResult canCopyMoveResult;
            if (result.CreateCopy)
            {
                // The copy check uses the target book and only the first source sheet's book
                // location; First throws if the dialog returned no source sheets.
                canCopyMoveResult = copySheetMoveService.CanCopy(result.SourceSheets.First().BookLocationInfo, result.TargetBook);
            }
            else
            {
                // The move check receives every source sheet together with the target book.
                canCopyMoveResult = copySheetMoveService.CanMove(result.SourceSheets, result.TargetBook);
            }

            if (!CanCopyMove(dialogClient, canCopyMoveResult))
            {
                return;
            }

            // The chosen operation runs as the action given to ExecuteAsBusy; each branch makes
            // exactly one Copy or Move call.
            applicationClient.ExecuteAsBusy(new Action(() =>
            {
                if (result.ToNewBook)   // target location = new book
                {
                    if (result.CreateCopy)
                    {
                        copySheetMoveService.Copy(result.SourceSheets);
                    }
                    else
                    {
                        copySheetMoveService.Move(result.SourceSheets);
                    }

                    // Returns from the lambda only, skipping the existing-book branches.
                    return;
                }

                // target location is Before/End of an existing sheet in target book.
                if (result.MoveToEnd)
                {
                    // With MoveToEnd, only the target book is passed to the service.
                    if (result.CreateCopy)
                    {
                        copySheetMoveService.Copy(result.SourceSheets, result.TargetBook);
                    }
                    else
                    {
                        copySheetMoveService.Move(result.SourceSheets, result.TargetBook);
                    }
                }
                else
                {
                    if (result.CreateCopy)
                    {
                        // Otherwise TargetBeforeSheet names the sheet that the copied or moved
                        // sheets are placed in front of.
                        copySheetMoveService.Copy(result.SourceSheets, result.TargetBeforeSheet);
                    }
                    else
                    {
                        copySheetMoveService.Move(result.SourceSheets, result.TargetBeforeSheet);
                    }
                }
            }));
        }

        /// <summary>
        /// Moving every visible sheet is refused with a message; InstanceConvert asks the user and
        /// goes ahead only on yes. Other results pass.
        /// </summary>
        private static bool CanCopyMove(IDialogClient dialogClient, CanCopyMoveResult result)
        {
            if (result == CanCopyMoveResult.MovingAllSheetsNotAllowed)
            {
                dialogClient.ShowMessage(Properties.Resources.MovingAllVisibleSheetsError);
                return false;
            }
            else if (result == CanCopyMoveResult.InstanceConvert)
            {
                // A no answer cancels; yes falls through to true.
                if (!dialogClient.GetYesNoInput(Properties.Resources.CopySheetDifferentInstanceMessage))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
