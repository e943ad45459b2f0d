/*
 * Holds the report definition tree for the selection-definition pane and exposes the commands that
 * act on it. All six commands are built once in the constructor over the same facade. Find and
 * Replace share one command class and differ only by a flag, as do the relative and absolute
 * calendar switches. Reload asks the facade for a fresh tree and replaces the whole collection,
 * while Clear drops it to null. Either way one SelectionDefinitionTree change notification is
 * raised, so bound views rebind rather than track item-level changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using ElvaVio.OfficeConnect.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    public class SelectionDefinitionViewModel : INotifyPropertyChanged
    {
        private readonly ILocationDefinitionFacade locationDefinitionFacade;

        /// <summary>
        /// Backing field, null until the first Reload and again after Clear, so bindings must
        /// tolerate a null tree.
        /// </summary>
        private ObservableCollection<TreeItem> selectionDefinitionTree;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand FindCommand { get; }
        public ICommand ReplaceCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand ViewCommand { get; }
        public ICommand SwitchToRelativeCommand { get; }
        public ICommand SwitchToAbsoluteCommand { get; }

        public ObservableCollection<TreeItem> SelectionDefinitionTree
        {
            get { return this.selectionDefinitionTree; }
            // The setter is private so only Reload and Clear change the tree, and each change
            // notifies listeners even if the same instance is set again.
            private set 
            {
                this.selectionDefinitionTree = value;
                this.OnPropertyChanged(nameof(this.SelectionDefinitionTree));
            }
        }

        public SelectionDefinitionViewModel(ILocationDefinitionFacade locationDefinitionFacade)
        {
            this.locationDefinitionFacade = locationDefinitionFacade ?? throw new ArgumentNullException(nameof(locationDefinitionFacade));
            this.FindCommand = new FindReplaceReportContentCommand(this.locationDefinitionFacade, false);
            this.ReplaceCommand = new FindReplaceReportContentCommand(this.locationDefinitionFacade, true);
            this.DeleteCommand = new DeleteReportContentCommand(this.locationDefinitionFacade);
            this.ViewCommand = new ViewReportContentCommand(this.locationDefinitionFacade);
            this.SwitchToRelativeCommand = new SwitchCalendarCommand(this.locationDefinitionFacade, true);
            this.SwitchToAbsoluteCommand = new SwitchCalendarCommand(this.locationDefinitionFacade, false);
        }

        /// <summary>
        /// Replaces the tree with whatever the facade returns now; a null result leaves the pane
        /// empty just like Clear.
        /// </summary>
        public void Reload()
        {
            this.SelectionDefinitionTree = this.locationDefinitionFacade.GetReportDefinitionTree();
        }

        public void Clear ()
        {
            this.SelectionDefinitionTree = null;
        }

        /// <summary>
        /// Skips raising when nobody is subscribed or the name is empty, since PropertyChanged here
        /// is a plain event with no default handler.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged == null || string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
