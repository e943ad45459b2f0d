using System;

namespace ElvaVio.OfficeConnect.Locations
{
    /// <summary>
    /// Raised by a location manager when locations may have moved or gone; the manager's own
    /// subclass tells where.
    /// </summary>
    public class LocationsChangedEventArgs : EventArgs
    {
    }
}
