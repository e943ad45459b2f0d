using System;
using System.Linq;
using System.Collections.Generic;
using ElvaVio.Reporting.DataAdapter;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// Represents information provided by <see cref="RestrictedTypeElementCriteriaUpdater.GetOperationInfo"/>
    /// for applying type restrictions to criteria.
    /// </summary>
    internal class TypeElementOperationInfo : CriteriaOperationInfo
    {
        /// <summary>
        /// Restricted element types
        /// </summary>
        public IEnumerable<ReportElementType> ElementTypes
        {
            // Holds the reference passed in, so a set built by the caller is not copied; changing
            // it afterwards changes what UpdateCriteria replaces.
            get;
        }


        /// <summary>
        /// Initializes the instance with the given values
        /// </summary>
        /// <param name="isOperationRequired">Whether operation is required</param>
        /// <param name="elementTypes">Restricted hierarchy types</param>
        /// <exception cref="ArgumentNullException"><paramref name="elementTypes"/></exception>
        public TypeElementOperationInfo(bool isOperationRequired, IEnumerable<ReportElementType> elementTypes)
            : base(isOperationRequired, isOperationRequired)
        {
            // A null list is rejected so UpdateCriteria can enumerate ElementTypes without a null
            // check.
            ElementTypes = elementTypes ?? throw new ArgumentNullException(nameof(elementTypes));
        }

        /// <summary>
        /// Initializes the instance with the given value and no element types
        /// </summary>
        /// <param name="isOperationRequired">Whether operation is required</param>
        public TypeElementOperationInfo(bool isOperationRequired)
            : this(isOperationRequired, Enumerable.Empty<ReportElementType>())
        {
        }
    }
}
