/*
 * Carries the login state reported by ApplicationSession's AuthenticationStatusChanged event.
 */
using System;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public class AuthenticationStatusChangedEventArgs : EventArgs
    {
        public bool IsLoggedIn { get; }

        public AuthenticationStatusChangedEventArgs(bool isLoggedIn)
        {
            IsLoggedIn = isLoggedIn;
        }
    }
}
