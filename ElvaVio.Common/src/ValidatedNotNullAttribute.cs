using System;

namespace ElvaVio.Common
{
    /// <summary>
    /// Tells code analysis that the marked parameter is checked for null by the method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class ValidatedNotNullAttribute : Attribute
    {
    }
}
