/*
 * Serializable workspace container for the user's system preferences, starting with a default
 * SystemPreferences instance that the setter can replace.
 */
using System;
using System.Windows.Forms;

namespace Jalvono.MAX.Crossfire.Data
{
    [Serializable]
    public class MyWorkspace
    {
        private SystemPreferences mySystemPreferences = new SystemPreferences();
        public SystemPreferences MySystemPreferences { get { return mySystemPreferences; } set { mySystemPreferences = value; } }

        public MyWorkspace()
        {
        }
    }
}
