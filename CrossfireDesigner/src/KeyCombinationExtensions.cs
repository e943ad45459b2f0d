/*
 * Attaches shortcut actions to a keyboard event source. Combinations are grouped by trigger key
 * once; on each key down the handler looks up the pressed key, keeps the longest combination whose
 * held keys are all down, runs its action and uses the result to mark the key handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CrossfireDesigner
{
    public static class KeyCombinationExtensions
    {
        public static void OnCombination(
            this IKeyboardEvents source,
            IEnumerable<KeyValuePair<Combination, Func<bool>>> map)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            // Grouping first lets several combinations share a trigger without a duplicate-key
            // error in ToDictionary, and makes each key down a single lookup; a null map throws
            // here.
            var watchlists = map
                .GroupBy(k => k.Key.TriggerKey)
                .ToDictionary(g => g.Key, g => g.ToArray());

            source.KeyDown += (sender, e) =>
            {
                if (!watchlists.TryGetValue(e.KeyCode, out var candidates))
                    return;

                var state = KeyboardState.RetrieveCurrentState();

                Func<bool> action = null;
                var length = 0;
                foreach (var item in candidates)
                {
                    var allMatch = item.Key.KeyboardKeys.All(state.IsDown);
                    // With <= a later candidate of equal length replaces an earlier one, so the
                    // last of equally long matches wins; a combination with no held keys matches
                    // whenever its trigger is pressed, because All is true on an empty set.
                    if (allMatch && length <= item.Key.KeyboardKeysLength)
                    {
                        length = item.Key.KeyboardKeysLength;
                        action = item.Value;
                    }
                }

                if (action != null)
                {
                    e.Handled = action();
                }
            };
        }
    }
}
