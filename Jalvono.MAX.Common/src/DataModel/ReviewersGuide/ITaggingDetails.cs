/*
 * Declares tagging detail values keyed by ReviewDetailField and added through AddField.
 */
using System.Collections.Generic;

namespace Jalvono.MAX.Common.DataModel.ReviewersGuide
{
    public interface ITaggingDetails
    {
        void AddField(ReviewDetailField reviewDetailField, string value);
        IDictionary<ReviewDetailField, string> Fields { get; }
    }
}
