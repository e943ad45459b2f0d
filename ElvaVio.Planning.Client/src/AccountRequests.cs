namespace ElvaVio.Planning.Client
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents the include element in the Call <see cref="AccountRequest"/>,
    /// which specifies what to include in account export.
    /// </summary>
    public sealed class AccountInclude
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccountInclude"/> class.
        /// </summary>
        public AccountInclude()
        {
            // Defaults to the invalid ID, so versionID is left out of the XML unless a caller sets
            // one.
            this.VersionId = Constants.InvalidId;
            this.IncludeAttributes = true;
            this.IncludeFormulas = true;
        }

        /// <summary>
        /// Gets or sets the version name.
        /// </summary>
        /// <value>The version name.</value>
        [XmlAttribute("versionName")]
        public string VersionName { get; set; }
        
        /// <summary>
        /// Indicates if the version name-attribute should be serialized or not.
        /// </summary>
        /// <returns><c>true</c> if the version name should be serialized; otherwise, <c>false</c>.</returns>
        public bool ShouldSerializeVersionName()
        {
            return !string.IsNullOrEmpty(this.VersionName);
        }

        /// <summary>
        /// Gets or sets the unique ID of the version.
        /// </summary>
        /// <value>The version ID.</value>
        [XmlAttribute("versionID")]
        public string VersionId { get; set; }
        
        /// <summary>
        /// Indicated whether the version ID-attribute should be serialized or not.
        /// </summary>
        /// <returns><c>true</c> if the version ID should be serialized; otherwise, <c>false</c>.</returns>
        public bool ShouldSerializeVersionId()
        {
            // Compares against the "-1" sentinel in Constants.
            return this.VersionId != Constants.InvalidId;
        }

        /// <summary>
        /// Gets or sets a value indicating whether attributes should be exported.
        /// </summary>
        [XmlAttribute("attributes")]
        [DefaultValue(true)]
        public bool IncludeAttributes { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether formulas should be exported.
        /// </summary>
        [XmlAttribute("formulas")]
        [DefaultValue(true)]
        public bool IncludeFormulas { get; set; }
    }
    
    /// <summary>
    /// Represents a collection of accounts from the web services.
    /// </summary>
    public class AccountOutput
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AccountOutput"/> class.
        /// </summary>
        public AccountOutput()
        {
            // Created up front so that Accounts can be read without a null check when the response
            // has no accounts element.
            this.AccountsContainer = new AccountsContainer();
        }

        /// <summary>
        /// Gets the XML serializable container.
        /// Standard convention is to have a container named after the plural of the child element, thus accounts
        /// </summary>
        [XmlElement("accounts")]
        public AccountsContainer AccountsContainer { get; set; }
        
        /// <summary>
        /// Gets accounts that are part of this dimension.
        /// </summary>
        [XmlIgnore]
        public Collection<Account> Accounts
        {
            // Throws a NullReferenceException if AccountsContainer has been set to null.
            get { return this.AccountsContainer.Accounts; }
        }
    }

    /// <summary>
    /// The call to make the exportAccounts API request
    /// Example output:
    /// 
    /// <call method="exportAccounts" callerName="OfficeConnect">
    ///		<credentials login="..." password="xxx" locale="en_US" />
    /// </call>
    /// 
    /// Example response:
    /// 
    /// <response version="1321649028063">
    /// 	<output>
    /// 		<dimensions>
    /// 			<dimension name="Accounts" id="11" seqNo="1" visibility="yes" shortName="Account">
    /// 			<accounts>
    /// 				<account accountType="IncomeStatement" changeSign="no" consolidationMethod="Stock" elimination="neither" balanceType="Debit" id="100069" isDefault="yes" name="Cost_of_sales_total" periodActivityRollup="Sum" periodBalanceRoll="Sum" seqNo="17" subscriptionStatus="Include" currency="USD" >
    ///					<attributes>
    ///						<attribute name="Account" value="61110" />
    ///						<attribute name="Department" value="ALL_DEPARTMENTS" />
    ///						<attribute name="Accountant" value="ERF" />
    ///						<attribute name="BalanceSheet" value="Assets" />
    ///					  </attributes>
    /// 				</account>
    /// 			</accounts>
    /// 			</dimension>
    /// 		</dimensions>
    /// 	</output>
    /// </response>
    /// </summary>
    [XmlRoot(ElementName = "call")]
    public class AccountRequest : Request<AccountResponse>
    {
        /// <summary>
        /// The name of the exportAccounts API method.
        /// </summary>
        internal const string ApiName = "exportAccounts";

        /// <summary>
        /// Gets the method name when sent to the web services.
        /// </summary>
        protected override string InternalMethodName
        {
            get { return ApiName; }
        }

        /// <summary>
        /// Gets or sets the <see cref="AccountInclude"/> that defines what the exported accounts will look like.
        /// </summary>
        [XmlElement("include")]
        public AccountInclude Include { get; set; }

        /// <summary>
        /// Indicates if the account should be serialized.
        /// </summary>
        /// <returns><c>true</c> if the account should be serialized; otherwise, <c>false</c>.</returns>
        public bool ShouldSerializeInclude()
        {
            // Leaves out the include element completely when no Include is set.
            return this.Include != null;
        }

        /// <summary>
        /// Gets or sets the sheet that the accounts should be included from.
        /// </summary>
        [XmlElement("sheet")]
        public AccountSheet Sheet { get; set; }
    }
}
