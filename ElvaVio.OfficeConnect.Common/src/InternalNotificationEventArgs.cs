using System;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// Carries the kind of internal notification, fixed at construction.
    /// </summary>
    public class InternalNotificationEventArgs : EventArgs
    {
        public InternalNotificationEventArgs(NotificationType notificationType)
        {
            NotificationType = notificationType;
        }

        public NotificationType NotificationType { get; }
    }
}
