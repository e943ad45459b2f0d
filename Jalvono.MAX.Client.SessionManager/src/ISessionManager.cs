/*
 * Exposes the user of the current session as a read-only value.
 */
using Jalvono.MAX.Common.Data.Security;

namespace Jalvono.MAX.Client.SessionManager
{ 
	public interface ISessionManager
	{
        /// <summary>
        /// SessionMgr sets this once, from the OS user name and fixed roles.
        /// </summary>
        User CurrentUser { get; }
    }
}
