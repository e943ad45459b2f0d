/*
 * Event data naming a data instance, raised by DataAdapterManager before elements are requested; a
 * null instance is rejected.
 */
using System;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public class DataInstanceEventArgs : EventArgs
    {
        public DataInstance Instance { get; }

        public DataInstanceEventArgs(DataInstance instance)
        {
            Instance = instance ?? throw new ArgumentNullException(nameof(instance));
        }
    }
}
