using System;

namespace Jalvono.MAX.Common.Data.Security
{
    /// <summary>
    /// Represents all of the valid roles for a Crossfire user
    /// </summary>
    [Serializable]
    public static class Role
    {
        /// <summary>
        /// Display names matched as strings, so changing the text changes which role matches.
        /// </summary>
        public const string ADMINISTRATOR_ROLE_NAME = @"Administrator";
        public const string CROSSTAG_DESIGNER_ROLE_NAME = @"CrossTag Designer";
        public const string CROSSFIRE_DESIGNER_ROLE_NAME = @"Adaptive Builder";
        public const string CONTENT_AUTHOR_ROLE_NAME = @"Content Author";
        public const string BRITEREL_EDITOR_ROLE_NAME = @"Editor";
    }
}
