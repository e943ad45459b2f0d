namespace ElvaVio.Planning.Client
{
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Defines the general properties of an account element.
    /// </summary>
    public class Account : IEntity
    {
        /// <summary>
        /// Decimal precision, this abstraction is necessary in order to support the optional decimal precision object property requested.
        /// </summary>
        private int? decimalPrecision;

        #region IEntity implementation
        /// <summary>
        /// Gets or sets the name of the account.
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the code of the account.
        /// </summary>
        [XmlAttribute("code")]
        public string Code { get; set; }

        /// <summary>
        /// Gets the unique name of an account. This is synonymous with Code Property.
        /// </summary>
        public string UniqueName
        {
            // Code doubles as the unique name, so two accounts that share a code cannot be told
            // apart by UniqueName.
            get { return Code; }
        }
        #endregion

        #region Additional Properties
        /// <summary>
        /// Gets or sets the id of the account.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the account type of the account.
        /// </summary>
        [XmlAttribute("accountTypeCode")]
        public AccountType AccountType { get; set; }

        /// <summary>
        /// Gets or sets the description of the account.
        /// </summary>
        [XmlAttribute("description")]
        public string Description { get; set; }

        /// <summary>
        /// Serializes the description when set with a non empty <see cref="Description" /> property.
        /// </summary>
        /// <returns>
        /// True if <see cref="Description" /> is not empty, false otherwise.
        /// </returns>
        public bool ShouldSerializeDescription()
        {
            // XmlSerializer calls ShouldSerializeX by name convention; a null or empty description
            // writes no attribute at all rather than an empty description="".
            return !string.IsNullOrEmpty(this.Description);
        }

        /// <summary>
        /// Gets or sets the short name of the account.
        /// </summary>
        [XmlAttribute("shortName")]
        public string ShortName { get; set; }

        /// <summary>
        /// Serializes the short name when set with a non empty <see cref="ShortName" /> property.
        /// </summary>
        /// <returns>
        /// True if <see cref="ShortName" /> is not empty, false otherwise.
        /// </returns>
        public bool ShouldSerializeShortName()
        {
            return !string.IsNullOrEmpty(this.ShortName);
        }

        /// <summary>
        /// Gets or sets a value that indicates whether this object suppresses zeroes.
        /// </summary>
        [XmlAttribute("suppressZeroes")]
        public YesNo SuppressZeroes { get; set; }

        /// <summary>
        /// Serializes the suppress zeroes when it is set to a non default value
        /// </summary>
        /// <returns>
        /// True if <see cref="SuppressZeroes" /> is not the default value, false otherwise
        /// </returns>
        public bool ShouldSerializeSuppressZeroes()
        {
            // The default of YesNo is its zero member, so an account left unset omits
            // suppressZeroes instead of writing whatever that member maps to.
            return this.SuppressZeroes != default(YesNo);
        }

        /// <summary>
        /// Gets or sets the decimal precision of the account.
        /// </summary>
        [XmlAttribute("decimalPrecision")]
        public int DecimalPrecision
        {
            // Reads a precision that was never set as 0, so callers cannot tell "unset" from an
            // explicit zero through this property; only ShouldSerializeDecimalPrecision can.
            get
            {
                return this.decimalPrecision.GetValueOrDefault();
            }

            // Any assignment, including 0, marks the precision as set so that it is written out.
            set
            {
                this.decimalPrecision = value;
            }
        }

        /// <summary>
        /// Serializes the <see cref="DecimalPrecision" />
        /// </summary>
        /// <returns>True if <see cref="DecimalPrecision" /> is not null, false otherwise.</returns>
        public bool ShouldSerializeDecimalPrecision()
        {
            // Hinges on the backing nullable, not on the value, so an explicit precision of 0 is
            // still serialized as decimalPrecision="0".
            return this.decimalPrecision.HasValue;
        }

        /// <summary>
        /// Gets or sets a value that indicates whether this object is default root.
        /// </summary>
        [XmlAttribute("isDefaultRoot")]
        public YesNo IsDefaultRoot { get; set; }

        /// <summary>
        /// Serializes the <see cref="IsDefaultRoot" />
        /// </summary>
        /// <returns>True if <see cref="IsDefaultRoot" /> is not the default value, false otherwise.</returns>
        public bool ShouldSerializeIsDefaultRoot()
        {
            // Omits isDefaultRoot while it holds the enum default, keeping the attribute out of
            // requests that never set it.
            return this.IsDefaultRoot != default(YesNo);
        }

        /// <summary>
        /// Gets or sets a value that indicates whether this object is assumption.
        /// </summary>
        [XmlAttribute("isAssumption")]
        public YesNo IsAssumption { get; set; }

        /// <summary>
        /// Serializes the <see cref="IsAssumption" />
        /// </summary>
        /// <returns>True if <see cref="IsAssumption" /> is not the default value, false otherwise.</returns>
        public bool ShouldSerializeIsAssumption()
        {
            return this.IsAssumption != default(YesNo);
        }

        /// <summary>
        /// Gets the collection of sub accounts.
        /// </summary>
        [XmlElement("account")]
        public Collection<Account> Accounts { get; private set; }

        /// <summary>
        /// Gets the collection of account attributes tied to this object.
        /// </summary>
        [XmlArray("attributes")]
        [XmlArrayItem("attribute")]
        public Collection<ValueAttribute> Attributes { get; private set; }
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// Initializes a new instance of the <see cref="Account" /> class.
        /// </summary>
        public Account()
        {
            // The collections have private setters, so XmlSerializer fills these existing
            // instances on read; without them deserializing nested account elements would fail on
            // null.
            this.Accounts = new Collection<Account>();
            this.Attributes = new Collection<ValueAttribute>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Conversion to a friendly string.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Null and empty names both fall back to the type name.
            if (!string.IsNullOrEmpty(this.Name))
            {
                return "Account " + this.Name;
            }
            else
            {
                return base.ToString();
            }
        }
        #endregion
    }
}
