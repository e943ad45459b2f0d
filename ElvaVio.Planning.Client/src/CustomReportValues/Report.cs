/*
 * Builds a custom report request from up to three axes, X, Y and Filter, held in one list that
 * XmlSerializer writes as repeated axis elements. The Add methods create each axis once, through
 * private properties that find an axis by its AxisType and store it through SetAxis. Validate then
 * requires exactly one X axis and one Y axis, lets the Filter axis be absent, and validates each
 * axis that is present.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace ElvaVio.Planning.Client.CustomReportValues
{
    [XmlRoot("Report")]
    public sealed class Report
    {
        /// <summary>
        /// With the default of None, which maps to an empty XML value, XmlSerializer leaves the
        /// attribute out.
        /// </summary>
        [XmlAttribute("suppress-zeroes")]
        [DefaultValue(SuppressDataOption.None)]
        public SuppressDataOption SuppressDataOption { get; set; }

        [XmlAttribute("show-cell-notes")]
        [DefaultValue(YesNo.None)]
        public YesNo ShowCellNotes { get; set; }

        /// <summary>
        /// Each axis is written as its own axis element with no wrapping element; the setter is
        /// private, so callers add axes through the Add methods.
        /// </summary>
        [XmlElement("axis")]
        public Collection<Axis> Axes { get; private set; }

        public Report()
        {
            Axes = new Collection<Axis>();
        }

        public Axis AddXAxis()
        {
            // A second call for the same type throws instead of replacing the first axis.
            if (XAxis != null)
            {
                throw new ValidationException("There should at most one X axis.");
            }

            XAxis = new Axis();
            return XAxis;
        }

        public Axis AddYAxis()
        {
            if (YAxis != null)
            {
                throw new ValidationException("There should at most one Y axis.");
            }

            YAxis = new Axis();
            return YAxis;
        }

        public Axis AddFilterAxis()
        {
            if (FilterAxis != null)
            {
                throw new ValidationException("There should at most one Filter axis.");
            }

            FilterAxis = new Axis();
            return FilterAxis;
        }

        #region Axis helper methods

        private Axis XAxis
        {
            get
            {
                return GetAxis(AxisType.X);
            }
            set
            {
                SetAxis(AxisType.X, value);
            }
        }

        private Axis YAxis
        {
            get
            {
                return GetAxis(AxisType.Y);
            }
            set
            {
                SetAxis(AxisType.Y, value);
            }
        }

        private Axis FilterAxis
        {
            get
            {
                return GetAxis(AxisType.Filter);
            }
            set
            {
                SetAxis(AxisType.Filter, value);
            }
        }

        /// <summary>
        /// The first axis set fills the list with three null slots, so on a new report each axis sits
        /// at the index of its enum value: X at 0, Y at 1, Filter at 2. Otherwise an axis replaces the
        /// one of its type, fills its free slot, or is appended.
        /// </summary>
        private void SetAxis(AxisType axisType, Axis axis)
        {
            if (Axes.Count == 0)
            {
                Axes = new Collection<Axis>
                {
                    null,
                    null,
                    null
                };
            }

            // The type is set on the axis before it is stored, because GetAxis and ValidateAxis
            // find an axis only by its AxisType.
            axis.AxisType = axisType;
            var existing = GetAxis(axisType);
            if (existing != null)
            {
                Axes[Axes.IndexOf(existing)] = axis;
            }
            else if ((int)axisType < Axes.Count && Axes[(int)axisType] == null)
            {
                Axes[(int)axisType] = axis;
            }
            else
            {
                // Reached when the slot at the type's index is taken or missing. For example, if a
                // deserialized list holds only a Y axis at index 0, a new X axis is appended at
                // index 1.
                Axes.Add(axis);
            }
        }

        /// <summary>
        /// SingleOrDefault throws InvalidOperationException if the list holds two axes of one type,
        /// as a deserialized report might.
        /// </summary>
        private Axis GetAxis(AxisType type)
        {
            return Axes.SingleOrDefault(a => a != null && a.AxisType == type);
        }
        #endregion

        public void Validate()
        {
            ValidateAxis(AxisType.X);
            ValidateAxis(AxisType.Y);
            ValidateAxis(AxisType.Filter);
        }

        private void ValidateAxis(AxisType axisType)
        {
            var axisCount = 0;
            Axis axis = null;
            // Null slots left by SetAxis are skipped, and every matching axis is counted, so
            // duplicates are reported here with a ValidationException.
            for (int i = 0; i < Axes.Count; i++)
            {
                var currentAxis = Axes[i];
                if ((currentAxis != null) && (currentAxis.AxisType == axisType))
                {
                    axis = currentAxis;
                    axisCount++;
                }
            }

            if (axisCount > 1)
            {
                throw new ValidationException(string.Format(CultureInfo.CurrentCulture, "There must be at most one {0} axis.", axisType));
            }

            if (axisCount == 0)
            {
                // Only the Filter axis may be missing; a report without an X or Y axis fails.
                if (axisType != AxisType.Filter)
                {
                    throw new ValidationException(string.Format(CultureInfo.CurrentCulture, "There must be at least one {0} axis.", axisType));
                }
            }
            else
            {
                axis.Validate();
            }
        }
    }
}
