/*
 * Wraps a set of entity identities as a value that equals any other set with the same members,
 * whatever their order or duplicates, so it can serve as a dictionary key. Equality uses set
 * comparison, and the hash is computed once on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    internal class IdentitySet : IEquatable<IdentitySet>
    {
        private readonly HashSet<EntityIdentity> identities;
        private readonly Lazy<int> hashCode;
        public IEnumerable<EntityIdentity> Identities => identities;

        public IdentitySet(IEnumerable<EntityIdentity> identities)
        {
            this.identities = new HashSet<EntityIdentity>(identities);

            // Member hashes are sorted before combining, so the same members in any enumeration
            // order give the same hash, matching the order-free SetEquals.
            hashCode = new Lazy<int>(() =>
                GeneralUtility.CombineHashCodes(
                    this.identities.Select(i => i.GetHashCode()).OrderBy(i => i)), false);
        }

        public bool Equals(IdentitySet other) =>
            other != null && identities.SetEquals(other.identities);

        public override bool Equals(object obj) =>
            obj is IdentitySet other && Equals(other);

        public override int GetHashCode() => hashCode.Value;

        public static bool operator ==(IdentitySet left, IdentitySet right) =>
            left is null ? right is null : left.Equals(right);

        public static bool operator !=(IdentitySet left, IdentitySet right) =>
            !(left == right);
    }
}
