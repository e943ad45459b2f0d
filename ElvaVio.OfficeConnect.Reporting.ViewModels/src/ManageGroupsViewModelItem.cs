namespace ElvaVio.OfficeConnect.Reporting.ViewModels
{
    using ElvaVio.OfficeConnect.Locations;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel.Actions;
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// For ViewModel representation of groups in the Manage Groups window.
    /// </summary>
    public class ManageGroupsViewModelItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManageGroupsViewModelItem"/> class.
        /// </summary>
        /// <param name="reportGroupInfo">The report group.</param>
        public ManageGroupsViewModelItem(ReportGroupInfo reportGroupInfo)
        {
            // The counts and dates are all read from this group, so it must not be null.
            this.ReportGroupInfo = reportGroupInfo ?? throw new ArgumentNullException(nameof(reportGroupInfo));
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the group.
        /// </summary>
        public ReportGroupInfo ReportGroupInfo { get; }

        /// <summary>
        /// Gets or sets the index of the sheet.
        /// </summary>
        public int SheetIndex { get; set; }

        /// <summary>
        /// Gets or sets the name of the sheet.
        /// </summary>
        public string SheetName { get; set; }

        /// <summary>
        /// Gets or sets the first row in the group.
        /// </summary>
        public Location FirstLocation { get; set; }

        /// <summary>
        /// Gets or sets the last row in the group.
        /// </summary>
        public Location LastLocation { get; set; }

        /// <summary>
        /// Gets the name of the group.
        /// </summary>
        public string GroupName => string.Format(CultureInfo.CurrentCulture, Strings.GroupNameFormat, this.PrimaryEntityName, this.EnabledCount, this.TotalCount);

        /// <summary>
        /// Gets or sets the name of the primary entity.
        /// </summary>
        public string PrimaryEntityName { get; set; }

        /// <summary>
        /// Gets the enabled count.
        /// </summary>
        public int EnabledCount => this.ReportGroupInfo.Group.ReportGroupTiers.Sum(t => t.EnabledElements.Count());

        /// <summary>
        /// Gets the total count.
        /// </summary>
        public int TotalCount => this.ReportGroupInfo.Group.ReportGroupTiers.Sum(t => t.Elements.Count());

        /// <summary>
        /// Gets the last modified date.
        /// </summary>
        /// <value>
        /// The last modified date.
        /// </value>
        public DateTime LastModifiedDate => this.ReportGroupInfo.Group.LastModifiedDate.ToLocalTime();

        /// <summary>
        /// Gets the last updated date.
        /// </summary>
        /// <value>
        /// The last updated date.
        /// </value>
        public DateTime LastUpdatedDate => this.ReportGroupInfo.Group.LastUpdatedDate.ToLocalTime();

        /// <summary>
        /// Invalidates this instance.
        /// </summary>
        public void Invalidate() => this.OnPropertyChanged(null);

        /// <summary>
        /// Invalidate passes null, which by the INotifyPropertyChanged convention means all
        /// properties changed. GroupName, the counts and the dates are computed on each read and
        /// have no setters that raise changes, so bindings see new values only after Invalidate.
        /// The settable properties raise nothing either. GroupName recounts enabled and total
        /// elements across all tiers on every read.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
