namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Shared XML element and attribute names. Readers and writers must use the same value.
    /// </summary>
    internal static class XmlNames
    {
        public const string Code = "code";
        /// <summary>
        /// Tier and Rollup read and write child elements under this short name.
        /// </summary>
        public const string Element = "el";
        public const string Id = "id";
        public const string Label = "label";
        public const string Name = "name";
        public const string ShortName = "shortName";
        public const string Type = "type";
        public const string SequenceNumber = "seqNo";
        public const string Include = "include";
        public const string InaccessibleValues = "inaccessibleValues";
        public const string Uncategorized = "uncategorized";
    }
}
