/*
 * Holds per-selection overrides for rounding, blank and zero suppression as nullable booleans.
 * Null means follow the document properties, true means hide or suppress, and false means show.
 * Pairs of boolean properties act like radio buttons over each tri-state value: a setter writes
 * only when it is given true, so unchecking an option never changes the value. The initial values
 * are kept so that HasChanges can report whether any of the three differ.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ElvaVio.OfficeConnect.Spreadsheet;

namespace ElvaVio.OfficeConnect.Reporting.Windows.Wpf
{
    public class SelectionPropertiesViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private readonly bool? initialSuppressRoundng;
        private readonly bool? initialSuppressNull;
        private readonly bool? initialSuppressZero;

        private readonly LocationType locationType;

        public bool AppliedToColumns => this.locationType == LocationType.Column;

        /// <summary>
        /// Cells offer no row or column suppression; rows and columns do.
        /// </summary>
        public bool AllowRowColumnSuppression => this.locationType != LocationType.Cell;

        public bool UseDocumentPropertiesForSuppressRounding => !this.SuppressRounding.HasValue;

        private bool? suppressRounding;

        public bool? SuppressRounding
        {
            get => this.suppressRounding;
            set
            {
                this.suppressRounding = value;
                NotifyPropertyChanged();
                // UseDocumentPropertiesForSuppressRounding is derived from this value, so both are
                // announced.
                NotifyPropertyChanged(nameof(this.UseDocumentPropertiesForSuppressRounding));
            }
        }

        public bool? SuppressNull { get; private set; }

        public bool? SuppressZero { get; private set; }

        public bool UseDocumentPropertiesWhenAllZero
        {
            get => !this.SuppressZero.HasValue;
            set
            {
                // False is ignored, because leaving this option is handled by the Hide or Show
                // setter that receives true. None of these radio setters raise PropertyChanged.
                if (value)
                {
                    this.SuppressZero = null;
                }
            }
        }

        public bool UseDocumentPropertiesWhenAllBlank
        {
            get => !this.SuppressNull.HasValue;
            set
            {
                if (value)
                {
                    this.SuppressNull = null;
                }
            }
        }

        public bool HideRowOrColumnWhenAllZero
        {
            get => this.SuppressZero == true;
            set
            {
                if (value)
                {
                    this.SuppressZero = true;
                }
            }
        }

        public bool HideRowOrColumnWhenAllBlank
        {
            get => this.SuppressNull == true;
            set
            {
                if (value)
                {
                    this.SuppressNull = true;
                }
            }
        }

        public bool ShowRowOrColumnWhenAllZero
        {
            get => this.SuppressZero == false;
            set
            {
                if (value)
                {
                    this.SuppressZero = false;
                }
            }
        }

        public bool ShowRowOrColumnWhenAllBlank
        {
            get => this.SuppressNull == false;
            set
            {
                if (value)
                {
                    this.SuppressNull = false;
                }
            }
        }

        /// <summary>
        /// Example: from an initial null, choosing hide sets SuppressZero to true, and since true
        /// differs from null this reports true. Choosing use document properties again restores
        /// null and makes it false.
        /// </summary>
        public bool HasChanges =>
            this.SuppressRounding != this.initialSuppressRoundng ||
            this.SuppressNull != this.initialSuppressNull ||
            this.SuppressZero != this.initialSuppressZero;

        public SelectionPropertiesViewModel(bool? suppressRounding, bool? suppressNull, bool? suppressZero, LocationType locationType)
        {
            // Assigning through the SuppressRounding setter raises PropertyChanged here, before
            // any handler can be attached.
            this.SuppressRounding = this.initialSuppressRoundng = suppressRounding;
            this.SuppressNull = this.initialSuppressNull = suppressNull;
            this.SuppressZero = this.initialSuppressZero = suppressZero;

            // Only Row, Column and Cell are accepted. Values are stored before this check, but a
            // throw means the constructor returns no instance.
            if (locationType != LocationType.Row && locationType != LocationType.Column && locationType != LocationType.Cell)
            {
                throw new ArgumentException("Location type must be row, column or cell.", nameof(locationType));
            }

            this.locationType = locationType;
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
