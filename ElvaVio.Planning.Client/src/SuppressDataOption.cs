using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// Each option is written as a numeric code from "0" to "2". None is written as an empty string.
  /// </summary>
  public enum SuppressDataOption
  {
    /// <summary>
    /// No suppressed data option has been specified.
    /// </summary>
    [XmlEnum("")]
    None,

    /// <summary>
    /// Suppress nothing.
    /// </summary>
    [XmlEnum("0")]
    SuppressNothing,

    /// <summary>
    /// Suppress blank data.
    /// </summary>
    [XmlEnum("1")]
    SuppressBlank,

    /// <summary>
    /// Suppress zero and blank data.
    /// </summary>
    [XmlEnum("2")]
    SuppressZeroBlank,

    /// <summary>
    /// Return only non-empty data: the same as <see cref="SuppressBlank"/>.
    /// </summary>
    [XmlIgnore]
    NonEmpty = SuppressBlank,

    /// <summary>
    /// Return only non-zero data: the same as <see cref="SuppressZeroBlank"/>.
    /// </summary>
    [XmlIgnore]
    NonZero = SuppressZeroBlank
  }
}
