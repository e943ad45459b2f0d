namespace ElvaVio.OfficeConnect.Reporting.DocumentModel
{
    /// <summary>
    /// Context object used to pass extra information about an element when deserializing it. It is passed to
    /// all <c>FromXml</c> methods. It's not used for <c>ToXml</c> methods.
    /// </summary>
    public class ElementDeserializationContext
    {
        /// <summary>
        /// The data adapter id of the element being deserialized
        /// </summary>
        public int DataAdapterId { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="adapterId"></param>
        public ElementDeserializationContext(int adapterId)
        {
            // Every FromXml method creates identities against this adapter, so nested elements
            // must share their parent's adapter id.
            DataAdapterId = adapterId;
        }
    }
}
