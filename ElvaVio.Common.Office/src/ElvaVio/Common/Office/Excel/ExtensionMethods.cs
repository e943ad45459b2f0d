using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// Extension methods for the <see cref="Workbook"/>, <see cref="Worksheet"/>, and <see cref="Range"/>
    /// classes.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// The delay (in milliseconds) between each attempt to update Excel's object model.
        /// </summary>
        private const int WaitTimeBetweenAttemptsToUpdateExcelInMilliseconds = 200;

        /// <summary>
        /// Returns a valid, filtered <see cref="LinkSource"/> collection.
        /// </summary>
        /// <param name="linkSources">A set of <see cref="LinkSource"/>.</param>
        /// <returns>A valid, filtered <see cref="LinkSource"/> collection.</returns>
        public static IEnumerable<LinkSource> ValidLinkSources(this IEnumerable<LinkSource> linkSources)
        {
            if (linkSources == null)
            {
                return null;
            }

            // A null input gives null rather than an empty sequence. Items that are null or have
            // no sheet name are dropped.
            return linkSources.Where(ls => ls != null && !string.IsNullOrEmpty(ls.SheetName));
        }

        public static void UpdateLinkSourceStatus(this IEnumerable<LinkSource> linkSources, LinkSourceStatus status)
        {
            if (linkSources == null)
            {
                return;
            }

            // Only valid link sources are updated. The status is set on each object in place.
            foreach (LinkSource linkSource in linkSources.ValidLinkSources())
            {
                linkSource.Status = status;
            }
        }

        /// <summary>
        /// Adds a custom property to the specified workbook.
        /// </summary>
        /// <param name="workbook">The <see cref="Workbook"/> whose custom properties will be updated.</param>
        /// <param name="key">The property name.</param>
        /// <param name="value">The property value.</param>
        /// <returns><b>true</b> if the custom property was sucessfully added; otherwise, <b>false</b>.</returns>
        /// <exception cref="ArgumentNullException">
        /// <i>workbook</i>, <i>key</i>, or <i>value</i> is <b>null</b>.
        /// </exception>
        public static bool AddCustomProperty(this Workbook workbook, string key, string value)
        {
            if (workbook == null) throw new ArgumentNullException(nameof(workbook));
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (value == null) throw new ArgumentNullException(nameof(value));

            // Any existing property with the same name is deleted first so that Add does not
            // collide with it. As a result, adding a property replaces its value.
            var existingCustomProperty = workbook.GetCustomProperty(key);
            existingCustomProperty?.Delete();

            // Stored as a string property and not linked to content, which is what the false
            // argument sets.
            return workbook.CustomDocumentProperties.Add(key, false, MsoDocProperties.msoPropertyTypeString, value) != null;
        }

        /// <summary>
        /// Gets the specified custom property from workbook.
        /// </summary>
        /// <param name="workbook">The <see cref="Workbook"/> whose custom properties will be searched.</param>
        /// <param name="key">The property name.</param>
        /// <returns>The corresponding <see cref="DocumentProperty"/> object if found; otherwise, <b>null</b>.</returns>
        /// <exception cref="ArgumentNullException">
        /// <i>workbook</i> or <i>key</i> is <b>null</b>.
        /// </exception>
        public static DocumentProperty GetCustomProperty(this Workbook workbook, string key)
        {
            if (workbook == null) throw new ArgumentNullException(nameof(workbook));
            if (key == null) throw new ArgumentNullException(nameof(key));

            try
            {
                // The properties are enumerated as dynamic and cast with "as", so any item that is
                // not a DocumentProperty is skipped and does not throw. The name comparison is
                // ordinal and case-sensitive.
                foreach (dynamic prop in workbook.CustomDocumentProperties)
                {
                    var documentProperty = prop as DocumentProperty;
                    if (documentProperty != null && documentProperty.Name.Equals(key))
                    {
                        return documentProperty;
                    }
                }

                return null;
            }
            catch (System.Runtime.InteropServices.COMException comex) when (comex.ErrorCode == unchecked((int)0x800401A8))
            {
                // comex.ErrorCode == 0x800401A8. This can be thrown by Excel when it reads the custom properties from a workbook.
                // We're catching this here because Excel 2016 has the weird behavior of raising the this exception while it's actually opening the workbook,
                // instead of waiting until after the connection was fully established. So this exception is raised by Excel, caught here, and returned as
                // we're in the initial state (disconnected) at this moment.
                return null;
            }
        }

        /// <summary>
        /// Gets the specified custom property from worksheet.
        /// </summary>
        /// <param name="worksheet">The <see cref="Worksheet"/> whose custom properties will be searched.</param>
        /// <param name="key">The property name.</param>
        /// <returns>The corresponding <see cref="CustomProperty"/> object if found; otherwise, <b>null</b>.</returns>
        /// <exception cref="ArgumentNullException">
        /// <i>worksheet</i> or <i>key</i> is <b>null</b>.
        /// </exception>
        public static CustomProperty GetCustomProperty(this Worksheet worksheet, string key)
        {
            if (worksheet == null) throw new ArgumentNullException(nameof(worksheet));
            if (key == null) throw new ArgumentNullException(nameof(key));

            // The comparison is ordinal and case-sensitive. Returns null when no property matches,
            // including when the sheet has no custom properties.
            return (from CustomProperty p in worksheet.CustomProperties
                    where p.Name == key
                    select p).FirstOrDefault();
        }

        /// <summary>
        /// Determines whether a worksheet with the the specified custom property exists in the specified workbook.
        /// </summary>
        /// <param name="workbook">The <see cref="Workbook"/> being verified.</param>
        /// <param name="key">The property name.</param>
        /// <returns><b>true</b> if a worksheet with the specified custom property is found; otherwise, <b>false</b>.</returns>
        /// <exception cref="ArgumentNullException">
        /// <i>workbook</i> is <b>null</b>.
        /// </exception>
        public static bool HasWorksheetWithProperty(this Workbook workbook, string key)
        {
            if (workbook == null) throw new ArgumentNullException(nameof(workbook));

            // Chart sheets and other non-worksheet sheets are left out by OfType. A null key
            // throws ArgumentNullException from GetCustomProperty.
            return workbook.Sheets.OfType<Worksheet>().Any(ws => ws.GetCustomProperty(key) != null);
        }

        /// <summary>
        /// Gets a range on this worksheet defined by its boundaries.
        /// </summary>
        /// <param name="worksheet">The worksheet providing the bounding range orientation.</param>
        /// <param name="rowStart">The first row of the range.</param>
        /// <param name="columnStart">The first column of the range.</param>
        /// <param name="rowEnd">The last row of the range.</param>
        /// <param name="columnEnd">The last column of the range.</param>
        /// <returns>The desired range.</returns>
        public static Range GetRange(this _Worksheet worksheet, int rowStart, int columnStart, int rowEnd, int columnEnd)
        {
            if (worksheet == null) throw new ArgumentNullException(nameof(worksheet));

            // Each corner is turned into an A1 address and the two are joined, so the result
            // covers the rectangle between them in either order. A row or column of 0 goes through
            // the single-cell overload, so a whole row or column becomes a corner.
            return worksheet.Range[worksheet.GetRange(rowStart, columnStart).Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1], worksheet.GetRange(rowEnd, columnEnd).Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1]];
        }

        /// <summary>
        /// Gets a range on this worksheet with the specified row and column.
        /// </summary>
        /// <param name="worksheet">The worksheet providing the bounding range orientation.</param>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <returns>The desired range.</returns>
        /// <remarks>
        /// If row is 0, returns the columns desired. If column is 0, returns the rows desired. 
        /// Note that one of the parameters has to be different from 0 otherwise the entire area would be returned (potentially leaking sensitive data).
        /// </remarks>
        public static Range GetRange(this _Worksheet worksheet, int row, int column)
        {
            if (worksheet == null) throw new ArgumentNullException(nameof(worksheet));

            // When both values are 0, every row is returned, which means the whole sheet.
            if (row == 0 && column == 0)
            {
                return worksheet.Rows;
            }
            else if (row == 0)
            {
                return worksheet.Columns[column];
            }
            else if (column == 0)
            {
                return worksheet.Rows[row];
            }
            else
            {
                return worksheet.Cells[row, column];
            }
        }

        /// <summary>
        /// Gets the specified custom property in the worksheet.
        /// </summary>
        /// <param name="worksheet">The <see cref="Worksheet"/> being queried.</param>
        /// <param name="customPropertyName">The property name.</param>
        /// <returns>The corresponding <see cref="CustomProperty"/> object if found; otherwise, <b>null</b>.</returns>
        /// <exception cref="ArgumentNullException">
        /// <i>worksheet</i> is <b>null</b>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <i>customPropertyName</i> is empty or <b>null</b>.
        /// </exception>
        public static CustomProperty GetCustomProperty(this _Worksheet worksheet, string customPropertyName)
        {
            if (worksheet == null) throw new ArgumentNullException(nameof(worksheet));

            if (string.IsNullOrEmpty(customPropertyName))
            {
                throw new ArgumentException("The custom property name cannot be null or empty.");
            }

            // Unlike the Worksheet overload, this one rejects an empty name. Equals still compares
            // ordinally and is case-sensitive.
            return (from CustomProperty prop in worksheet.CustomProperties
                    where prop.Name.Equals(customPropertyName)
                    select prop).FirstOrDefault();
        }

        /// <summary>
        /// Sets a given value to the specified custom property in the worksheet.
        /// </summary>
        /// <param name="worksheet">The <see cref="Worksheet"/> whose custom properties will be updated.</param>
        /// <param name="customPropertyName">The property name.</param>
        /// <param name="value">The new property value.</param>
        /// <exception cref="ArgumentNullException">
        /// <i>worksheet</i> or <i>value</i> is <b>null</b>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// <i>customPropertyName</i> is empty or <b>null</b>.
        /// </exception>
        public static void SetCustomProperty(this _Worksheet worksheet, string customPropertyName, object value)
        {
            if (worksheet == null) throw new ArgumentNullException(nameof(worksheet));
            if (string.IsNullOrEmpty(customPropertyName))
            {
                throw new ArgumentException("The custom property name cannot be null or empty.");
            }

            if (value == null) throw new ArgumentNullException(nameof(value));

            // The value is updated in place when the property exists, so a name never gets a
            // second entry.
            CustomProperty prop = worksheet.GetCustomProperty(customPropertyName);

            if (prop != null)
            {
                prop.Value = value;
            }
            else
            {
                worksheet.CustomProperties.Add(customPropertyName, value);
            }
        }

        /// <summary>
        /// Returns the union of 2 ranges.
        /// </summary>
        /// <param name="worksheet">The worksheet that contains the ranges.</param>
        /// <param name="one">The first range.</param>
        /// <param name="two">The second range.</param>
        /// <returns>The union of 2 ranges or <b>null</b> if both ranges are empty or <b>null</b>.</returns>
        /// <exception cref="ArgumentNullException"><i>worksheet</i> is <b>null</b>.</exception>
        public static Range Union(this _Worksheet worksheet, Range one, Range two)
        {
            if (worksheet == null) throw new ArgumentNullException(nameof(worksheet));

            // Using the built-in Excel Union function for efficiency reasons, it accounts for merged areas
            // Using safe checks to ensure that we are only doing Union when really needed
            if (one == null)
            {
                return two == null || two.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1].Length == 0 ? null : two;
            }

            if (one.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1].Length == 0)
            {
                return two == null || two.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1].Length == 0 ? null : two;
            }

            if (two == null)
            {
                return one;
            }

            if (two.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1].Length == 0)
            {
                return one;
            }

            // Excel.Union only works if we use direct arguments, not arrays
            return worksheet.Application.Union(one, two);
        }

        /// <summary>
        /// Gets the column of the last cell in the specified range.
        /// </summary>
        /// <param name="range">The range to search.</param>
        /// <returns>The column of the last cell in the range.</returns>
        /// <exception cref="ArgumentNullException">
        /// <i>range</i> is <b>null</b>.
        /// </exception>
        public static int GetEndColumn(this Range range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));

            // Cells[Count] is the last cell in the range's order, meaning the bottom-right cell of
            // a single rectangular area. With several areas, it may not be the rightmost column.
            return range.Cells[range.Count].Column;
        }

        /// <summary>
        /// Gets the row of the first cell in the specified range.
        /// </summary>
        /// <param name="range">The range to search.</param>
        /// <returns>The row of the first cell in the range.</returns>
        /// <exception cref="ArgumentNullException">
        /// <i>range</i> is <b>null</b>.
        /// </exception>
        public static int GetStartRow(this Range range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));

            return range.Cells[1].Row;
        }

        /// <summary>
        /// Gets the cell at the upper end of the region that contains the range.
        /// </summary>
        /// <param name="range">The range to search.</param>
        /// <returns>The cell reached by moving up from the range.</returns>
        /// <exception cref="ArgumentNullException">
        /// <i>range</i> is <b>null</b>.
        /// </exception>
        public static Range GetEndCell(this Range range)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));

            // Moves up from the range the same way as Ctrl+Up, so the result depends on where the
            // blank cells are. It is not the same as the range's last cell.
            return range.End[XlDirection.xlUp];
        }

        /// <summary>
        /// Gets a cell in the specified range that contains the specified data.
        /// </summary>
        /// <param name="range">The bounding range.</param>
        /// <param name="searchValue">The data to search.</param>
        /// <param name="findLookIn">
        /// Specifies where the data is found.<br/>
        /// <see cref="XlFindLookIn.xlValues"/> - Matches only values in cells (constants or formulas).<br/>
        /// <see cref="XlFindLookIn.xlFormulas"/> - Matches only formulas in cells.<br/>
        /// <see cref="XlFindLookIn.xlComments"/> - Matches only comments in cells.<br/>
        /// </param>
        /// <returns>The first cell that contains the specified data; otherwise, returns <b>null</b>.</returns>
        /// <exception cref="ArgumentNullException">
        /// <i>range</i> or <i>searchValue</i> is <b>null</b>.
        /// </exception>
        public static Range FindData(this Range range, object searchValue, XlFindLookIn findLookIn)
        {
            return range.FindData(searchValue, findLookIn, false);
        }

        /// <summary>
        /// Gets a cell in the specified range that contains the specified data.
        /// </summary>
        /// <param name="range">The bounding range.</param>
        /// <param name="searchValue">The data to search.</param>
        /// <param name="findLookIn">
        /// Specifies where the data is found.<br/>
        /// <see cref="XlFindLookIn.xlValues"/> - Matches only values in cells (constants or formulas).<br/>
        /// <see cref="XlFindLookIn.xlFormulas"/> - Matches only formulas in cells.<br/>
        /// <see cref="XlFindLookIn.xlComments"/> - Matches only comments in cells.<br/>
        /// </param>
        /// <param name="resetFind">
        /// <b>false</b> = Excel saves the settings of those arguments as the new settings for future searches.<br/>
        /// <b>true</b> = Excel restores the settings after the search.<br/>
        /// </param>
        /// <returns>The first cell that contains the specified data; otherwise, returns <b>null</b>.</returns>
        /// <exception cref="ArgumentNullException">
        /// <i>range</i> or <i>searchValue</i> is <b>null</b>.
        /// </exception>
        public static Range FindData(this Range range, object searchValue, XlFindLookIn findLookIn, bool resetFind)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));
            if (searchValue == null) throw new ArgumentNullException(nameof(searchValue));

            try
            {
                // Only whole-cell matches are found. Excel's Find keeps its settings for later
                // searches, including LookAt, LookIn and the Find dialog.
                return range.Find(searchValue, Type.Missing, findLookIn, XlLookAt.xlWhole);
            }
            finally
            {
                // Runs in finally so the search settings are reset even when Find throws. The
                // reset search sets LookAt back to xlPart, and its result is discarded.
                if (resetFind)
                {
                    range.Find(null, Type.Missing, Type.Missing, XlLookAt.xlPart);
                }
            }
        }

        /// <summary>
        /// Gets the Excel application's list separator.
        /// </summary>
        /// <param name="application">The <see cref="Application"/> being queried.</param>
        /// <returns>The Excel application's list separator.</returns>
        /// <exception cref="ArgumentNullException">
        /// <i>application</i> is <b>null</b>.
        /// </exception>
        public static string GetListSeparator(this _Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));

            // The separator depends on the regional settings, for example "," or ";", so text
            // built for formulas or lists should use this value rather than a fixed character.
            return application.International[XlApplicationInternational.xlListSeparator];
        }

        /// <summary>
        /// Executes the specified action without updating the Excel application's display and setting its calculation mode to <b>Manual</b>.
        /// </summary>
        /// <param name="application">The <see cref="Application"/> being updated.</param>
        /// <param name="action">The <see cref="Action"/> being performed.</param>
        /// <exception cref="ArgumentNullException">
        /// <i>application</i> or <i>action</i> is <b>null</b>.
        /// </exception>
        public static void ExecuteWithoutScreenUpdates(this _Application application, Action action)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            if (action == null) throw new ArgumentNullException(nameof(action));

            // The settings are captured before the try block so the finally block can restore
            // exactly what the user had, including a calculation mode that is already Manual.
            bool screenUpdating = application.ScreenUpdating;
            bool enableEvents = application.EnableEvents;
            bool hasActiveSheet = application.ActiveSheet != null;
            bool displayPageBreaks = hasActiveSheet && application.ActiveSheet.DisplayPageBreaks;
            XlCalculation initialCalculationMode = application.Calculation;

            try
            {
                application.ScreenUpdating = false;
                application.EnableEvents = false;

                if (hasActiveSheet)
                {
                    application.ActiveSheet.DisplayPageBreaks = false;
                }

                // Switching to Manual calculation means the action's writes do not trigger a
                // recalculation for each cell. The original mode is restored in the finally block.
                ExcelCalculationUtility.SetCalculation(application, XlCalculation.xlCalculationManual);

                action();
            }
            finally
            {
                application.ScreenUpdating = screenUpdating;
                application.EnableEvents = enableEvents;
                if (hasActiveSheet)
                {
                    application.ActiveSheet.DisplayPageBreaks = displayPageBreaks;
                }
                // The calculation mode is restored last, after events and screen updating are back
                // on.
                ExcelCalculationUtility.SetCalculation(application, initialCalculationMode);
            }
        }

        public static async Task<bool> TryExecuteWithoutScreenUpdates(this _Application application, Action action,
            TimeSpan timeout)
        {
            return await TryExecuteWithoutScreenUpdates(application, action,
                timeout, null, null).ConfigureAwait(false);
        }

        public static async Task<bool> TryExecuteWithoutScreenUpdates(this _Application application, Action action,
            TimeSpan timeout, IProgress<ProgressStatus> progressProvider, string waitMessage)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            if (action == null) throw new ArgumentNullException(nameof(action));
            bool success = false;

            // The current settings are read through the retrying TryGet so they can be put back
            // afterwards. Any one of these reads can throw ExcelTimeoutException before the try
            // block starts, and in that case nothing has been changed yet.
            var screenUpdating = await application.TryGet(() => application.ScreenUpdating, timeout, progressProvider,
                waitMessage).ConfigureAwait(false);
            var enableEvents = await application.TryGet(() => application.EnableEvents, timeout, progressProvider,
                waitMessage).ConfigureAwait(false);
            // Read once without retrying. The page-break setting is only read and restored when a
            // sheet was active at the start, because there is no sheet to apply it to otherwise.
            bool hasActiveSheet = application.ActiveSheet != null;
            var displayPageBreaks = hasActiveSheet
                ? await application.TryGet(() => (bool)application.ActiveSheet.DisplayPageBreaks,
                    timeout, progressProvider, waitMessage).ConfigureAwait(false)
                : false;

            var initialCalculationMode = await application.TryGet(() => application.Calculation, timeout, progressProvider,
                waitMessage).ConfigureAwait(false);

            // Each change is applied with its own retry and timeout, so each step may wait again
            // while Excel is busy.
            try
            {
                await application.TryExecute(() => application.ScreenUpdating = false,
                    timeout, progressProvider, waitMessage).ConfigureAwait(false);

                await application.TryExecute(() => application.EnableEvents = false,
                    timeout, progressProvider, waitMessage).ConfigureAwait(false);

                if (hasActiveSheet)
                {
                    await application.TryExecute(() => application.ActiveSheet.DisplayPageBreaks = false,
                        timeout, progressProvider, waitMessage).ConfigureAwait(false);
                }

                await application.TryExecute(() =>
                        ExcelCalculationUtility.SetCalculation(application, XlCalculation.xlCalculationManual),
                    timeout, progressProvider, waitMessage).ConfigureAwait(false);

                await application.TryExecute(() => action(),
                    timeout, progressProvider, waitMessage).ConfigureAwait(false);

                // Set only after the action has run. If a step times out or throws, the exception
                // leaves the method, so false is never actually returned.
                success = true;
            }
            finally
            {
                // The finally block restores the saved settings even when the action fails. If one
                // of these restores throws, for example on timeout, the settings after it are not
                // put back.
                await application.TryExecute(() => application.ScreenUpdating = screenUpdating,
                    timeout, progressProvider, waitMessage)
                    .ConfigureAwait(false);

                await application.TryExecute(() => application.EnableEvents = enableEvents,
                    timeout, progressProvider, waitMessage)
                    .ConfigureAwait(false);

                if (hasActiveSheet)
                {
                    await application.TryExecute(() => application.ActiveSheet.DisplayPageBreaks = displayPageBreaks,
                        timeout, progressProvider, waitMessage).ConfigureAwait(false);
                }

                await application.TryExecute(() =>
                        ExcelCalculationUtility.SetCalculation(application, initialCalculationMode),
                    timeout, progressProvider, waitMessage).ConfigureAwait(false);
            }

            return success;
        }

        public static async Task TryExecute(this _Application application, Action action, TimeSpan timeout,
            IProgress<ProgressStatus> progressProvider, string waitMessage)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            if (action == null) throw new ArgumentNullException(nameof(action));
            // The timeout is checked before each attempt, so a timeout of zero or less throws
            // ExcelTimeoutException without running the action once. With a 1 second timeout and
            // 200 ms between attempts, there are about five attempts.
            var startTime = DateTime.Now;

            do
            {
                if ((DateTime.Now - startTime) >= timeout)
                {
                    throw new ExcelTimeoutException();
                }

                var success = application.TryExecute(action);

                if (success)
                {
                    break;
                }

                // Progress is reported only after a failed attempt, and only when both a provider
                // and a non-empty message are given, so callers can leave out the status text.
                if (progressProvider != null && !string.IsNullOrEmpty(waitMessage))
                {
                    progressProvider.Report(new ProgressStatus(waitMessage));
                }

                // Waits between attempts with Task.Delay rather than blocking, so the calling
                // thread stays free while Excel is busy. Because of ConfigureAwait(false), later
                // attempts may run on a thread-pool thread rather than the caller's thread.
                await Task.Delay(WaitTimeBetweenAttemptsToUpdateExcelInMilliseconds).ConfigureAwait(false);
            } while (true);
        }

        public static bool TryExecute(this _Application application, Action action)
        {
            // Checks Ready and edit mode before running the action because Excel rejects
            // object-model calls while it is busy or a cell is being edited. Returning false here
            // lets the async overload wait and try again instead of failing.
            if (application == null) throw new ArgumentNullException(nameof(application));
            if (action == null) throw new ArgumentNullException(nameof(action));

            try
            {
                if (!application.Ready)
                {
                    Logger.WriteVerbose("Excel application is busy. Its object model can't be updated.");
                    return false;
                }

                if (application.IsInEditMode())
                {
                    Logger.WriteVerbose("Excel application is currently in edit mode. Its object model can't be updated.");
                    return false;
                }

                action();
                return true;
            }
            catch (System.Runtime.InteropServices.COMException comex) when (comex.ErrorCode == ExcelConstants.ApplicationIsBusy1 ||
                                                                            comex.ErrorCode == ExcelConstants.ApplicationIsBusy2 ||
                                                                            comex.ErrorCode == ExcelConstants.ErrorHResult)
            {
                Logger.WriteVerbose("Excel application is busy. Its object model couldn't be updated." + comex.ToString());
                return false;
            }
        }

        public static async Task<TOut> TryGet<TOut>(this _Application application, Func<TOut> func, TimeSpan timeout)
        {
            return await application.TryGet(func, timeout, null, null).ConfigureAwait(false);
        }

        public static async Task<TOut> TryGet<TOut>(this _Application application, Func<TOut> func, TimeSpan timeout,
            IProgress<ProgressStatus> progressProvider, string waitMessage)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            if (func == null) throw new ArgumentNullException(nameof(func));

            // If func returns successfully, its result is returned even when it is the default
            // value. A timeout throws instead of returning res, so a default value never stands
            // for "timed out".
            TOut res = default(TOut);
            var startTime = DateTime.Now;

            do
            {
                if ((DateTime.Now - startTime) >= timeout)
                {
                    throw new ExcelTimeoutException();
                }

                bool success = false;

                try
                {
                    // The checks and the catch below follow the same rules as the synchronous
                    // TryExecute, so reads and writes are seen as busy under the same conditions.
                    if (!application.Ready)
                    {
                        Logger.WriteVerbose("Excel application is busy. Its object model can't be updated.");
                    }
                    else if (application.IsInEditMode())
                    {
                        Logger.WriteVerbose(
                            "Excel application is currently in edit mode. Its object model can't be updated.");
                    }
                    else
                    {
                        res = func();
                        success = true;
                    }
                }
                catch (System.Runtime.InteropServices.COMException comex) when (comex.ErrorCode == ExcelConstants.ApplicationIsBusy1 ||
                                                                                comex.ErrorCode == ExcelConstants.ApplicationIsBusy2 ||
                                                                                comex.ErrorCode == ExcelConstants.ErrorHResult)
                {
                    Logger.WriteVerbose("Excel application is busy. Its object model couldn't be queried." + comex.ToString());
                }

                if (success)
                {
                    break;
                }

                if (progressProvider != null && !string.IsNullOrEmpty(waitMessage))
                {
                    progressProvider.Report(new ProgressStatus(waitMessage));
                }

                await Task.Delay(WaitTimeBetweenAttemptsToUpdateExcelInMilliseconds).ConfigureAwait(false);
            } while (true);

            return res;
        }

        /// <summary>
        /// Returns <code>true</code> if the Excel application is in any of its edit modes (I.e. editing a number or formula); otherwise, <code>false</code>.
        /// </summary>
        /// <param name="application">The <see cref="_Application"/> being tested.</param>
        /// <returns><code>true</code> if Excel is in any of its edit modes; otherwise, <code>false</code>.</returns>
        public static bool IsInEditMode(this _Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            // Edit mode is detected from whether the Cut control on the worksheet menu bar is
            // enabled. If that control is not found, the method returns false and the application
            // counts as not editing.
            var editCutCopyControl = application.CommandBars["Worksheet Menu Bar"].FindControl(Type: 1, Id: 18, Recursive: true);
            return editCutCopyControl != null && !editCutCopyControl.Enabled;
        }

        /// <summary>
        /// Gets the handle of the workbook's window (Excel gives each workbook its own window).
        /// </summary>
        /// <param name="workbook">The <see cref="Workbook"/> being queried.</param>
        /// <returns>The window handle; otherwise, <c>null</c> if the workbook has no window.</returns>
        public static int? GetWindowHandle(this Workbook workbook)
        {
            if (workbook == null) throw new ArgumentNullException(nameof(workbook));

            return workbook.Windows.Count > 0 ? workbook.Windows[1].Hwnd : (int?)null;
        }

        /// <summary>
        /// Gets the specified workbook from the collection of open workbooks.
        /// </summary>
        /// <param name="application">The <see cref="_Application"/> being queried.</param>
        /// <param name="fullName">The name of the file being matched.</param>
        /// <returns>The <see cref="Workbook"/> object that represents the specified file; otherwise, <c>null</c>.</returns>
        public static Workbook GetWorkbook(this _Application application, string fullName)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            // Matches the full path without regard to case. SingleOrDefault throws if more than
            // one open workbook matches, and a null fullName matches nothing.
            return application.Workbooks.Cast<Workbook>().SingleOrDefault(w =>
                w.FullName.Equals(fullName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
