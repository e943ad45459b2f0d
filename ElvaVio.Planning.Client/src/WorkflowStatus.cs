using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// Each status is written as a single-letter code.
  /// </summary>
  public enum WorkflowStatus
  {
    /// <summary>
    /// No type has been specified.
    /// </summary>
    [XmlEnum("")]
    None,

    [XmlEnum("I")]
    InProgress,

    [XmlEnum("S")]
    Submitted,

    [XmlEnum("R")]
    Rejected,

    [XmlEnum("A")]
    Approved,

    [XmlEnum("L")]
    Locked
  }
}
