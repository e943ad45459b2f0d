namespace ElvaVio.Common
{
    /// <summary>
    /// Lets a called method tell its caller to cancel what it is doing.
    /// </summary>
    public sealed class SimpleCancellationToken
    {
        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            this.IsCanceled = true;
        }
    }
}
