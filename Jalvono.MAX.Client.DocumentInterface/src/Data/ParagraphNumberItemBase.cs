/*
 * Abstract base for a number value found in a paragraph: it carries the value's context text, its
 * NumericContextTemplate and position, and a nugget cache, and leaves selecting, resetting and
 * markup ids to subclasses.
 */
using Jalvono.MAX.Common.Data;

namespace Jalvono.MAX.Client.DocumentInterface.Data
{
    public abstract class ParagraphNumberItemBase
    {
        public abstract string Value { get; set; }
        public string ValueContext { get; set; }
        public NumericContextTemplate StructuralContext { get; protected set; }
        public int ValuePosition { get; protected set; }

        public DocumentNuggetFolioCache MyNuggetFolioCache { get; set; }
        public abstract void SelectValue();
        public abstract void ResetValue();
        public abstract string GetValueMarkupId();
    }
}
