/*
 * Identifies a planning instance by a non-empty code, which drives equality, hashing, XML and
 * ToString. Codes compare with ordinal, case-sensitive string equality. The XML form is an
 * instance element with a code attribute, and FromXml reads it back through the same constructor,
 * so an empty code is also rejected on load.
 */
using System;
using System.Xml.Linq;
using ElvaVio.Common;

namespace ElvaVio.Reporting.DataAdapter.AP
{
    /// <summary>
    /// Identifies a Planning instance.
    /// </summary>
    public class PlanningInstanceIdentity : Identity
    {
        private readonly string code;
        
        public const string XmlElementName = "instance";

        const string CodeAttributeName = "code";

        /// <summary>
        /// Gets the code of the current planning instance.
        /// </summary>
        public string Code
        {
            get { return code; }
        }

        public PlanningInstanceIdentity(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                // The parameter name passed is the constant "code", which matches this
                // constructor's parameter name.
                throw new ArgumentException("Value can't be null or empty.", CodeAttributeName);
            }

            this.code = code;
        }

        public override bool Equals(Identity other)
        {
            return this.Equals(other as PlanningInstanceIdentity);
        }

        public bool Equals(PlanningInstanceIdentity other)
        {
            if (other == null)
            {
                return false;
            }

            return (code == other.code);
        }

        protected override int GetHashCodeInternal()
        {
            return code.GetHashCode();
        }

        public override XElement ToXml()
        {
            return new XElement(XmlElementName, new XAttribute(CodeAttributeName, code));
        }

        internal static PlanningInstanceIdentity FromXml(XElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.AssertName(XmlElementName);

            return new PlanningInstanceIdentity(element.GetAttributeValue(CodeAttributeName)); 
        }

        public override string ToString()
        {
            // Returning the bare code makes any text or debugger display of this identity show
            // just the code.
            return code;
        }
    }
}
