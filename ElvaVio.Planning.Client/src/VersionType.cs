using System.Xml.Serialization;

namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// The type of element for the specified ID. Best practices suggest specifying this value for maximum performance during the conversion of the id into an element.
  /// </summary>
  public enum VersionType
  {
    /// <summary>
    /// The type of the element is not specified.
    /// </summary>
    [XmlEnum("")]
    None,

    /// <summary>
    /// The type of element is an actual version, which has a consistent busiess meaning.
    /// </summary>
    [XmlEnum("ACTUALS")]
    Actuals,

    /// <summary>
    /// The type of element is a journal entry, which may be created, edited and deleted.
    /// </summary>
    [XmlEnum("JOURNAL_ENTRY")]
    JournalEntry,

    /// <summary>
    /// The type of element is a planning, budget or forecast version, which may be created, edited and deleted.
    /// </summary>
    [XmlEnum("PLANNING")]
    Planning,

    /// <summary>
    /// The type of element is version folder, which contains journal entries, planning or actual versions and other version folders.
    /// </summary>
    [XmlEnum("VERSION_FOLDER")]
    Folder,

    /// <summary>
    /// A group of versions: the same as <see cref="Folder"/>.
    /// </summary>
    [XmlIgnore]
    Group = Folder,

    /// <summary>
    /// An operative plan: the same as <see cref="Planning"/>.
    /// </summary>
    [XmlIgnore]
    OperativePlan = Planning
  }
}
