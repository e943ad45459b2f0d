/*
 * Drives a window in which the user picks elements from a tree and confirms with OK. The tree is
 * either a supplied list of items with optional validators, or built by a tree manager with
 * expanded roots and parent-and-children selection. OkCommand runs the validators in order and
 * raises Close with a true result only when all of them pass. While they run, a suppression guard
 * blocks re-entry and IsValidating reports progress to the view.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.ViewModels;
using ElvaVio.OfficeConnect.Windows.Wpf;

#endregion

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    public class ElementSelectionViewModel
    {
        private readonly IEnumerable<IValidator> validators;
        /// <summary>
        /// This guard is set during a validation run, so a second OK press in the meantime is
        /// rejected instead of starting another run.
        /// </summary>
        private readonly Suppression validationSuppression = new Suppression();

        private bool isValidating;

        private ICommand okCommand;

        public event EventHandler<WindowClosingEventArgs> Close;

        public string WindowTitle { get; }

        public string InstructionText { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The command is created on first read and reused, so bindings always get the same
        /// instance.
        /// </summary>
        public ICommand OkCommand => this.okCommand ?? (this.okCommand = new ActionCommand(_ => this.ValidateAndClose()));

        public bool IsValidating
        {
            get => this.isValidating;
            private set
            {
                if (value != this.isValidating)
                {
                    this.isValidating = value;
                    this.OnPropertyChanged(nameof(this.IsValidating));
                }
            }
        }

        /// <summary>
        /// Uses the given items as they are and keeps the validators, which may be null or empty;
        /// enableSiblingSelection only sets AllowSelectAndClearAll.
        /// </summary>
        public ElementSelectionViewModel(
            string windowTitle,
            string instructionText,
            IEnumerable<TreeItem> treeItems,
            bool enableSiblingSelection,
            IEnumerable<IValidator> validators)
            : this(windowTitle, instructionText)
        {
            this.ElementTree = new System.Collections.ObjectModel.ObservableCollection<TreeItem>(treeItems);
            this.AllowSelectAndClearAll = enableSiblingSelection;
            this.validators = validators;
        }

        /// <summary>
        /// Builds the tree through treeManager. This path sets no validators, so validation has
        /// nothing to check, and AllowSelectAndClearAll stays false.
        /// </summary>
        public ElementSelectionViewModel(
            string windowTitle,
            string instructionText,
            ITreeManager<TreeItem> treeManager,
            ElementTreeBuildInfo elementTreeBuildInfo)
            : this(windowTitle, instructionText)
        {
            if (treeManager == null)
            {
                throw new ArgumentNullException(nameof(treeManager));
            }

            var options = new ElementTreeOptions<TreeItem>
            {
                ExpandRootNodes = true,
                SelectionType = ElementTreeSelectionType.ParentAndChildren,
                TreeOptions = ElementTreeContentOptions.Directory
            };

            this.ElementTree =
                new System.Collections.ObjectModel.ObservableCollection<TreeItem>(
                    treeManager.GetTree(elementTreeBuildInfo, options));
        }

        /// <summary>
        /// Shared by both public constructors: a null title throws, while a null instruction text
        /// is allowed.
        /// </summary>
        private ElementSelectionViewModel(
            string windowTitle,
            string instructionText)
        {
            this.WindowTitle = windowTitle ?? throw new ArgumentNullException(nameof(windowTitle));
            this.InstructionText = instructionText;
        }

        public System.Collections.ObjectModel.ObservableCollection<TreeItem> ElementTree { get; }

        public bool AllowSelectAndClearAll { get; }

        /// <summary>
        /// Validate the selected elements. If any of the validators fail then validation short-circuts.
        /// </summary>
        private bool Validate()
        {
            // A call that arrives while a run is active returns false, so ValidateAndClose does
            // not close.
            if (this.validationSuppression.IsSuppressed)
            {
                return false;
            }

            if (!this.validators.IsNullOrEmpty())
            {
                try
                {
                    this.validationSuppression.Suppress();
                    this.IsValidating = true;

                    foreach (var validator in this.validators)
                    {
                        if (!validator.Validate())
                        {
                            // The first failure stops the loop and later validators are not run;
                            // the finally block still resumes the guard.
                            return false;
                        }
                    }
                }
                finally
                {
                    this.validationSuppression.Resume();
                    // IsValidating is taken from the guard's state after Resume rather than being
                    // set to false directly.
                    this.IsValidating = this.validationSuppression.IsSuppressed;
                }
            }

            return true;
        }

        private void ValidateAndClose()
        {
            if (!this.Validate())
            {
                return;
            }

            this.Close?.Invoke(this, WindowClosingEventArgs.True);
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Null or empty property names are not raised.
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
