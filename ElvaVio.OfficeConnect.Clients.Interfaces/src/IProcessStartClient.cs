/*
 * Declares one operation that starts a process for a given Uri.
 */
using System;

namespace ElvaVio.OfficeConnect.Clients.Interfaces
{
    public interface IProcessStartClient
    {
        void Start(Uri uri);
    }
}
