using System;

namespace ElvaVio.OfficeConnect.Common
{
    /// <summary>
    /// What <see cref="OfficeHelper"/> found out about one Office application on this machine.
    /// Version and Location stay null when the application isn't installed.
    /// </summary>
    public class ApplicationInfo
    {
        public string Name { get; set; }

        public string Identifier { get; set; }

        public string DefaultProgId { get; set; }

        public string ExecutableName { get; set; }

        public string Location { get; set; }

        public Version Version { get; set; }

        public bool Is64Bit { get; set; }
    }
}
