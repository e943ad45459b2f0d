using System;

namespace ElvaVio.Reporting.DataAdapter
{
    /// <summary>
    /// Describes a set of element types of which every value request needs at least one (see
    /// <see cref="ReportElementType.RequiredTypeSetInfo"/>). Types that give the same key form one set.
    /// </summary>
    public class RequiredElementTypeSetInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RequiredElementTypeSetInfo"/> class.
        /// </summary>
        /// <param name="key">The key of the set.</param>
        /// <param name="errorMessage">The message shown when a request has none of the types.</param>
        public RequiredElementTypeSetInfo(Guid key, string errorMessage)
        {
            this.Key = key;
            this.ErrorMessage = errorMessage;
        }

        public Guid Key { get; }

        public string ErrorMessage { get; }
    }
}
