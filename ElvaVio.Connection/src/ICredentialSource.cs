namespace ElvaVio.Connection
{
    /// <summary>
    /// Marks the source of the data a <see cref="CredentialFactory"/> creates a credential from,
    /// such as a user name and password or a login web page.
    /// </summary>
    public interface ICredentialSource
    {
    }
}
