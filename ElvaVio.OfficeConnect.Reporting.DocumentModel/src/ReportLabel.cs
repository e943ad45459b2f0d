using ElvaVio.Common;
using ElvaVio.Reporting.Common;
using ElvaVio.Reporting.DataAdapter;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Class for labels.
    /// </summary>
    /// <design>
    /// Label is considered a report part.  Even though it doesn't inherit from  <c ref="ReportPart" />, it's still
    /// treated as a report part.  Label must be XmlRoot.  When part content is written to stream, it's going down
    /// the <c>IXmlSerializable</c> chain.  This prevents creating an unnecessary root element <c>label</c> inside
    /// a <c>reportDefinitionInfo</c> element.  If we are to implement a report part interface, then this code path
    /// will do auto <c>XmlSerialization</c>.
    /// </design>
    [XmlRootAttribute(LabelElementName)]
    public class ReportLabel : IReportPartContent, IXmlSerializable, IDeepCloneable<IReportPartContent>
    {
        #region Private Member
        //label tokens
        private const string LabelTokenStart = "{";
        private const string LabelTokenEnd = "}";

        private const string LabelElementName = "label";
        private const string TextElementName = "text";
        private const string LabelDefinitionElementName = "labelDefinition";
        private const string TypeAttributeName = "type";

        /// <summary>
        /// Matches a single "{" followed by a digit that is preceded by an even number of "{", so
        /// escaped "{{" pairs are not counted. For example "{{0}} {1}" yields one match. Only the
        /// first digit is checked, so "{12}" counts once.
        /// </summary>
        private static readonly Regex tokenRegex = new Regex(@"(?<!\{)(?>\{\{)*\{\d(.*?)");

        #endregion
        #region Public Constructors

        /// <summary>
        /// Creates an empty label.
        /// </summary>
        public ReportLabel()
        {
        }

        /// <summary>
        /// Creates a label with plain text and no label.
        /// </summary>
        /// <param name="text">Text value, IsNullOrWhiteSpace constraint.</param>
        /// <exception cref="ArgumentException">If text consists of null, empty or whitespace.</exception>
        public ReportLabel(string text)
        {
            // Whitespace-only text is rejected here, which is why CreateLabel never builds a label
            // from an expression that escaped down to nothing but blanks.
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException("Value can't be null or empty.", "text");
            }
            this.Text = text;
            this.TokenizedText = text;
            this.LabelDefinitions = Enumerable.Empty<LabelDefinition>();
        }

        /// <summary>
        /// Creates a label with text that consists of some placeholders and passed labels.
        /// </summary>
        /// <param name="text">Text value, IsNullOrWhiteSpace constraint.</param>
        /// <param name="labelDefinitions">List of labels, corresponds to <c>ReportPart</c> type.</param>
        /// <remarks>
        /// Intended internal use only<br />
        /// Number of labels must be equal to the number of placeholders.
        /// </remarks>
        /// <exception cref="ArgumentException">If text consists of null, empty or whitespace.</exception>
        /// <exception cref="ArgumentException">If amount of labels doesn't match amount of placeholders.</exception>
        public ReportLabel(string text, IEnumerable<LabelDefinition> labelDefinitions)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                throw new ArgumentException("Value can't be null or empty.", "text");
            }
            labelDefinitions = labelDefinitions ?? Enumerable.Empty<LabelDefinition>();
            // The count of placeholders must equal the count of definitions, because placeholder N
            // indexes the N-th definition in order.
            var matches = tokenRegex.Matches(text);
            if (matches.Count != labelDefinitions.Count())
            {
                throw new ArgumentException("The number of labels must match the number of tokens in the text.", "labelDefinitions");
            }
            this.Text = text;
            this.TokenizedText = text;
            this.LabelDefinitions = labelDefinitions;
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Plain text part of the label. Contains placeholders.
        /// </summary>
        public string Text { get; private set; }

        public string TokenizedText { get; private set; }

        /// <summary>
        /// Collection of label descriptors.
        /// </summary>
        public IEnumerable<LabelDefinition> LabelDefinitions { get; private set; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Static constructor (factory methed) that creates a label from passed string based on passed <c>LabelLookup</c>.
        /// </summary>
        /// <param name="labelExpression">Label template.</param>
        /// <param name="labelsLookup">List of known labels indexed by label id.</param>
        /// <returns>Returns new instance of label object.</returns>
        /// <seealso cref="CreateLabel(string, IReadOnlyDictionary{string, LabelDefinition}, bool)"/>
       public static ReportLabel CreateLabel(string labelExpression, IReadOnlyDictionary<string, LabelDefinition> labelsLookup)
        {
            return CreateLabel(labelExpression, labelsLookup, true);
        }

        /// <summary>
        /// Static constructor (factory methed) that creates a label from passed string based on passed <c>LabelLookup</c>.
        /// </summary>
        /// <param name="labelExpression">Label template.</param>
        /// <param name="labelsLookup">List of known labels indexed by label id.</param>
        /// <param name="treatUnknownsAsText">True to leave original value in the output if no matching lable found, otherwise throws.</param>
        /// <returns>Returns new instance of label object.</returns>
        /// <exception cref="ArgumentException">If expression is null or whitespace.</exception>
        /// <exception cref="ArgumentNullException">If labelsLookup is null.</exception>
        public static ReportLabel CreateLabel(string labelExpression, IReadOnlyDictionary<string, LabelDefinition> labelsLookup, bool treatUnknownsAsText)
        {
            if (string.IsNullOrWhiteSpace(labelExpression))
            {
                throw new ArgumentException("Value can't be null or empty", "labelExpression");
            }
            if (labelsLookup == null)
            {
                throw new ArgumentNullException("labelsLookup");
            }

            // Only Environment.NewLine is split on. A lone "\n" stays inside a line and is escaped
            // along with the rest of that line.
            string[] lines = labelExpression.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            StringBuilder sb = new StringBuilder();
            List<LabelDefinition> labelDescs = new List<LabelDefinition>();
            int tokenCount = 0;
            int pos = 0;
            foreach (string line in lines)
            {
                // A newline goes before every line except the first, so N lines get N-1 separators
                // and there is no trailing one.
                if (pos++ > 0)
                {
                    //put back line feed that was removed by split
                    sb.AppendLine();
                }

                string l = line;
                int indexOfToken = l.IndexOf(LabelTokenStart, StringComparison.OrdinalIgnoreCase);
                if (indexOfToken >= 0)
                {
                    while (l.Length > 0)
                    {
                        indexOfToken = l.IndexOf(LabelTokenStart, StringComparison.OrdinalIgnoreCase);
                        // Text before the token is escaped so that literal braces in user text
                        // become "{{" and "}}". This keeps them from being read as placeholders
                        // later.
                        if (indexOfToken > 0)
                        {
                            sb.Append(EscapeTags(l.Substring(0, indexOfToken)));
                        }
                        if (indexOfToken == -1)
                        {
                            sb.Append(EscapeTags(l));
                            l = string.Empty;
                            break;
                        }
                        
                        // This searches from the start of the remaining line, so a "}" that comes
                        // before the "{" fails the check and the whole rest of the line is taken
                        // as text.
                        int indexOfTokenEnd = l.IndexOf(LabelTokenEnd, StringComparison.OrdinalIgnoreCase);
                        if (indexOfTokenEnd > indexOfToken)
                        {
                            // The lookup key includes both braces, for example "{Region}", so the
                            // dictionary keys must be stored with their braces.
                            string userLabelId = l.Substring(indexOfToken, indexOfTokenEnd - indexOfToken + 1);
                            LabelDefinition labelDescriptor;
                            if (!labelsLookup.TryGetValue(userLabelId, out labelDescriptor))
                            {
                                if (!treatUnknownsAsText)
                                {
                                    throw new LabelParsingException("Unknown labels found", userLabelId);
                                }
                                //if we get unknown label just print it onto the output
                                sb.Append(EscapeTags(userLabelId));
                            }
                            else
                            {
                                // Matched labels are renumbered in order of appearance. For
                                // example "{A} and {B}" becomes "{0} and {1}" with labelDescs [A,
                                // B].
                                sb
                                    .Append(LabelTokenStart)
                                    .Append(tokenCount.ToString(CultureInfo.InvariantCulture))
                                    .Append(LabelTokenEnd);

                                tokenCount++;

                                labelDescs.Add(labelDescriptor);
                            }

                            // Scanning resumes right after the closing brace, so several tokens on
                            // one line are handled one per loop pass.
                            l = l.Substring(indexOfTokenEnd + 1);
                        }
                        else
                        {
                            sb.Append(EscapeTags(l.Substring(indexOfToken)));
                            l = string.Empty;
                        }
                    }
                }
                else if (l.Length > 0)
                {
                    sb.Append(EscapeTags(l));                    
                }
            }

            // With no resolved tokens, the single-argument constructor is used and
            // LabelDefinitions is empty. Both paths throw if the escaped text is whitespace.
            return tokenCount > 0 ? new ReportLabel(sb.ToString(), labelDescs) : new ReportLabel(sb.ToString());
        }

        /// <summary>
        /// Reads a label from the passed reader.
        /// </summary>
        /// <param name="reader">XML reader positioned on the label element.</param>
        /// <returns>Returns new instance of label object.</returns>
        public static ReportLabel ReadFrom(XmlReader reader)
        {
            ReportLabel label = new ReportLabel();
            label.ReadXml(reader);
            return label;
        }

        private static string EscapeTags(string text)
        {
            // Braces are doubled, so "a{b}" becomes "a{{b}}". The token regex then ignores them.
            return text.Replace(LabelTokenStart, LabelTokenStart + LabelTokenStart).Replace(LabelTokenEnd, LabelTokenEnd + LabelTokenEnd);
        }

        #endregion

        #region IReportPartContent

        /// <summary>
        /// Gets the name of the element.
        /// </summary>
        public string ElementName { get { return LabelElementName; } }

        /// <summary>
        /// Gets the description of the serialized XML.
        /// </summary>
        /// <returns>The description of the serialized XML. If null returned an exception was thrown.</returns>
        /// <remarks>This will always return null, the serialized file will never contain metadata.</remarks>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// This expects the reader on the label element and consumes it through its end tag. An
        /// empty element leaves Text, TokenizedText and LabelDefinitions unset, so they stay null.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            reader.ReadStartElement();
            reader.MoveToContent();

            List<LabelDefinition> labelDefinitions = new List<LabelDefinition>();
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case LabelDefinitionElementName:
                            LabelDefinition labelDefinition;
                            // An unknown type value gives a null definition, and that element is
                            // skipped rather than failing the whole label.
                            switch (reader.GetAttributeValue<LabelType>(TypeAttributeName))
                            {
                                case LabelType.ReportElement:
                                    labelDefinition = new ReportElementLabelDefinition();
                                    break;
                                case LabelType.System:
                                    labelDefinition = new SystemLabelDefinition();
                                    break;
                                default:
                                    labelDefinition = null;
                                    break;
                            }

                            if (labelDefinition != null)
                            {
                                labelDefinition.ReadXml(reader);
                                labelDefinitions.Add(labelDefinition);
                            }
                            else
                            {
                                reader.Skip();
                            }
                            break;
                        case TextElementName:
                            string text = reader.ReadElementString();
                            // Text and TokenizedText always hold the same string after loading.
                            this.Text = text;
                            this.TokenizedText = text;
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    reader.Skip();
                }

                // MoveToContent skips whitespace so that the loop condition sees either the next
                // element or the closing tag.
                reader.MoveToContent();
            }

            reader.ReadEndElement();
            this.LabelDefinitions = labelDefinitions;
        }

        public void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // No text element is written for null or empty text. Reading it back then leaves Text
            // null.
            if (!string.IsNullOrEmpty(this.TokenizedText))
            {
                writer.WriteElementString(TextElementName, this.TokenizedText);
            }

            if (this.LabelDefinitions != null)
            {
                foreach (LabelDefinition labelDefinition in this.LabelDefinitions)
                {
                    writer.WriteStartElement(LabelDefinitionElementName);
                    // The type is written as its integer value. ReadXml reads it back through
                    // GetAttributeValue<LabelType> to pick the concrete definition class.
                    writer.WriteAttributeString(TypeAttributeName, XmlConvert.ToString((int)labelDefinition.LabelType));
                    labelDefinition.WriteXml(writer);
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// LabelDefinitions is shared with the clone by reference. The definitions themselves are
        /// not cloned.
        /// </summary>
        public IReportPartContent DeepClone()
        {
            return new ReportLabel
            {
                TokenizedText = this.TokenizedText,
                Text = this.Text,
                LabelDefinitions = this.LabelDefinitions
            };
        }

        #endregion
    }
}
