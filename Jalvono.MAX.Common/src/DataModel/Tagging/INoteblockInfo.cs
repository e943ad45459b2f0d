/*
 * Declares a cloneable noteblock value with general and markup-specific equality checks.
 */
using System;
using Jalvono.MAX.Common.DataModel.ReviewersGuide;

namespace Jalvono.MAX.Common.DataModel.Tagging
{
    public interface INoteblockInfo : ICloneable
    {
        string Value { get; set; }
        bool Equals(object other);
        bool MarkupEquals(INoteblockInfo other);
    }
}
