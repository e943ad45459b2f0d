using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Reporting.Clients.Interfaces;
using ElvaVio.OfficeConnect.Reporting.ViewModels.Properties;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    /// <summary>
    /// The repeating reports dialog: the element type to repeat over (types already used as
    /// parameters of the sheet are left out), the elements of that type to create a sheet for,
    /// and how the new sheets are named.
    /// </summary>
    public class RepeatingReportsViewModel : INotifyPropertyChanged
    {
        private readonly ReportElementResult elementResult;
        private readonly string reportName;
        private readonly Dictionary<EntityIdentity, ReportElementNode> typeNodes = new Dictionary<EntityIdentity, ReportElementNode>();
        private EntityIdentity selectedTypeIdentity;
        private Delimiter selectedDelimiter;
        private ReportNameOption selectedReportNameOption;
        private ObservableCollection<TreeItem> elementsTree = new ObservableCollection<TreeItem>();
        private bool refreshRepeatedReports = true;

        public RepeatingReportsViewModel(ReportElementResult elementResult, string reportName, IEnumerable<ReportElementType> excludedTypes)
        {
            this.elementResult = elementResult ?? throw new ArgumentNullException(nameof(elementResult));
            this.reportName = reportName ?? throw new ArgumentNullException(nameof(reportName));
            // A null list of excluded types means none are excluded. The set is keyed by identity
            // so that each type is checked in one lookup.
            var excludedTypeIds = new HashSet<EntityIdentity>((excludedTypes ?? Enumerable.Empty<ReportElementType>()).Select(t => t.Id));

            var typesTree = new List<ITreeItem>();
            var id = 0;
            // Only type groups are offered. Groups marked NotForDisplay never appear.
            foreach (var node in elementResult.ElementTrees.Where(n => n.Value is ReportElementTypeGroup && !n.Value.NotForDisplay))
            {
                if (excludedTypeIds.Contains(node.Value.Id))
                {
                    continue;
                }

                // BuildElementsTree and UpdateReportNameOptions look the chosen type up here by
                // identity, so only types listed in TypesTree can yield elements or a type name.
                this.typeNodes[node.Value.Id] = node;
                // Ids run from 0 in display order and are unique only within this list.
                typesTree.Add(new EntityIdentityTreeItem(node.Value.Name, id++, node.Value.Id) { Selectable = true });
            }

            this.TypesTree = typesTree;
            // This is null when every type was excluded or hidden. HasElementTypes reports the
            // same case.
            this.DefaultItem = typesTree.FirstOrDefault();

            this.Delimiters = new List<Delimiter>
            {
                new Delimiter(Resources.HyphenName, Resources.HyphenValue),
                new Delimiter(Resources.SpaceName, Resources.SpaceValue),
                new Delimiter(Resources.UnderscoreName, Resources.UnderscoreValue),
                new Delimiter(Resources.CommaName, Resources.CommaValue),
            };
            // The first delimiter is the default, and the SelectedDelimiter setter falls back to
            // it on null. UpdateReportNameOptions therefore always has a delimiter to read.
            this.selectedDelimiter = this.Delimiters[0];
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<ITreeItem> TypesTree { get; }

        public ITreeItem DefaultItem { get; }

        public bool HasElementTypes => this.TypesTree.Any();

        public IList<Delimiter> Delimiters { get; }

        public Delimiter SelectedDelimiter
        {
            get => this.selectedDelimiter;
            set
            {
                this.selectedDelimiter = value ?? this.Delimiters[0];
                this.OnPropertyChanged();
                this.UpdateReportNameOptions();
            }
        }

        /// <summary>
        /// Choosing a type fills the element tree with that type's elements.
        /// </summary>
        public EntityIdentity SelectedTypeIdentity
        {
            get => this.selectedTypeIdentity;
            set
            {
                this.selectedTypeIdentity = value;
                this.OnPropertyChanged();
                // The tree is replaced with a new collection rather than refilled, so the
                // ElementsTree setter raises the change the view needs.
                this.ElementsTree = this.BuildElementsTree(value);
                // The name options contain the type's name, so they are rebuilt whenever the type
                // changes.
                this.UpdateReportNameOptions();
            }
        }

        public ObservableCollection<TreeItem> ElementsTree
        {
            get => this.elementsTree;
            private set
            {
                this.elementsTree = value;
                this.OnPropertyChanged();
            }
        }

        public IList<ReportNameOption> ReportNameOptions { get; private set; } = new List<ReportNameOption>();

        public ReportNameOption SelectedReportNameOption
        {
            get => this.selectedReportNameOption;
            set
            {
                this.selectedReportNameOption = value;
                this.OnPropertyChanged();
            }
        }

        public bool RefreshRepeatedReports
        {
            get => this.refreshRepeatedReports;
            set
            {
                this.refreshRepeatedReports = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The checked elements, one new sheet each.
        /// </summary>
        public IEnumerable<ReportElementIdentity> SelectedIdentities => Flatten(this.ElementsTree)
            .Where(i => i.IsChecked)
            .Select(i => (i.Value as EntityIdentityTreeItem)?.Value as ReportElementIdentity)
            .Where(i => i != null)
            .ToList();

        private ObservableCollection<TreeItem> BuildElementsTree(EntityIdentity typeIdentity)
        {
            // A null or unknown type gives an empty tree, not an exception.
            if (typeIdentity == null || !this.typeNodes.TryGetValue(typeIdentity, out var typeNode))
            {
                return new ObservableCollection<TreeItem>();
            }

            // Ids restart at 0 for each build. The counter is passed by ref through the whole
            // recursion, so every item in one tree gets a distinct id.
            var id = 0;
            var items = new List<ITreeItem>();
            foreach (var child in typeNode.Children)
            {
                var item = CreateTreeItem(child, null, ref id);
                if (item != null)
                {
                    items.Add(item);
                }
            }

            return new TreeHelper().BuildTree(items).TreeItems;
        }

        private static EntityIdentityTreeItem CreateTreeItem(ReportElementNode node, EntityIdentityTreeItem parent, ref int id)
        {
            // A hidden node drops its whole subtree, including any visible descendants.
            if (node.Value.NotForDisplay)
            {
                return null;
            }

            var item = parent == null
                ? new EntityIdentityTreeItem(node.Value.Name, id++, node.Value.Id)
                : new EntityIdentityTreeItem(node.Value.Name, id++, parent, node.Value.Id);
            // Only report elements can be checked. Other nodes only give structure, and
            // SelectedIdentities reads only checked items.
            item.Selectable = node.Value is ReportElement;

            foreach (var child in node.Children)
            {
                var childItem = CreateTreeItem(child, item, ref id);
                if (childItem != null)
                {
                    item.Children.Add(childItem);
                }
            }

            return item;
        }

        private void UpdateReportNameOptions()
        {
            // With no type chosen, the element part is formatted with an empty type name.
            var typeName = this.selectedTypeIdentity != null && this.typeNodes.TryGetValue(this.selectedTypeIdentity, out var typeNode)
                ? typeNode.Value.Name
                : string.Empty;
            var reportPart = string.Format(CultureInfo.CurrentCulture, Resources.RepeatingReportNameFormat, this.reportName);
            var elementPart = string.Format(CultureInfo.CurrentCulture, Resources.RepeatingElementNameFormat, typeName);
            var delimiter = this.selectedDelimiter;
            // The order the user chose is kept across rebuilds. Before any choice, the sheet name
            // comes first. For example, with a report part R, an element part E and a delimiter
            // value "-", the options are "R-E" and "E-R".
            var keepSheetNameFirst = this.selectedReportNameOption?.SheetNameFirst ?? true;

            this.ReportNameOptions = new List<ReportNameOption>
            {
                new ReportNameOption(true, delimiter, reportPart + delimiter.Value + elementPart),
                new ReportNameOption(false, delimiter, elementPart + delimiter.Value + reportPart),
            };
            // The new list is announced before the selection is set, so the view already holds the
            // options that the selected item is drawn from.
            this.OnPropertyChanged(nameof(this.ReportNameOptions));
            // This cannot fail, because the list always holds one option for each order.
            this.SelectedReportNameOption = this.ReportNameOptions.First(o => o.SheetNameFirst == keepSheetNameFirst);
        }

        /// <summary>
        /// Depth-first walk: each parent comes before its children, and collapsed branches are
        /// included.
        /// </summary>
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

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
