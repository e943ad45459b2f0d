/*
 * Sets the design template's ignore-events flag for the length of one action, then restores the
 * flag's prior value even if the action throws.
 */
using System;
namespace Jalvono.MAX.Client.DocumentInterface.ApplicationInterfaces
{
    public static class IDesignTemplateExtensions
    {
        /// <summary>
        /// Executes an action without triggering events
        /// </summary>
        public static void ExecuteWithoutEvents(this IDesignTemplate designTemplate, Action action)
        {
            if (designTemplate == null)
                throw new ArgumentNullException(nameof(designTemplate));
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            bool originalValue;
            designTemplate.SetIgnoreEvents(true, out originalValue);
            try
            {
                action();
            }
            finally
            {
                bool originalValueUnused;
                // The prior value reported at entry is passed back, not false, so a nested call
                // keeps an outer caller's event suppression in place.
                designTemplate.SetIgnoreEvents(originalValue, out originalValueUnused);
            }
        }
    }
}
