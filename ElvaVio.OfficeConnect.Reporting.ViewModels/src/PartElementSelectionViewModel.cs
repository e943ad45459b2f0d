using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Common;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The element selection of expand: a tree of the candidate elements, the preselected ones
    /// selected, commands that move the selected items among their siblings (the order of the new
    /// rows or columns), and OK, which runs the validators before closing.
    /// </summary>
    public class PartElementSelectionViewModel
    {
        private readonly IEnumerable<IValidator> validators;

        public PartElementSelectionViewModel(string title, string instructionText, IEnumerable<TreeItem> items, IEnumerable<TreeItem> preselectedItems, params IValidator[] validators)
        {
            this.Title = title;
            this.InstructionText = instructionText;
            this.Items = new ObservableCollection<TreeItem>(items ?? throw new ArgumentNullException(nameof(items)));
            this.PreselectedItems = preselectedItems?.ToList() ?? new List<TreeItem>();
            this.validators = validators ?? new IValidator[0];

            this.OkCommand = new RelayCommand(_ => this.ValidateAndClose());
            this.CancelCommand = new RelayCommand(_ => this.Close(this, WindowClosingEventArgs.False));
            this.MoveToTopCommand = new RelayCommand(_ => this.MoveSelectedItems(TreeItemMovement.Top), _ => this.SelectedItems.Any());
            this.MoveUpCommand = new RelayCommand(_ => this.MoveSelectedItems(TreeItemMovement.Up), _ => this.SelectedItems.Any());
            this.MoveDownCommand = new RelayCommand(_ => this.MoveSelectedItems(TreeItemMovement.Down), _ => this.SelectedItems.Any());
            this.MoveToBottomCommand = new RelayCommand(_ => this.MoveSelectedItems(TreeItemMovement.Bottom), _ => this.SelectedItems.Any());
        }

        public event EventHandler<WindowClosingEventArgs> Close = delegate { };

        public event EventHandler<TreeItemMovedEventArgs> TreeItemMoved = delegate { };

        public string Title { get; }

        public string InstructionText { get; }

        public ObservableCollection<TreeItem> Items { get; }

        public IEnumerable<TreeItem> PreselectedItems { get; }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public ICommand MoveToTopCommand { get; }

        public ICommand MoveUpCommand { get; }

        public ICommand MoveDownCommand { get; }

        public ICommand MoveToBottomCommand { get; }

        /// <summary>
        /// The selected items in the tree.
        /// </summary>
        public IEnumerable<TreeItem> SelectedItems => Flatten(this.Items).Where(i => i.IsSelected).ToList();

        /// <summary>
        /// The selected items in the order the tree now shows them.
        /// </summary>
        public IEnumerable<TreeItem> SelectedItemsInIndexOrder => this.SelectedItems;

        private void ValidateAndClose()
        {
            // The first failing validator keeps the dialog open.
            if (this.validators.Any(v => !v.Validate()))
            {
                return;
            }

            this.Close(this, WindowClosingEventArgs.True);
        }

        private void MoveSelectedItems(TreeItemMovement movement)
        {
            var selected = this.SelectedItems.ToList();

            // Moving down or to the bottom goes from the last item up, so items keep their order.
            if (movement == TreeItemMovement.Down || movement == TreeItemMovement.Bottom)
            {
                selected.Reverse();
            }

            var targetCount = 0;
            foreach (var item in selected)
            {
                var siblings = item.Parent?.Children ?? this.Items;
                var index = siblings.IndexOf(item);
                int newIndex;
                switch (movement)
                {
                    case TreeItemMovement.Top:
                        newIndex = Math.Min(targetCount++, siblings.Count - 1);
                        break;
                    case TreeItemMovement.Up:
                        newIndex = Math.Max(0, index - 1);
                        break;
                    case TreeItemMovement.Down:
                        newIndex = Math.Min(siblings.Count - 1, index + 1);
                        break;
                    case TreeItemMovement.Bottom:
                        newIndex = Math.Max(0, siblings.Count - 1 - targetCount++);
                        break;
                    default:
                        continue;
                }

                // A selected neighbour blocks a one-step move, so a selected block moves as one.
                if (newIndex == index || (movement == TreeItemMovement.Up || movement == TreeItemMovement.Down) && siblings[newIndex].IsSelected)
                {
                    continue;
                }

                siblings.Move(index, newIndex);
                this.TreeItemMoved(this, new TreeItemMovedEventArgs(item));
            }
        }

        private static IEnumerable<TreeItem> Flatten(IEnumerable<TreeItem> items)
        {
            foreach (var item in items)
            {
                yield return item;

                foreach (var child in Flatten(item.Children))
                {
                    yield return child;
                }
            }
        }
    }
}
