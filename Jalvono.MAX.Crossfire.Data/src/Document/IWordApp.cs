/*
 * Declares the operations for Excel-linked content and review filtering. Every link member takes a
 * DocumentContainerIdentity and an INoteTagger. In the filter group, BuildPredefinedReviewFilter
 * yields the FilterParameterPackage that RunReviewFilter takes as input.
 */
using Jalvono.MAX.Client.DocumentInterface;
using Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces;
using Jalvono.MAX.Common.DataModel;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;
using System.Collections.Generic;
using Jalvono.MAX.Common.Utilities;
using Jalvono.MAX.Crossfire.Data.Interfaces;
using System.Windows.Forms;

using ElvaVio.OfficeConnect.Reporting.Clients;

namespace Jalvono.MAX.Crossfire.Data.Document
{
    public interface IWordApp
    {
        void InitiateNewExcelLink(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger);
        void OpenLinkedItemForCurrentSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger);
        void UpdateLinkedItemForCurrentSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger);
        void ManageLinkedItemForCurrentSelection(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger);
        /// <summary>
        /// This is the only link member that returns a value; the other selection-based link calls
        /// return nothing.
        /// </summary>
        bool IsCurrentSelectionExcelLinkedTable(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger);

        void UpdateLinks(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger, UpdateLinkOptions value);
        void ShowLinkManager(DocumentContainerIdentity documentContainerId, INoteTagger noteTagger);

        // --- Filter
        FilterParameterPackage BuildPredefinedReviewFilter(PredefinedFilterType filterType);
        /// <summary>
        /// Takes a FilterParameterPackage, such as one from BuildPredefinedReviewFilter, and
        /// returns the matching regions as IRegionKey values.
        /// </summary>
        IEnumerable<IRegionKey> RunReviewFilter(DocumentContainerIdentity documentContainerId, FilterParameterPackage filterParameters);
        /// <summary>
        /// Unlike the other filter members, this one takes no container identity, so its signature
        /// does not tie the cleared definition to one document.
        /// </summary>
        void ClearReviewFilterDefinition();
        void RefreshReviewFilter(DocumentContainerIdentity documentContainerId);
    }
}
