namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// This enum has no XmlEnum attributes, so values serialize by their member names.
  /// </summary>
  public enum VersionOption
  {
    None,
    All,
    Single,

    /// <summary>
    /// The version used for integration.
    /// </summary>
    Integration,

    /// <summary>
    /// The version the server picks: the same as <see cref="None"/>, so no option is written.
    /// </summary>
    Default = None
  }
}
