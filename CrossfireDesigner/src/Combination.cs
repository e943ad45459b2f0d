/*
 * Models a key combination made of zero or more held keys plus one trigger key, read from and
 * written as Keys names joined by plus signs. The trigger is normalized so left and right modifier
 * keys become their modifier flag, while the held keys keep their parsed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CrossfireDesigner
{
    public class Combination
    {
        private readonly IEnumerable<Keys> keyboardKeys;

        private Combination(Keys triggerKey, IEnumerable<Keys> keyboardKeys)
        {
            this.TriggerKey = triggerKey.Normalize();
            this.keyboardKeys = keyboardKeys;
        }

        public Keys TriggerKey { get; }

        public IEnumerable<Keys> KeyboardKeys
        {
            get { return this.keyboardKeys; }
        }

        public int KeyboardKeysLength => this.keyboardKeys.Count();

        public override string ToString()
        {
            return string.Join("+", this.KeyboardKeys.Concat(Enumerable.Repeat(this.TriggerKey, 1)));
        }

        public static Combination FromString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException(nameof(value));
            }

            // The Select is lazy and runs when the stack is built; Enum.Parse throws for any token
            // that is not a Keys name, including the empty token produced by "A++B".
            var data = value.Split('+')
                .Select(p => Enum.Parse(typeof(Keys), p))
                .Cast<Keys>();

            // A stack built from a sequence pushes in order, so Pop returns the last token as the
            // trigger and the rest enumerate reversed: "Control+Shift+K" gives trigger K and held
            // keys Shift, Control.
            var stack = new Stack<Keys>(data);
            Keys trigger = stack.Pop();

            return new Combination(trigger, stack);
        }
    }
}
