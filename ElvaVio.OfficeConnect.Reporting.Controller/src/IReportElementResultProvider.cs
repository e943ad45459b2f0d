using System.Collections.Generic;

using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Controller
{
    public interface IReportElementResultProvider
    {
        /// <summary>
        /// Default element for each type, used when no criteria supply one.
        /// </summary>
        IEnumerable<ReportElement> Defaults { get; }
        IEnumerable<ReportElement> RestrictedRootElements { get; }

        /// <summary>
        /// List of <see cref="Reporting.DataAdapter.ReportElementType"/> types which cannot be
        /// placed in the sheet contexts, e.g. on drivers sheets.
        /// </summary>
        IEnumerable<ReportElementType> RestrictedTypes { get; }

        /// <summary>
        /// List of <see cref="Reporting.DataAdapter.ReportElementType"/> types which cannot span more than
        /// coordinate when entered in sheet contexts, e.g. on reports sheets
        /// </summary>
        IEnumerable<ReportElementType> SingleElementPerCoordinateTypes { get; }
        /// <summary>
        /// The hierarchy from which nodes and types are resolved.
        /// </summary>
        HierarchyResult HierarchyResult { get; }
        ReportElementNode GetNode(EntityIdentity identity);
        /// <summary>
        /// Maps a type to the type actually used to resolve it.
        /// </summary>
        ReportElementType GetResolvedElementType(ReportElementType type);
        /// <summary>
        /// Elements that must not be placed for a restricted type.
        /// </summary>
        IEnumerable<ReportElement> GetRestrictedElements(ReportElementType elementType);
        bool IsTypeRestricted(ReportElementType elementType);
        bool IsSingleElementPerCoordinateType(ReportElementType elementType);

        /// <summary>
        /// If the given element type is a SingleElementPerCoordinateType, returns
        /// all of the elements for that type from the result's element type mapping
        /// </summary>
        /// <param name="elementType"></param>
        /// <returns></returns>
        IEnumerable<ReportElement> GetSingleElementPerCoordinateTypeElements(ReportElementType elementType);
    }
}
