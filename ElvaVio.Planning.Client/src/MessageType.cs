using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// Specifies the message type, that indicates the severity of this message.
  /// </summary>
  public enum MessageType
  {
    /// <summary>
    /// No type has been specified. Ignored by data providers.
    /// </summary>
    [XmlEnum("")]
    None,

    /// <summary>
    /// A message type that is for informational purposes only and does not affect the processing of the data sheet or report.
    /// </summary>
    [XmlEnum("INFO")]
    Info,

    /// <summary>
    /// A message type that indicates a failure in the processing of the data sheet or report.
    /// </summary>
    [XmlEnum("ERROR")]
    Error,

    /// <summary>
    /// Based on the metadata defined for this message, this message was included in the data sheet or report response as being helpful to the user, but does not affect the processing of the data sheet or report.
    /// </summary>
    [XmlEnum("WARNING")]
    Warning
  }
}
