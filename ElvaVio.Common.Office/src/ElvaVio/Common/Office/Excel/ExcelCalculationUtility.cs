using System;
using System.Threading;
using Microsoft.Office.Interop.Excel;

namespace ElvaVio.Common.Office.Excel
{
    /// <summary>
    /// Changes Excel's calculation mode. Excel recalculates, and raises its Calculate events, when
    /// the mode changes; IsCalculationChanging tells event handlers that such a recalculation is
    /// not caused by a change in the workbook.
    /// </summary>
    public static class ExcelCalculationUtility
    {
        private static int changeDepth;

        /// <summary>
        /// True while SetCalculation is changing the calculation mode.
        /// </summary>
        public static bool IsCalculationChanging => Volatile.Read(ref changeDepth) > 0;

        public static void SetCalculation(_Application application, XlCalculation calculation)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));

            // Excel may raise the Calculate events on its own thread, so the flag is shared by all
            // threads.
            Interlocked.Increment(ref changeDepth);
            try
            {
                application.Calculation = calculation;
            }
            finally
            {
                Interlocked.Decrement(ref changeDepth);
            }
        }
    }
}
