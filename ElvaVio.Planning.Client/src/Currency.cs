namespace ElvaVio.Planning.Client
{
    using System.Collections.ObjectModel;
    using System.Xml.Serialization;

    /// <summary>
    /// Represents a Currency type from the web services
    /// </summary>
    public class Currency : IEntity
    {
        /// <summary>
        /// The unique ID of the currency
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// The code of the currency e.g. USD
        /// </summary>
        [XmlAttribute("code")]
        public string Code { get; set; }

        /// <summary>
        /// Gets the unique name.
        /// </summary>
        /// <value>The unique name.</value>
        public string UniqueName 
        { 
            get
            {
                // The code is used as the unique key, for example "USD".
                return this.Code;
            }
        }

        /// <summary>
        /// Does not exist for currency, but needed for IEntity compatibility
        /// </summary>
        public string Name
        {
            get
            {
                 return this.Code;
            }
            
        }

        /// <summary>
        /// The precision of the currency e.g. how many decimals places it allows for
        /// </summary>
        [XmlAttribute("precision")]
        public int Precision { get; set; }

        /// <summary>
        /// value indicating whether this is the reporting currency
        /// </summary>
        [XmlAttribute("isReportingCurrency")]
        public YesNo IsReportingCurrency { get; set; }

        /// <summary>
        /// The description of the currency
        /// </summary>
        [XmlAttribute("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Represents the raw response XML from the web services API exportAttributes call.
    /// </summary>
    [XmlRoot(ElementName = "response")]
    public class AttributeResponse : MemberAccessResponse
    {
        /// <summary>
        /// Gets or sets the output of the response.
        /// </summary>
        [XmlElement("output")]
        public AttributeOutput Output { get; set; }
    }


    /// <summary>
    /// Represents a collection of currencies from the web services
    /// </summary>
    public class CurrencyOutput
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CurrencyOutput"/> class.
        /// </summary>
        public CurrencyOutput()
        {
            // Created up front so that Currencies can be read without a null check.
            this.CurrencyContainer = new CurrenciesContainer();
        }

        /// <summary>
        /// Gets or sets the xml serializable container
        /// Standard convention is to have a container named after the plural of the child element, thus currencies
        /// </summary>
        [XmlElement("currencies")]
        public CurrenciesContainer CurrencyContainer { get; set; }

        /// <summary>
        /// Gets the currencies contained in this currency output.
        /// </summary>
        [XmlIgnore]
        public Collection<Currency> Currencies
        {
            get { return this.CurrencyContainer.Currencies; }
        }
    }  

    /// <summary>
    /// The call to make the exportActiveCurrencies API request
    /// Example output:
    /// 
    /// <call method="exportActiveCurrencies" callerName="OfficeConnect">
    ///		<credentials login="..." password="xxx" locale="en_US" />
    /// </call>
    /// 
    /// Example response:
    /// 
    /// 
    /// <!-- sample exportActiveCurrencies response -->
    /// <response version="1282064186838">
    /// 	<output>
    ///         <currencies>
    /// 		    <currency id="1" code="USD" precision="2" isReportingCurrency="yes" description="US Dollar"/>
    /// 		    <currency id="2" code="EUR" precision="2" isReportingCurrency="no" description="Euro"/>
    ///         </currencies>
    /// 	</output>
    /// </response>
    /// </summary>
    [XmlRoot(ElementName = "call")]
    public class CurrencyRequest : Request<CurrencyResponse>
    {
        /// <summary>
        /// The name of the exportActiveCurrencies API method.
        /// </summary>
        internal const string ApiName = "exportActiveCurrencies";

        /// <summary>
        /// Gets the method name when sent to the web services.
        /// </summary>
        protected override string InternalMethodName
        {
            get { return ApiName; }
        }
    }

    /// <summary>
    /// Represents the raw response XML from the web services API exportActiveCurrencies call.
    /// </summary>
    [XmlRoot(ElementName = "response")]
    public class CurrencyResponse : MemberAccessResponse
    {
        /// <summary>
        /// Gets or sets the output of the response.
        /// </summary>
        [XmlElement("output")]
        public CurrencyOutput Output { get; set; }
    }
}
