using System;
using Jalvono.MAX.Common.Data.Security;

namespace Jalvono.MAX.Client.SessionManager
{
    public class SessionMgr : ISessionManager
    {
        /// <summary>
        /// Returns the current user.  Since there is no security manager, these
        /// hard coded users must suffice.
        /// </summary>
        /// <returns>The current user object.</returns>
        public User CurrentUser
        {
            get;
            private set;
        }
        /// <summary>
        /// Built once when the type initializes, so every caller sees the same user.
        /// </summary>
        private static readonly SessionMgr theMgr = new SessionMgr();

        /// <summary>
        /// Accessor to the single manager instance.
        /// </summary>
        public static ISessionManager TheMgr
        {
            get { return theMgr; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        private SessionMgr()
        {
            // Every user of this session gets all five roles, because no security store is
            // consulted to narrow them.
            string[] roles = { "Content Author", "Editor", "CrossTag Designer", "Administrator", "Adaptive Builder" };
            // The identifier is new for each process, so it is never stable across runs. The login
            // name fills both name arguments.
            CurrentUser = new User(Guid.NewGuid(), Environment.UserName, Environment.UserName, roles);
        }
    }
}
