// Stand-in for the Windows Installer DTF CustomActionAttribute: marks a method the installer calls as a custom action.
namespace Microsoft.Deployment.WindowsInstaller
{
    using System;

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CustomActionAttribute : Attribute
    {
    }
}
