using System;
using System.Globalization;
using System.Text;
using ElvaVio.Common;
using ElvaVio.Connection;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// The log-on session that the add-ins running on this machine share: the time the session
    /// was last used (for the session time-out) and the credential of the user logged on.
    /// </summary>
    public class SharedSessionService
    {
        /// <summary>
        /// The names of the memory maps that hold the shared session while an add-in runs.
        /// </summary>
        public const string CredentialMapName = "ElvaVio.OfficeConnect.SharedCredential";
        public const string LastActiveMapName = "ElvaVio.OfficeConnect.SharedLastActive";

        private const long CredentialMapSize = 64 * 1024;
        private const long LastActiveMapSize = 64;

        private readonly IDataStore credentialStore;
        private readonly IDataStore lastActiveStore;

        public SharedSessionService(IDataStore credentialStore, IDataStore lastActiveStore)
        {
            this.credentialStore = credentialStore ?? throw new ArgumentNullException(nameof(credentialStore));
            this.lastActiveStore = lastActiveStore ?? throw new ArgumentNullException(nameof(lastActiveStore));
        }

        /// <summary>
        /// The shared credential store: a memory map, so the credential is never written to disk.
        /// </summary>
        public static IDataStore CreateCredentialStore() => new MemoryMappedDataStore(CredentialMapName, CredentialMapSize);

        /// <summary>
        /// The shared store of the time the session was last used.
        /// </summary>
        public static IDataStore CreateLastActiveStore() => new MemoryMappedDataStore(LastActiveMapName, LastActiveMapSize);

        /// <summary>
        /// Gets the time (UTC) any add-in last used the session; <see cref="DateTime.MinValue"/> if none has.
        /// </summary>
        public DateTime LastActive
        {
            get
            {
                var data = lastActiveStore.Restore();
                if (data == null ||
                    !long.TryParse(Encoding.UTF8.GetString(data), NumberStyles.Integer, CultureInfo.InvariantCulture, out long ticks) ||
                    ticks < DateTime.MinValue.Ticks || ticks > DateTime.MaxValue.Ticks)
                {
                    return DateTime.MinValue;
                }

                return new DateTime(ticks, DateTimeKind.Utc);
            }
        }

        /// <summary>
        /// Marks the session as used now.
        /// </summary>
        public void SetLastActive()
        {
            lastActiveStore.Store(Encoding.UTF8.GetBytes(DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Gets the shared credential in its persistent form, or null when none is shared.
        /// </summary>
        public string GetSharedCredential()
        {
            var data = credentialStore.Restore();
            return data == null ? null : Encoding.UTF8.GetString(data);
        }

        public void SetSharedCredential(ICredential credential)
        {
            if (credential == null)
            {
                throw new ArgumentNullException(nameof(credential));
            }

            // Cleared first: the store writes over the old bytes, so a shorter credential would
            // otherwise keep the tail of a longer one stored before it.
            credentialStore.Clear();
            credentialStore.Store(Encoding.UTF8.GetBytes(credential.ToPersistentString()));
        }

        public void ClearSharedCredential()
        {
            credentialStore.Clear();
        }
    }
}
