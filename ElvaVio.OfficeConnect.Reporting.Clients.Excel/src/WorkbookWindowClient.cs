/*
 * Reports ids for Excel windows through the wrapped application: the active window's id, one id
 * per open window, and the raw active window object. Every id comes from GetWindowId, which picks
 * its rule by the installed Excel version. A missing Excel or Excel 2007 or 2010 throws, 2013
 * yields a fixed 1, and later versions use the window handle.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Provides the workbook window ids and the active window for further usage.
    /// </summary>
    public class WorkbookWindowClient : IWorkbookWindowClient
    {
        private readonly Excel.Application application;

        public int ActiveWorkbookId
        {
            get { return GetWindowId(this.application.ActiveWindow); }
        }

        public IEnumerable<int> WorkbookIds
        {
            get
            {
                // The sequence is lazy, so the windows are read and the version checked only when
                // a caller enumerates it, once per window.
                foreach (Excel.Window window in this.application.Windows)
                {
                    yield return WorkbookWindowClient.GetWindowId(window);
                }
            }
        }

        
        public WorkbookWindowClient(Excel.Application application) 
        { this.application = application ?? throw new ArgumentNullException("application"); }

        public object ActiveWindow
        {
            get { return this.application.ActiveWindow; }
        }

        private static int GetWindowId(Excel.Window window)
        {
            switch (OfficeHelper.GetApplicationVersion(OfficeAppType.Excel))
            {
                case OfficeVersion.NotInstalled:
                    throw new InvalidOperationException(@"There is no detected Office version.");

                case OfficeVersion.Office2007:
                case OfficeVersion.Office2010:
                    throw new InvalidOperationException(@"This is an unsupported version of Office.");

                case OfficeVersion.Office2013:
                    // Every window, even a null one, gets the same id here, so under 2013 all ids
                    // from WorkbookIds are equal.
                    return 1;

                default:
                    if (window == null)
                        throw new InvalidOperationException("The active window shouldn't be null when we check for this id");

                    return window.Hwnd;
            }
        }
    }
}
