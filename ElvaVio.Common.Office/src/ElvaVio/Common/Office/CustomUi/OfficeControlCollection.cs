/*
 * Collection of controls keyed by Id, so GetControl can find a control by its id. Adding a null
 * control throws from GetKeyForItem, and adding a second control with an existing Id throws,
 * because KeyedCollection rejects duplicate keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElvaVio.Common.Office.CustomUi
{
    public class OfficeControlCollection : KeyedCollection<string, OfficeControl>
    {
        protected override string GetKeyForItem(OfficeControl item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            return item.Id;
        }

        public void Add(IEnumerable<OfficeControl> controls)
        {
            if (controls == null)
                throw new ArgumentNullException(nameof(controls));

            foreach (var control in controls)
            {
                // Stops at the first null or duplicate, keeping the controls added before it.
                Add(control);
            }
        }

        public OfficeControl GetControl(string id)
        {
            OfficeControl control = null;
            // With the default threshold, KeyedCollection creates Dictionary only on the first
            // add, so an empty collection returns null here.
            if (this.Dictionary != null)
            {
                // An unknown id leaves control null, and a null id throws from TryGetValue.
                this.Dictionary.TryGetValue(id, out control);
            }
            return control;
        }
    }
}
