// Stand-in for the Windows Installer DTF InstallerException: a failed call into the installer's database.
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;

    [Serializable]
    public class InstallerException : Exception
    {
        public InstallerException(string message)
            : base(message)
        {
        }
    }
}
