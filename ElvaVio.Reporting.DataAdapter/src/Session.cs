/*
 * Tracks idle time for a session: Start stamps LastActive in UTC, and Reset refreshes it unless
 * the timeout, sixty minutes by default, has already passed.
 */
using System;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter
{
    internal class Session
    {
        public TimeSpan Timeout
        {
            get { return this.timeout; }
            set { this.timeout = value; }
        }

        public DateTime LastActive { get; set; }

        private TimeSpan timeout = TimeSpan.FromMinutes(60);

        public Session()
        {
        }

        public Session(TimeSpan timeout)
        {
            this.timeout = timeout;
        }

        public void Start()
        {
            this.LastActive = DateTime.UtcNow;
            Logger.WriteVerbose("Session started: Timeout: {0}", this.timeout);
        }

        public void Reset()
        {
            // Checks for expiry before refreshing, so Reset throws rather than extending a session
            // that has already expired.
            if (this.HasSessionTimedOut())
            {
                throw new SessionTimeoutException();
            }

            this.LastActive = DateTime.UtcNow;
        }

        public bool HasSessionTimedOut()
        {
            // ToUniversalTime treats an Unspecified LastActive as local time.
            return this.HasSessionTimedOut(this.LastActive.ToUniversalTime());
        }

        public bool HasSessionTimedOut(DateTime lastActive)
        {
            // The comparison is strict: with the sixty-minute default, exactly sixty idle minutes
            // has not yet timed out.
            return (DateTime.UtcNow.Subtract(lastActive) > this.Timeout);
        }
    }
}
