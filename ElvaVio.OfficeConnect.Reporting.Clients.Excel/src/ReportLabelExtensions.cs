/*
 * Builds the text shown for a report label by treating its tokenized text as a composite format
 * string and filling each placeholder from the label definition at the same index. Element
 * definitions are looked up in the data session and rendered with a resource format from the type
 * name and label name. System definitions become their display text in braces, and any other type
 * contributes an empty string.
 */
using System;
using System.Globalization;
using System.Linq;

using ElvaVio.OfficeConnect.Reporting.Controller;
using ElvaVio.OfficeConnect.Reporting.DocumentModel;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;

namespace ElvaVio.OfficeConnect.Reporting.Clients.Excel
{
	public static class ReportLabelExtensions
	{
		#region Constants

		/// <summary>
		/// Doubled braces are literal in string.Format, so "Period" becomes "{Period}".
		/// </summary>
		private const string LabelTagFormat = "{{{0}}}";

		#endregion

		#region Public Methods

		public static string GetDisplayText(this ReportLabel label, DataSession dataSession)
		{
			if (label == null)
			{
				throw new ArgumentNullException(nameof(label));
			}

			var cultureInfo = CultureInfo.CurrentCulture;

			var text = label.TokenizedText;

			// Argument order follows LabelDefinitions, so definition 0 fills {0} in the text.
			var args = label.LabelDefinitions.Select(l => GetLabelDefinitionText(l, dataSession)).ToArray();

			return string.Format(cultureInfo, text, args);
		}
		#endregion

		#region Private Methods

		private static string GetLabelDefinitionText(LabelDefinition labelDefinition, DataSession dataSession)
		{
			if (labelDefinition == null)
			{
				throw new ArgumentNullException(nameof(labelDefinition));
			}

			switch (labelDefinition.LabelType)
			{
				case LabelType.Element:
					return ReportLabelExtensions.GetElementLabelFullName(labelDefinition as ReportElementLabelDefinition, dataSession);

				case LabelType.System:
					// A null display text formats as empty, giving "{}".
					return ReportLabelExtensions.GetFormattedLabelText((labelDefinition as SystemLabelDefinition)?.DisplayText);
			}

			return string.Empty;
		}

		private static string GetElementLabelFullName(ReportElementLabelDefinition elementLabel, DataSession dataSession)
		{
			// The elements are fetched from the session again for every element definition.
			ReportElementResult elements = dataSession.GetElements();
			ReportElementType elementType = elements.GetElementType(elementLabel.ElementTypeId);
			return ReportLabelExtensions.GetFormattedLabelText(elementType.Name, elementType.GetLabelDisplayName(elementLabel.Id));
		}

		private static string GetFormattedLabelText(string text)
		{
			return string.Format(CultureInfo.CurrentCulture, LabelTagFormat, text);
		}

		private static string GetFormattedLabelText(string elementTypeName, string labelName)
		{
			return string.Format(CultureInfo.CurrentCulture, Strings.ReportElementLabelTextFormat, elementTypeName, labelName);
		}
		#endregion
	}
}
