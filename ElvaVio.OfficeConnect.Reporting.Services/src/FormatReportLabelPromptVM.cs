using ElvaVio.Reporting.Common;
using System;
using System.Collections.Generic;
using ElvaVio.Common;

namespace ElvaVio.OfficeConnect.Reporting.Services {
    /// <summary>
    /// The class holds displays name of LabelTypeInfo and LabelDefinitionInfo for combobox item source.
    /// </summary>
    public class LabelDefinitionInfo {
        /// <summary>
        /// Both values are required; an empty display text is rejected because it would give a
        /// blank combobox entry.
        /// </summary>
        public string DisplayText { get; }
        public LabelDefinition LabelDefinition { get; }

        public LabelDefinitionInfo(string text, LabelDefinition labelDefinition) {
            if (String.IsNullOrEmpty(text)) {
                throw new ArgumentException("Value can't be null or empty.", "text");
            }
            DisplayText = text;
            LabelDefinition = labelDefinition ?? throw new ArgumentNullException("labelDefinition");
        }
    }

    /// <summary>
    /// The class holds displays name of LabelTypeInfo and LabelDefinitionInfo lists for combobox item source.
    /// </summary>
    public class LabelTypeInfo {
        public string DisplayText { get; }

        public IEnumerable<LabelDefinitionInfo> Labels { get; }

        /// <summary>
        /// A label type must contain at least one label definition.
        /// </summary>
        public LabelTypeInfo(string text, IEnumerable<LabelDefinitionInfo> labels) {
            if (String.IsNullOrEmpty(text)) {
                throw new ArgumentException("Value can't be null or empty.", "text");
            }

            if (labels.IsNullOrEmpty()) {
                throw new ArgumentException("Value can't be null or empty.", "labels");
            }

            DisplayText = text;
            Labels = labels;
        }
    }
}
