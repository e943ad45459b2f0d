using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// Specifies elements filtering for the calling user or a specific logon id.
  /// </summary>
  public enum SecuredDimensionsFilterByType
  {
    /// <summary>
    /// No filtering type specified.
    /// </summary>
    [XmlEnum("")]
    None,

    /// <summary>
    /// Filter secured dimensions by a specific user id.
    /// </summary>
    [XmlEnum("user")]
    User,

    /// <summary>
    /// Filter secured dimensions for all user in this company.
    /// </summary>
    [XmlEnum("company")]
    Company
  }
}
