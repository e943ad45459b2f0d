// Host stand-in for Windows Installer: does the installer's part for 039's custom actions. It fills an installer
// session (properties and the package's tables) from the input beside it (test-certificate.cer, connections.xml),
// calls each custom action as the installer would, and prints what the action did.
namespace InstallerHost
{
    using System;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using ElvaVio.Install.Common.CustomActions;
    using Microsoft.Deployment.WindowsInstaller;

    internal static class Program
    {
        private static int Main()
        {
            var inputFolder = AppDomain.CurrentDomain.BaseDirectory;
            var certificate = new X509Certificate2(Path.Combine(inputFolder, "test-certificate.cer"));

            using (var database = new Database())
            {
                FillTables(database, File.ReadAllBytes(Path.Combine(inputFolder, "test-certificate.cer")), certificate.Thumbprint);
                var session = new Session(database, new PrefixWriter("    log: ", Console.Out));
                session["INSTALLFOLDER"] = inputFolder;
                session["SERVERHOST"] = "localhost:8080";

                // All actions here share one session and one database and run in the order
                // written, so each sees the properties, store entries and Registry rows the
                // earlier ones left; Windows Installer runs custom actions from its sequence
                // tables instead.
                bool ok = true;
                ok &= Run("InstallCertificates", CertificateActions.InstallCertificates(session));
                ShowStore(certificate);
                ok &= Run("UninstallCertificates", CertificateActions.UninstallCertificates(session));
                ShowStore(certificate);
                ok &= Run("InstallCertificates", CertificateActions.InstallCertificates(session));
                ShowStore(certificate);
                ok &= Run("RemoveCertificates", CertificateActions.RemoveCertificates(session));
                ShowStore(certificate);

                ok &= Run("ProcessConnectionConfig", ConnectionActions.ProcessConnectionConfig(session));
                using (var view = database.OpenView("select * from `Registry`"))
                {
                    view.Execute();
                    Record row;
                    while ((row = view.Fetch()) != null)
                    {
                        Console.WriteLine("  Registry row: Root={0} Key={1} Name={2} Value={3} Component={4}", row.GetString(2), row.GetString(3), row.GetString(4), row.GetString(5), row.GetString(6));
                    }
                }

                ok &= Run("CreateUrlValues", GeneralActions.CreateUrlValues(session));
                ShowProperties(session, "PLANNINGURL", "HELPURL", "BADURL");
                ok &= Run("CreateRegistrationValues", GeneralActions.CreateRegistrationValues(session));
                ShowProperties(session, "REGISTRATIONURL", "REGISTRATIONKEY");
                ok &= Run("SetDateTimeProperties", GeneralActions.SetDateTimeProperties(session));
                ShowProperties(session, "CurrentDateTime", "CurrentDateTimeUtc");
                return ok ? 0 : 1;
            }
        }

        /// <summary>
        /// The tables an installer package would ship for these custom actions.
        /// </summary>
        private static void FillTables(Database database, byte[] certificateData, string thumbprint)
        {
            database.AddTable("Binary", "Name", "Data");
            database.AddRow("Binary", "TestCertificateBinary", certificateData);

            database.AddTable("CustomCertificate", "Id", "StoreLocation", "StoreName", "BinaryKey");
            database.AddRow("CustomCertificate", "TestCertificate.cer", "CurrentUser", "My", "TestCertificateBinary");

            database.AddTable("RemoveCertificate", "Id", "StoreLocation", "StoreName", "Thumbprint");
            database.AddRow("RemoveCertificate", "OldTestCertificate", "CurrentUser", "My", thumbprint);

            database.AddTable("ProcessConnectionConfig", "ConfigPath", "RegistryKeyPath", "ComponentName", "RequiredValueNames", "OptionalValueNames", "IsCommonConfig");
            database.AddRow("ProcessConnectionConfig", "[INSTALLFOLDER]connections.xml", @"SOFTWARE\ElvaVio\Connections", "ConnectionsComponent", "dataSourceUri=DataSourceUri,loginUrl=LoginUrl", "type=Type", "False");

            database.AddTable("Registry", "Registry", "Root", "Key", "Name", "Value", "Component_");

            database.AddTable("UrlValues", "PropertyName", "Value");
            database.AddRow("UrlValues", "PLANNINGURL", "http://[SERVERHOST]/planning/../login");
            database.AddRow("UrlValues", "HELPURL", "HTTP://LOCALHOST/help");
            database.AddRow("UrlValues", "BADURL", "not a url");

            database.AddTable("RegistrationValues", "UrlPropertyName", "UrlValue", "RegistryKeyPropertyName", "RegistryKeyValue");
            database.AddRow("RegistrationValues", "REGISTRATIONURL", "http://[SERVERHOST]/register", "REGISTRATIONKEY", @"SOFTWARE\ElvaVio\Registration");
        }

        private static bool Run(string name, ActionResult result)
        {
            Console.WriteLine("{0}: {1}", name, result);
            return result == ActionResult.Success;
        }

        private static void ShowStore(X509Certificate2 certificate)
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            var found = store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false);
            Console.WriteLine("  CurrentUser/My {0} {1} ({2})", found.Count > 0 ? "holds" : "does not hold", certificate.Subject, certificate.Thumbprint);
            store.Close();
        }

        private static void ShowProperties(Session session, params string[] names)
        {
            foreach (var name in names)
            {
                Console.WriteLine("  [{0}] = \"{1}\"", name, session[name]);
            }
        }

        private sealed class PrefixWriter : TextWriter
        {
            private readonly string prefix;
            private readonly TextWriter inner;

            public PrefixWriter(string prefix, TextWriter inner)
            {
                this.prefix = prefix;
                this.inner = inner;
            }

            public override System.Text.Encoding Encoding => this.inner.Encoding;

            public override void WriteLine(string value)
            {
                this.inner.WriteLine(this.prefix + value);
            }
        }
    }
}
