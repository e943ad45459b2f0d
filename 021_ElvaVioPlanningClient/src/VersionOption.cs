namespace ElvaVio.Planning.Client
{
  /// <summary>
  /// This enum has no XmlEnum attributes, so values serialize by their member names.
  /// </summary>
  public enum VersionOption
  {
    None,
    All,
    Single
  }
}
