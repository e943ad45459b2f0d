/*
 * Holds the identities of a single report element type, each mapped to its info object. It keeps
 * running counts of enabled and injected entries, so HasEnabledIdentites and HasInjectedIdentites
 * answer without scanning the dictionary. Add, Remove and EnableElementIdentity update these
 * counters together with the dictionary. Every identity added must carry the set's element type.
 * DeepClone builds a separate set with new info objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <see cref="ReportElementIdentityInfo"/>
    /// <summary>
    /// Maintains the element identities grouped by their element types.
    /// </summary>
    internal class TypeElementSet : IEnumerable<KeyValuePair<ReportElementIdentity, ReportElementIdentityInfo>>,
        IDeepCloneable<TypeElementSet>
    {
        public int Count => elementIdentities.Count;

        /// <summary>
        /// The dictionary is keyed by identity, so an identity appears at most once; adding an
        /// equal identity a second time throws from Dictionary.Add.
        /// </summary>
        private readonly IDictionary<ReportElementIdentity, ReportElementIdentityInfo> elementIdentities = new Dictionary<ReportElementIdentity, ReportElementIdentityInfo>();

        public bool HasEnabledIdentites => enabledIdentitesCount > 0;

        public bool HasInjectedIdentites => injectedIdentitesCount > 0;

        /// <summary>
        /// These cached counts stay correct only if Enabled is changed through
        /// EnableElementIdentity rather than directly on an info object held elsewhere.
        /// </summary>
        private int enabledIdentitesCount = 0;
        private int injectedIdentitesCount = 0;

        public ReportElementType ElementType { get; }

        /// <see cref="IDictionary{TKey,TValue}.TryGetValue"/>
        public bool TryGetValue(ReportElementIdentity key, out ReportElementIdentityInfo value)
        {
            return elementIdentities.TryGetValue(key, out value);
        }

        public TypeElementSet(ReportElementType elementType)
        {
            if (elementType == null)
            {
                throw new ArgumentNullException(nameof(elementType));
            }

            ElementType = elementType;
        }

        /// <summary>
        /// This constructor chains to the public one first, so the element type is null-checked
        /// before the dictionary is. It then adds each entry through Add, so every entry passes the
        /// type check and is counted.
        /// </summary>
        internal TypeElementSet(ReportElementType elementType, IDictionary<ReportElementIdentity, ReportElementIdentityInfo> elementIdentities)
            : this(elementType)
        {
            if (elementIdentities == null)
            {
                throw new ArgumentNullException(nameof(elementIdentities));
            }

            foreach (var identity in elementIdentities)
            {
                Add(identity.Key, identity.Value);
            }
        }

        /// <summary>
        /// Adds an element identity to the collection
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Thrown when the element's type doesn't match the collection element type
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// Thrown when elementIdentity argument is null
        /// </exception>
        public void Add(ReportElementIdentity elementIdentity, ReportElementIdentityInfo elementInfo)
        {
            if (elementIdentity == null)
            {
                throw new ArgumentNullException(nameof(elementIdentity));
            }

            if (elementInfo == null)
            {
                throw new ArgumentNullException(nameof(elementInfo));
            }

            // Identities of any other element type are rejected, so every entry shares
            // ElementType.
            if (!ElementType.Equals(elementIdentity.ElementType))
            {
                throw new System.InvalidOperationException("The element's type doesn't match the collection's element type");
            }

            // Dictionary.Add runs before the counters change, so a duplicate key throws and leaves
            // the counts as they were.
            elementIdentities.Add(elementIdentity, elementInfo);
            if (elementInfo.Enabled)
            {
                enabledIdentitesCount++;
            }

            if (elementInfo.Injected)
            {
                injectedIdentitesCount++;
            }
        }

        /// <summary>
        /// Removes an element identity from the collection
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// Thrown when elementIdentity argument is null
        /// </exception>
        public bool Remove(ReportElementIdentity elementIdentity)
        {
            if (elementIdentity == null)
            {
                throw new ArgumentNullException(nameof(elementIdentity));
            }

            ReportElementIdentityInfo value;
            if (!elementIdentities.TryGetValue(elementIdentity, out value))
            {
                return false;
            }

            // The info's flags are read before the entry is removed, so the decrements match what
            // Add counted. For example, an entry that is both enabled and injected lowers both
            // counts by one.
            if (value.Enabled)
            {
                enabledIdentitesCount--;
            }

            if (value.Injected)
            {
                injectedIdentitesCount--;
            }

            return elementIdentities.Remove(elementIdentity);
        }

        /// <exception cref="ArgumentNullException">
        /// Thrown when identity argument is null
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Thrown when identity doesn't exist within the collection
        /// </exception>
        public void EnableElementIdentity(ReportElementIdentity identity, bool enable)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            ReportElementIdentityInfo value;
            if (!elementIdentities.TryGetValue(identity, out value))
            {
                throw new ArgumentException("The identity doesn't exist in the collection", nameof(identity));
            }

            // The count changes only on a real transition: enabling an identity that is already
            // enabled, or disabling one that is already disabled, leaves the count as it is. The
            // injected count is never changed here.
            if (value.Enabled && !enable)
            {
                enabledIdentitesCount--;
            }
            else if (!value.Enabled & enable)
            {
                enabledIdentitesCount++;
            }

            // This writes to the stored info object itself, so any code holding a reference to
            // that object sees the new state.
            value.Enabled = enable;
        }

        #region IEnumerable implementation

        public IEnumerator<KeyValuePair<ReportElementIdentity, ReportElementIdentityInfo>> GetEnumerator()
        {
            return elementIdentities.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion


        /// <summary>
        /// Each entry gets a new info object built from its identity and Enabled flag, so enable
        /// changes on the clone do not reach this set's info objects. The clone's counters are
        /// rebuilt through Add.
        /// </summary>
        public TypeElementSet DeepClone()
        {
            var clone = new TypeElementSet(ElementType);
            foreach (var value in elementIdentities)
            {
                clone.Add(value.Key, new ReportElementIdentityInfo(value.Value.Identity, value.Value.Enabled));
            }
            return clone;
        }
    }
}
