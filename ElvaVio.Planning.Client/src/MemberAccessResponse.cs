namespace ElvaVio.Planning.Client
{
    /// <summary>
    /// Base of the responses that list members of the model (accounts, attributes, currencies,
    /// dimensions, levels, time and versions); the data caches store these.
    /// </summary>
    public abstract class MemberAccessResponse : MetadataResponse
    {
    }
}
