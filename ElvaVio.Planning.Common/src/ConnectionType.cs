namespace ElvaVio.Planning.Common
{
    /// <summary>
    /// The kind of service a connection signs in to, as told by ConnectionInfoTypeHelper.
    /// </summary>
    internal enum ConnectionType
    {
        Planning,
        Financials
    }
}
