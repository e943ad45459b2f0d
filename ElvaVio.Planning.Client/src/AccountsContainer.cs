namespace ElvaVio.Planning.Client
{
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Defines a container for an Account Collection
    /// </summary>
    public class AccountsContainer
    {
        /// <summary>
        /// Gets or sets the sequence number of the source data used to generate the account information.
        /// </summary>
        [XmlAttribute("seqNo")]
        public int SequenceNumber { get; set; }

        /// <summary>
        /// Gets the collection of accounts.
        /// </summary>
        [XmlElement("account")]
        public Collection<Account> Accounts { get; } = new Collection<Account>();
    }
}
