/*
 * Backs the formatting options of a document: the rounding choice, zero display, row and column
 * suppression flags, and autofit, all read and written directly on the shared
 * ReportDocumentDefinition. A fixed sample number is shown twice, raw and rounded by the chosen
 * rounding, and each is split into an integral part and a decimal part formatted with the current
 * culture. Changing the rounding raises PropertyChanged for the selection and for both rounded
 * sample strings so bound labels refresh. The suppression and option setters raise nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using ElvaVio.OfficeConnect.Reporting.Common;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    public class DocumentPropertiesFormatsViewModel : INotifyPropertyChanged
    {
        private readonly ReportDocumentDefinition definition;
        private Dictionary<Rounding, string> roundToOptions;
        private const double InitialSampleRawNumber = 2228882288.1234;

        public Dictionary<Rounding, string> RoundToOptions
        {
            get
            {
                // The list is filled on the first read, and PropertyChanged for it is raised from
                // inside the getter; later reads return the cached dictionary.
                if (this.roundToOptions == null)
                {
                    this.roundToOptions = RoundingHelper.GetRoundingListForOptions();
                    this.OnPropertyChanged(nameof(this.RoundToOptions));
                }

                return this.roundToOptions;
            }
        }

        public KeyValuePair<Rounding, string> SelectedRoundToValue
        {
            // This indexes the roundToOptions field rather than the RoundToOptions property, so
            // the list must have been read once before, since the field starts null. The current
            // Rounding must also be a key of that dictionary, or the indexer throws.
            get => new KeyValuePair<Rounding, string>(this.definition.Options.Rounding, this.roundToOptions[this.definition.Options.Rounding]);
            set
            {
                this.definition.Options.Rounding = value.Key;
                // The two rounded sample strings are derived from Rounding, so they are announced
                // together with the selection.
                this.OnPropertyChanged(nameof(this.SelectedRoundToValue));
                this.OnPropertyChanged(nameof(this.SampleRoundedNumberIntegral));
                this.OnPropertyChanged(nameof(this.SampleRoundedNumberDecimal));
            }
        }

        public bool ShowZeroInCellsWithNoData
        {
            get => this.definition.Options.DisplayZeroForBlank;
            set => this.definition.Options.DisplayZeroForBlank = value;
        }

        public bool HideRowsWithAllZeros
        {
            // Each hide option maps to one bit of definition.Suppressions, and SetSuppression
            // changes that bit alone.
            get => this.definition.Suppressions.HasFlag(ReportSuppressions.ZeroRows);
            set => this.SetSuppression(ReportSuppressions.ZeroRows, value);
        }

        public bool HideRowsWithNoData
        {
            get => this.definition.Suppressions.HasFlag(ReportSuppressions.BlankRows);
            set => this.SetSuppression(ReportSuppressions.BlankRows, value);
        }

        public bool HideColumnsWithAllZeros
        {
            get => this.definition.Suppressions.HasFlag(ReportSuppressions.ZeroColumns);
            set => this.SetSuppression(ReportSuppressions.ZeroColumns, value);
        }

        public bool HideColumnsWithNoData
        {
            get => this.definition.Suppressions.HasFlag(ReportSuppressions.BlankColumns);
            set => this.SetSuppression(ReportSuppressions.BlankColumns, value);
        }

        public bool AutoFitColumnsOnRefresh
        {
            get => this.definition.Options.AutoFitColumnsOnRefresh;
            set => this.definition.Options.AutoFitColumnsOnRefresh = value;
        }

        /// <summary>
        /// The initial sample non-rounded integral part to be displayed.
        /// It is not static as it is formatted with the current culture.
        /// </summary>
        public string SampleRawNumberIntegral { get; } = Math.Truncate(InitialSampleRawNumber).ToString("n0", CultureInfo.CurrentCulture);

        /// <summary>
        /// The initial sample non-rounded decimal part to be displayed.
        /// It is not static as it is formatted with the current culture.
        /// </summary>
        public string SampleRawNumberDecimal { get; } = (InitialSampleRawNumber - Math.Truncate(InitialSampleRawNumber)).ToString(".####", CultureInfo.CurrentCulture);

        public string SampleRoundedNumberIntegral
        {
            get
            {
                // Example, if the rounding's numeric value were 3: 2228882288.1234 / 1000 rounds
                // to 2228882.2881, whose integral part formats as 2,228,882 under en-US.
                return Math.Truncate(this.GetSampleRoundedNumber()).ToString("n0", CultureInfo.CurrentCulture);
            }
        }

        public string SampleRoundedNumberDecimal
        {
            get
            {
                // Subtracting the truncated value keeps only the fraction, which is written with
                // at most two digits and no leading zero; for 2228882.2881 that gives .29.
                return (this.GetSampleRoundedNumber() - Math.Truncate(this.GetSampleRoundedNumber())).ToString(".##", CultureInfo.CurrentCulture);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DocumentPropertiesFormatsViewModel(ReportDocumentDefinition definition)
        {
            this.definition = definition ?? throw new ArgumentNullException(nameof(definition));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private double GetSampleRoundedNumber()
        {
            // This goes through SelectedRoundToValue, so it carries the same precondition on the
            // cached rounding list.
            var rounding = this.SelectedRoundToValue.Key;
            var sampleRoundedNumber = InitialSampleRawNumber;
            if (rounding != Rounding.None)
            {
                // Divides by 10 raised to the enum's numeric value and keeps four decimals;
                // Rounding.None leaves the sample unchanged.
                sampleRoundedNumber = Math.Round(InitialSampleRawNumber / Math.Pow(10, (int)rounding), 4);
            }

            return sampleRoundedNumber;
        }

        private void SetSuppression(ReportSuppressions flag, bool set)
        {
            if (set)
            {
                // OR sets this one flag, and AND with its complement clears only this flag, so
                // other suppressions stay as they were.
                this.definition.Suppressions |= flag;
            }
            else
            {
                this.definition.Suppressions &= ~flag;
            }
        }
    }
}
