/*
 * Builds the label groups a report can offer: first one group of system-variable labels, then one
 * group per element type referenced by the criteria in scope. The element types come from the user
 * default criteria, plus the book criteria and every sheet's column, row, cell and
 * sheet-definition criteria when a document is given. They are collected into a set and then
 * resolved against the element result that the constructor fetches once. Display names are made
 * unique across all groups by a single name set, and a numeric suffix is added on a clash.
 */
namespace ElvaVio.OfficeConnect.Reporting.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using ElvaVio.OfficeConnect.DocumentModel;
    using ElvaVio.OfficeConnect.Reporting.Common;
    using ElvaVio.OfficeConnect.Reporting.Controller;
    using ElvaVio.OfficeConnect.Reporting.DocumentModel;
    using ElvaVio.Reporting.Common;
    using ElvaVio.Reporting.DataAdapter;

    /// <summary>Provides a list of label types and definitions available for usage in reports from the supplied context.</summary>
    public class LabelDefinitionProvider : ILabelDefinitionProvider
    {
        private readonly DataSession dataSession;
        private readonly ReportElementResult reportElementResult;

        /// <summary>Initializes a new instance of the <see cref="LabelDefinitionProvider"/> class.</summary>
        /// <param name="dataSession">The data session.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataSession"/></exception>
        public LabelDefinitionProvider(DataSession dataSession)
        {
            this.dataSession = dataSession ?? throw new ArgumentNullException(nameof(dataSession));
            // Fetched once here and reused by every lookup below, so element types loaded into the
            // session later are not seen by this instance.
            this.reportElementResult = this.dataSession.GetElements();
        }

        /// <summary>Gets the list.</summary>
        /// <param name="document">The document.</param>
        /// <param name="criteriaProvider">The criteria provider.</param>
        /// <returns>The label definitions for use in the given document given the criteria. (If no document is provided, only definitions in the default criteria will be retrieved.)</returns>
        /// <exception cref="ArgumentNullException"><paramref name="criteriaProvider"/> is <see langword="null"/>.</exception>
        public IEnumerable<LabelTypeInfo> GetLabelTypes(Document document, ICriteriaProvider criteriaProvider)
        {
            // Because this method uses yield, this check and all later work run only when the
            // caller starts enumerating, not when the method is called.
            if (criteriaProvider == null)
            {
                throw new ArgumentNullException(nameof(criteriaProvider));
            }

            // One name set is shared by the system group and all element groups, so a name is
            // unique across the whole result. A new set is made for each enumeration, so
            // enumerating again gives the same names.
            HashSet<string> labelDefinitionNames = new HashSet<string>();
            {
                List<LabelDefinitionInfo> labelDefinitionInfos = new List<LabelDefinitionInfo>();
                // One label is produced per SystemLabel enum value, in the order Enum.GetValues
                // returns them.
                foreach (var systemLabel in Enum.GetValues(typeof(SystemLabel)).OfType<SystemLabel>())
                {
                    var systemLabelDefinition = new SystemLabelDefinition(systemLabel);
                    labelDefinitionInfos.Add(new LabelDefinitionInfo(this.GetFormattedLabelDefinitionName(systemLabelDefinition, ref labelDefinitionNames), systemLabelDefinition));
                }

                yield return new LabelTypeInfo(Strings.SystemVariable, labelDefinitionInfos);
            }

            // A HashSet is used so that a type referenced by several criteria yields only one
            // group.
            var reportElementTypes = new HashSet<ReportElementType>(this.GetElementTypesFromCriteria(this.dataSession, criteriaProvider.UserDefaultCriteria));
            if (document != null)
            {
                reportElementTypes.UnionWith(this.GetElementTypesFromCriteria(this.dataSession, criteriaProvider.BookCriteria));
                if (document?.Sheets != null)
                {
                    foreach (var sheet in document.Sheets)
                    {
                        reportElementTypes.UnionWith(this.GetSheetReportElementTypes(sheet, criteriaProvider));
                    }
                }
            }

            using (IEnumerator<ReportElementType> iterator = reportElementTypes.GetEnumerator())
            {
                while (iterator.MoveNext())
                {
                    var elementType = iterator.Current;
                    // Types in the set were already resolved by GetElementTypesFromCriteria; they
                    // are resolved again here for the group name, and any that no longer resolve
                    // are skipped.
                    var resolvedReportElementType = this.reportElementResult.GetResolvedElementType(elementType);
                    if (resolvedReportElementType == null)
                    {
                        continue;
                    }

                    List<LabelDefinitionInfo> labelDefinitionInfos = new List<LabelDefinitionInfo>();
                    // Labels of later groups receive suffixes when their text collides with an
                    // earlier name, so the result depends on the set's iteration order.
                    foreach (var elementLabel in elementType.SupportedLabels)
                    {
                        labelDefinitionInfos.Add(new LabelDefinitionInfo(this.GetFormattedLabelDefinitionName(elementLabel, ref labelDefinitionNames), elementLabel));
                    }

                    yield return new LabelTypeInfo(resolvedReportElementType.Name, labelDefinitionInfos);
                }
            }
        }

        private string GetLabelDefinitionText(LabelDefinition labelDefinition, int? suffix = null)
        {
            if (labelDefinition == null)
            {
                throw new ArgumentNullException(nameof(labelDefinition));
            }

            // Label types other than Element and SystemVariable fall through and return an empty
            // string.
            switch (labelDefinition.LabelType)
            {
                case LabelType.Element:
                    return this.GetElementLabelFullName(labelDefinition as ReportElementLabelDefinition, suffix);
                case LabelType.SystemVariable:
                    var systemLabelDefinition = labelDefinition as SystemLabelDefinition;
                    string displayText = systemLabelDefinition?.DisplayText;
                    // The suffix goes onto the raw display text before formatting, so a suffix of
                    // 2 on display text "Date" formats "Date2" rather than appending to the
                    // formatted tag.
                    string labelText = suffix.HasValue ? $"{displayText}{suffix}" : displayText;
                    return GetFormattedLabelText(labelText);
            }

            return string.Empty;
        }

        private HashSet<ReportElementType> GetSheetReportElementTypes(Sheet sheet, ICriteriaProvider criteriaProvider)
        {
            var result = new HashSet<ReportElementType>();
            // A null sheet gives an empty set instead of an exception.
            if (sheet != null)
            {
                foreach (var columnProperty in criteriaProvider.ColumnProperties(sheet))
                {
                    result.UnionWith(this.GetElementTypesFromCriteria(this.dataSession, columnProperty.Criteria));
                }

                foreach (var rowProperty in criteriaProvider.RowProperties(sheet))
                {
                    result.UnionWith(this.GetElementTypesFromCriteria(this.dataSession, rowProperty.Criteria));
                }

                foreach (var cellProperty in criteriaProvider.CellProperties(sheet))
                {
                    result.UnionWith(this.GetElementTypesFromCriteria(this.dataSession, cellProperty.Criteria));
                }

                // The sheet-level criteria are added after the column, row and cell criteria.
                // Because the result is a set, the order does not change its contents.
                result.UnionWith(this.GetElementTypesFromCriteria(this.dataSession, sheet.GetOrCreateReportSheetDefinition().Criteria));
            }

            return result;
        }

        private IEnumerable<ReportElementType> GetElementTypesFromCriteria(DataSession session, ReportCriteria criteria)
        {
            // Null criteria give no element types, which lets callers pass unset criteria without
            // checking.
            var elementIdentities = criteria?.GetElementIdentities(session.DataInstance) ?? Enumerable.Empty<ReportElementIdentity>();
            foreach (var elementId in elementIdentities)
            {
                // A type found by id in the element result is kept only if its resolved form has
                // at least one supported label.
                var outboundReportElementType = this.reportElementResult.GetElementType(elementId.ElementType.Id);
                if (outboundReportElementType != null)
                {
                    var resolvedReportElementType = this.reportElementResult.GetResolvedElementType(elementId.ElementType);
                    if (resolvedReportElementType?.SupportedLabels?.Any() == true)
                    {
                        yield return resolvedReportElementType;
                    }
                }
                else
                {
                    // A type not found by id is still accepted, but only when it resolves to a
                    // currency type with supported labels. Every other unknown type is dropped.
                    var currentReportElementType = this.reportElementResult.GetResolvedElementType(elementId.ElementType);
                    if (currentReportElementType?.KnownElementType == KnownElementType.Currency && currentReportElementType.SupportedLabels?.Any() == true)
                    {
                        yield return currentReportElementType;
                    }
                }
            }
        }

        private string GetElementLabelFullName(ReportElementLabelDefinition elementLabel, int? suffix = null)
        {
            // Returns null when the element type id is not in the element result, rather than
            // throwing.
            var elementType = this.reportElementResult.GetElementType(elementLabel.ElementTypeId);
            if (elementType == null)
            {
                return null;
            }

            string labelName = elementType.GetLabelDisplayName(elementLabel.Id);
            // As with system labels, the suffix goes onto the label display name before it is
            // combined with the element type name.
            var labelText = suffix.HasValue ? $"{labelName}{suffix}" : labelName;
            var elementName = elementType.Name;
            return GetFormattedLabelText(elementName, labelText);
        }

        private static string GetFormattedLabelText(string text)
        {
            // Formats with the current culture using the resource format string for
            // system-variable tags.
            return string.Format(CultureInfo.CurrentCulture, Strings.LabelTagFormat, text);
        }

        private static string GetFormattedLabelText(string elementTypeName, string labelName)
        {
            // The element type name and the label name fill the two placeholders of the resource
            // format string.
            return string.Format(CultureInfo.CurrentCulture, Strings.ReportElementLabelTextFormat, elementTypeName, labelName);
        }

        /// <summary>
        /// Returns the first unused text and records it in the set as a side effect. Callers must
        /// pass the same set for every label whose names should be unique.
        /// </summary>
        private string GetFormattedLabelDefinitionName(LabelDefinition labelDefinition, ref HashSet<string> labelDefinitionNames)
        {
            var labelDefinitionText = this.GetLabelDefinitionText(labelDefinition);
            int suffix = 0;
            // Starts from the unsuffixed text and then tries suffixes 1, 2, 3 and so on. For
            // example, if "X" and "X1" are already taken, the loop adds and returns "X2", with the
            // suffix applied before formatting.
            while (!labelDefinitionNames.Add(labelDefinitionText))
            {
                suffix++;
                labelDefinitionText = this.GetLabelDefinitionText(labelDefinition, suffix);
            }

            return labelDefinitionText;
        }
    }
}
