using System;
using System.Linq;
using System.Collections.Generic;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Provides updater of type elements in report criteria
    /// with support for the corresponding <see cref="CriteriaProviderOptions"/>
    /// </summary>
    internal class RestrictedTypeElementCriteriaUpdater : ICriteriaUpdater
    {
        /// <summary>
        /// Passed to the criteria to resolve element identities and the element set, so both
        /// methods must use the same instance.
        /// </summary>
        private readonly DataInstance dataInstance;
        private readonly IReportElementResultProvider elementResultProvider;


        /// <summary>
        /// Initializes the instance for the given data instance and report element results provider
        /// </summary>
        /// <param name="dataInstance">Data instance</param>
        /// <param name="elementResultProvider">Interface to provide report element results</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataInstance"/></exception>
        /// <exception cref="ArgumentNullException"><paramref name="elementResultProvider"/></exception>
        public RestrictedTypeElementCriteriaUpdater(DataInstance dataInstance, IReportElementResultProvider elementResultProvider)
        {
            this.dataInstance = dataInstance ?? throw new ArgumentNullException(nameof(dataInstance));
            this.elementResultProvider = elementResultProvider ?? throw new ArgumentNullException(nameof(elementResultProvider));
        }


        /// <summary>
        /// Checks whether report criteria needs updating
        /// and collects all type element identities in case restricted
        /// if operating under the corresponding <see cref="CriteriaProviderOptions"/> 
        /// <see name="CriteriaProviderOptions.SuppressRestrictedTypeElements"/>
        /// </summary>
        /// <param name="options">Report criteria options</param>
        /// <param name="criteria">Report criteria to modify</param>
        /// <returns>
        /// Struct with the corresponding information.
        /// <c>TypeElementOperationInfo.IsOperationRequired</c> is <c>false</c>
        /// in case <c>options</c> does not include the corresponding
        /// <see cref="CriteriaProviderOptions"/> 
        /// <see name="CriteriaProviderOptions.SuppressRestrictedTypeElements"/>
        /// or the criteria have no type elements that are restricted for the current user.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="criteria"/> is null</exception>
        public CriteriaOperationInfo GetOperationInfo(CriteriaProviderOptions options, ReportCriteria criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }

            // Without the SuppressRestrictedTypeElements flag no types are collected, and the
            // criteria are never scanned.
            if ((options & CriteriaProviderOptions.SuppressRestrictedTypeElements) != 0)
            {
                var typeElements = new HashSet<ReportElementType>();

                // Skips walking the criteria identities when the user has no restricted types at
                // all, so the result is then always "not required".
                if (elementResultProvider.RestrictedTypes.Any())
                {
                    foreach (var identity in criteria.GetElementIdentities(dataInstance))
                    {
                        // Only type element identities are checked, so restricted types reached
                        // through other identity kinds are not recorded.
                        if (identity is ITypeElementIdentity
                            && elementResultProvider.IsTypeRestricted(identity.ElementType))
                        {
                            typeElements.Add(identity.ElementType);
                        }
                    }
                }

                // The operation is reported as required only when at least one restricted type
                // occurs in the criteria; an empty set falls through to the "not required" result.
                if (typeElements.Count > 0)
                {
                    return new TypeElementOperationInfo(true, typeElements);
                }
            }

            return new TypeElementOperationInfo(false);
        }

        /// <summary>
        /// Replaces all type element identities in case restricted
        /// with default ones in the given report criteria.
        /// </summary>
        /// <param name="criteria">Report criteria to modify</param>
        /// <param name="helperInfo">Information object returned by <see cref="GetOperationInfo"/> method</param>
        /// <exception cref="ArgumentNullException">One of <paramref name="criteria"/></exception>
        /// <exception cref="ArgumentException"><paramref name="helperInfo"/> is not of type <see cref="TypeElementOperationInfo"/></exception>
        public void UpdateCriteria(ReportCriteria criteria, CriteriaOperationInfo helperInfo)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }
            if (helperInfo == null)
            {
                throw new ArgumentNullException(nameof(helperInfo));
            }

            // Any other CriteriaOperationInfo subtype is rejected, because only this type carries
            // the element types to replace.
            var typeElements = helperInfo as TypeElementOperationInfo;
            if (typeElements == null)
            {
                throw new ArgumentException($"This argument should be of type {nameof(TypeElementOperationInfo)}", nameof(helperInfo));
            }

            // A null element set means there is nothing to replace, so the criteria are left
            // unchanged rather than treated as an error.
            var elementSet = criteria.GetElementSet(dataInstance);
            if (elementSet == null)
            {
                return;
            }

            // Each restricted type found in GetOperationInfo is handled once, since the types were
            // collected into a set; an empty list leaves the criteria untouched.
            foreach (var elementType in typeElements.ElementTypes)
            {
                // replace with default element
                // using cached information provided via GetOperationInfo
                elementSet.ReplaceElementsOfSameType(
                    elementResultProvider.GetRestrictedElements(elementType).Select(e => e.Id));
            }
        }
    }
}
