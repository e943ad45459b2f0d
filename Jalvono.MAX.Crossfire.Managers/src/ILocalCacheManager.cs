namespace Jalvono.MAX.Crossfire.Managers
{
    /// <summary>
    /// The Interface LocalCacheManager class provides an interface for application cache access.
    /// </summary>
    public interface ILocalCacheManager
    {
        #region Public Access Properties

        /// <summary>
        /// Provides the username of the current user.
        /// </summary>
        string CurrentUserName { get; }

        #endregion

    }
}
