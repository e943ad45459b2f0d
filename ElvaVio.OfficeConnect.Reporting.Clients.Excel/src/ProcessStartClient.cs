/*
 * Opens a URI by passing its string form to Process.Start; a null URI throws ArgumentNullException
 * instead.
 */
using System;
using System.Diagnostics;
using ElvaVio.OfficeConnect.Clients.Interfaces;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
    public class ProcessStartClient : IProcessStartClient
    {
        public void Start(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            Process.Start(uri.ToString());
        }
    }
}
