using System;
using System.IO;
using System.Reflection;
using ElvaVio.Common;
using ElvaVio.OfficeConnect.Windows.ProductUpdate;

namespace ElvaVio.OfficeConnect.Windows.UpdateLauncher
{
    /// <summary>
    /// Downloads and installs a product update, then starts the application again. Started by
    /// <c>ProductUpdater</c> from a temporary folder with the arguments of <see cref="UpdateParameters"/>.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The launcher works in its own folder, where its configuration writes its log (UpdateLauncher.log).
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Logger.WriteInformation("Update started: " + string.Join(" ", args));
            var parameters = UpdateParameters.FromArray(args);

            // Only the launcher and the update libraries are copied beside it: any other assembly they need
            // is loaded from the application's folder.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                var path = Path.Combine(parameters.AssemblyFolderPath, new AssemblyName(e.Name).Name + ".dll");

                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            };

            using (var updateManager = new UpdateManager(parameters))
            {
                updateManager.StartUpdate();
            }
        }
    }
}
