/*
 * Collects remove and insert requests for report-part content and turns them into one reversible
 * action. Each Remove or Insert call validates its arguments and appends one sub-action per
 * location to the matching list. CreateAction then passes both lists, the document manager and the
 * document to an InsertDeleteReportPartContentAction. Nothing clears the lists, so requests keep
 * accumulating across calls on the same factory.
 */
using System;
using System.Collections.Generic;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.DocumentModel;
using ElvaVio.OfficeConnect.DocumentModel.Managers;
using ElvaVio.OfficeConnect.Locations;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions
{
    public class InsertRemoveReportPartContentActionFactory : ActionFactory
    {
        private readonly DocumentManager documentManager;
        private readonly Document document;

        /// <summary>
        /// Always true, which matches CreateAction returning the reversible action itself.
        /// </summary>
        public override bool IsActionReversible => true;

        /// <summary>
        /// Pending removals in call order, one entry per sheet location.
        /// </summary>
        private readonly List<RemoveReportPartContentAction> removeOperations = new List<RemoveReportPartContentAction>();
        private readonly List<InsertReportPartContentAction> insertOperations = new List<InsertReportPartContentAction>();

        public InsertRemoveReportPartContentActionFactory(DocumentManager documentManager, Document document)
        {
            this.documentManager = documentManager ?? throw new ArgumentNullException(nameof(documentManager));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
        }

        /// <summary>
        /// Wraps the single location in an array so validation and list handling stay in the
        /// collection overload.
        /// </summary>
        public void Remove(Sheet sheet, Location location)
        {
            Remove(sheet, new[] { location });
        }

        public void Remove(Sheet sheet, IEnumerable<Location> locations)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }

            // An empty sequence adds nothing, and each location becomes its own sub-action,
            // duplicates included.
            foreach (var location in locations)
            {
                removeOperations.Add(new RemoveReportPartContentAction(sheet, location));
            }
        }

        public void Insert(Sheet sheet, Location location, IReportPartContent content)
        {
            Insert(sheet, new[] { location }, content);
        }

        public void Insert(Sheet sheet, IEnumerable<Location> locations, IReportPartContent content)
        {
            if (sheet == null)
            {
                throw new ArgumentNullException(nameof(sheet));
            }
            if (locations == null)
            {
                throw new ArgumentNullException(nameof(locations));
            }
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            foreach (var location in locations)
            {
                // Every insert created in this loop receives the same content reference.
                insertOperations.Add(new InsertReportPartContentAction(content, sheet, location));
            }
        }

        protected override ReversibleAction CreateReversibleActionInternal()
        {
            return new InsertDeleteReportPartContentAction(documentManager, document, insertOperations, removeOperations);
        }

        /// <summary>
        /// Goes through CreateReversibleActionInternal, so both entry points build the same
        /// combined action.
        /// </summary>
        public override IAction CreateAction()
        {
            return CreateReversibleActionInternal();
        }
    }
}
