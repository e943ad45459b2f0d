using System;
using System.Collections.Generic;
using System.Linq;

using ElvaVio.OfficeConnect.Reporting.DocumentModel;

using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Ensures Criteria is updated for ReportElement types that are SingleElementPerCoordinate.
    /// </summary>
    public class SingleElementPerCoordinateCriteriaTypeUpdater : ICriteriaUpdater
    {
        private readonly IReportElementResultProvider reportElementResultProvider;
        private readonly DataInstance dataInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleElementPerCoordinateCriteriaTypeUpdater"/> class.
        /// </summary>
        /// <param name="reportElementResultProvider">ReportElementResult provider.</param>
        /// <param name="dataInstance">The data instance for which criteria elements are being updated.</param>
        public SingleElementPerCoordinateCriteriaTypeUpdater(DataInstance dataInstance, IReportElementResultProvider reportElementResultProvider)
        {
            if (reportElementResultProvider == null)
            {
                throw new ArgumentNullException(nameof(reportElementResultProvider));
            }
            if (dataInstance == null)
            {
                throw new ArgumentNullException(nameof(dataInstance));
            }

            this.reportElementResultProvider = reportElementResultProvider;
            this.dataInstance = dataInstance;
        }

        /// <summary>
        /// Gets a CriteriaOperationHelperInfo.
        /// </summary>
        /// <param name="options"> The options used when retrieving the operation helper info.</param>
        /// <param name="criteria">The criteria used to make the helper info.</param>
        public CriteriaOperationInfo GetOperationInfo(CriteriaProviderOptions options, ReportCriteria criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }

            var typesWithMultipleElements = new HashSet<ReportElementType>();

            // If SessionElements are not retrieved, the method will not have any type to check.
            // So consider this is a bad case.
            if (this.reportElementResultProvider.SingleElementPerCoordinateTypes.Any())
            {
                var elementIdentities = criteria.GetElementIdentities(this.dataInstance);

                foreach (var elementIdentity in elementIdentities)
                {
                    if (this.reportElementResultProvider.IsSingleElementPerCoordinateType(elementIdentity.ElementType))
                    {
                        // The set removes duplicates, so a type named by several identities
                        // appears once.
                        typesWithMultipleElements.Add(elementIdentity.ElementType);
                    }
                }
            }

            // If there are no multi-element dimensions, set IsOperationNeeded = false
            if (typesWithMultipleElements.Count > 0)
            {
                return new TypeElementOperationInfo(true, typesWithMultipleElements);
            }

            return new TypeElementOperationInfo(false);
        }

        /// <summary>
        /// Resolves multi-element dimensions to the first element of each dimension.
        /// </summary>
        /// <param name="criteria">The criteria to be affected.</param>
        /// <param name="helperInfo">Info on how to update the criteria.</param>
        /// <exception cref="ArgumentNullException">
        /// Argument Null Exception when criteria is null
        /// Argument Null Exception when helperInfo is null.
        /// </exception>
        /// <exception cref="ArgumentException">Argument Exception when helperInfo is not the correct type.</exception>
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

            // Only the info produced by GetOperationInfo on this updater type is accepted.
            if (!(helperInfo is TypeElementOperationInfo typeElementInfo))
            {
                throw new ArgumentException($"This argument should be of type {nameof(TypeElementOperationInfo)}", nameof(helperInfo));
            }

            // Criteria with no element set for this instance are left untouched.
            var set = criteria.GetElementSet(this.dataInstance);

            // no set exists currently
            if (set == null)
            {
                return;
            }

            // sets the dimension
            foreach (var type in typeElementInfo.ElementTypes)
            {
                // Each listed type is replaced by the provider's elements for that type, one call
                // per type, in set order.
                set.ReplaceElementsOfSameType(this.reportElementResultProvider.GetSingleElementPerCoordinateTypeElements(type).Select(x => x.Id));
            }
        }
    }
}
