namespace ElvaVio.Planning.Client
{
    using System.Xml.Serialization;

    /// <summary>
    /// Defines a request for secured dimensions.
    /// </summary>
    [XmlRoot("call")]
    public class SecuredDimensionsRequest : Request<SecuredDimensionsResponse>
    {
        internal const string ApiName = "exportSecuredDimensions";

        /// <summary>
        /// Gets the method name.
        /// </summary>
        protected override string InternalMethodName
        {
            // The method name sent in the call comes from ApiName, so changing the constant
            // changes the call itself.
            get { return ApiName; }
        }

        /// <summary>
        /// Gets or sets the Secured Dimensions Options.
        /// </summary>
        [XmlElement("options")]
        public SecuredDimensionOptions Options { get; set; }
    }
}
