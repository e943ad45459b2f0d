using ElvaVio.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    /// <summary>
    /// A provider to supply <see cref="ReportElement"/> and element type data
    /// to controllers.
    /// </summary>
    public class ReportElementResultProvider : IReportElementResultProvider
    {
        private readonly Lazy<ReportElementResult> elementResults;

        /// <summary>
        /// Creates a new <see cref="ReportElementResultProvider"/> populated with cached report element data.
        /// </summary>
        /// <param name="session">The data session to retrieve element data for.</param>
        public ReportElementResultProvider(DataSession session)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            // Use a Lazy object and only trigger retrieval of cached results when this provider is accessed for the
            // first time. This is to avoid unnecessarily copying the cache later when this type isn't even being used.
            elementResults = new Lazy<ReportElementResult>(
                () => session.GetElements(GetElementsOption.CachedOnly));
        }

        /// <summary>
        /// Creates a new <see cref="ReportElementResultProvider"/> populated with supplied hierarchy data.
        /// </summary>
        /// <param name="elementResult">The data to use to populate the collection.</param>
        public ReportElementResultProvider(ReportElementResult elementResult)
        {
            if (elementResult == null)
            {
                throw new ArgumentNullException(nameof(elementResult));
            }

            // Wrapping the supplied result in Lazy lets both constructors share one access path;
            // the value is already available, so nothing is fetched.
            elementResults = new Lazy<ReportElementResult>(
                () => elementResult);
        }

        /// <summary>
        /// The report elements which doesn't have a restricted parent element.
        /// The "Default" report element is excluded.
        /// </summary>
        public IEnumerable<ReportElement> Defaults => elementResults.Value?.Defaults
            ?? Enumerable.Empty<ReportElement>();

        /// <summary>
        /// The report element siblings at the top of the hierarchy restricted for
        /// the current user.
        /// </summary>
        public IEnumerable<ReportElement> RestrictedRootElements
            => elementResults.Value?.RestrictedRootElements;

        /// <summary>
        /// The report element types that are restricted.
        /// </summary>
        public IEnumerable<ReportElementType> RestrictedTypes => elementResults.Value?.RestrictedTypes;

        /// <summary>
        /// The report element types in which only one element exists in a coordinate.
        /// </summary>
        public IEnumerable<ReportElementType> SingleElementPerCoordinateTypes =>
            elementResults.Value?.SingeElementPerCoordinateTypes;

        /// <summary>
        /// The element hierarchy for the data instance.
        /// </summary>
        public HierarchyResult HierarchyResult => elementResults.Value?.HierarchyResult;

        /// <summary>
        /// Gets the <see cref="ReportElementNode"/> by the <paramref name="identity"/>.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns>The <see cref="ReportElementNode"/> instance or null if not found.</returns>
        public ReportElementNode GetNode(EntityIdentity identity)
            => elementResults.Value?.GetElementNode(identity);

        /// <summary>
        /// Gets the <see cref="ReportElementType" /> based on the <paramref name="type" /> or its
        /// surrogate if there is one.
        /// </summary>
        /// <param name="type">The <see cref="ReportElementType" />.</param>
        /// <returns>
        /// The <see cref="ReportElementType" />, which might be based on a surrogate.
        /// </returns>
        public ReportElementType GetResolvedElementType(ReportElementType type)
            => elementResults.Value?.GetResolvedElementType(type);

        /// <summary>
        /// Retrieves the <see cref="ReportElement" /> instances belonging to the subtree
        /// defined by the supplied element type to use as a restriction for a report item.
        /// </summary>
        /// <param name="elementType">The element type defining a subtree to be used as a
        /// restriction.</param>
        /// <returns>The set of <see cref="ReportElement" />s defining the restricted set.</returns>
        public IEnumerable<ReportElement> GetRestrictedElements(ReportElementType elementType)
            => elementResults.Value?.GetRestrictedElements(elementType);

        /// <summary>
        /// Retrieves the <see cref="ReportElement" /> instances belonging to the subtree
        /// defined by the supplied element type to use as a restriction for a
        /// <see cref="ReportValueRequest"/>.
        /// </summary>
        /// <param name="elementType">The element type defining a subtree to be used as a
        /// restriction.</param>
        /// <returns>The set of <see cref="ReportElement" />s defining the restricted set.</returns>
        public IEnumerable<ReportElement> GetSingleElementPerCoordinateTypeElements(
            ReportElementType elementType)
            => elementResults.Value?.GetSingleElementPerCoordinateTypeElements(elementType);

        /// <summary>
        /// Determines whether the <paramref name="elementType"/> is restricted.
        /// </summary>
        /// <param name="elementType">The type of the element.</param>
        /// <returns>True if the element type is restricted; otherwise, false.</returns>
        public bool IsTypeRestricted(ReportElementType elementType)
            => elementResults.Value?.IsTypeRestricted(elementType) ?? false;

        /// <summary>
        /// Determines whether the <paramref name="elementType"/> is single element type.
        /// </summary>
        /// <param name="elementType">The type of the element.</param>
        /// <returns>True if the element type is single element type; otherwise, false.</returns>
        public bool IsSingleElementPerCoordinateType(ReportElementType elementType)
            => elementResults.Value?.IsSingleElementPerCoordinateType(elementType) ?? false;
    }
}
