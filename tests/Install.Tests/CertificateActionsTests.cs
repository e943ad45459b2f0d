namespace Install.Tests
{
    using System;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using ElvaVio.Install.Common.CustomActions;
    using Microsoft.Deployment.WindowsInstaller;
    using Xunit;

    /// <summary>
    /// The certificate actions on the current user's store (under ~/.mono on Mono); each test leaves it as it was.
    /// </summary>
    public class CertificateActionsTests : IDisposable
    {
        /// <summary>
        /// The certificate file is copied beside the test assembly.
        /// </summary>
        private readonly byte[] certificateData = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test-certificate.cer"));
        private readonly X509Certificate2 certificate;

        public CertificateActionsTests()
        {
            this.certificate = new X509Certificate2(this.certificateData);
        }

        public void Dispose()
        {
            // Every copy with this thumbprint is removed, so a failed test leaves nothing behind.
            // Passing false to Find keeps certificates that do not validate.
            WithStore(store => store.RemoveRange(store.Certificates.Find(X509FindType.FindByThumbprint, this.certificate.Thumbprint, false)));
        }

        [Fact]
        public void InstallCertificatesAddsTheBinaryCertificateOnce()
        {
            var session = this.CreateSession("CurrentUser", "TestCertificateBinary");

            Assert.Equal(ActionResult.Success, CertificateActions.InstallCertificates(session));
            // Installing twice succeeds and still leaves a single copy.
            Assert.Equal(ActionResult.Success, CertificateActions.InstallCertificates(session));

            Assert.Equal(1, this.CountInStore());
        }

        [Fact]
        public void UninstallCertificatesRemovesTheInstalledCertificate()
        {
            var session = this.CreateSession("CurrentUser", "TestCertificateBinary");
            // The certificate is put into the store directly, so only the uninstall is exercised.
            WithStore(store => store.Add(this.certificate));

            Assert.Equal(ActionResult.Success, CertificateActions.UninstallCertificates(session));

            Assert.Equal(0, this.CountInStore());
        }

        [Fact]
        public void RemoveCertificatesRemovesByThumbprint()
        {
            var session = this.CreateSession("CurrentUser", "TestCertificateBinary");
            // A RemoveCertificate row names the certificate by thumbprint alone, with no binary.
            session.Database.AddRow("RemoveCertificate", "Old", "CurrentUser", "My", this.certificate.Thumbprint);
            WithStore(store => store.Add(this.certificate));

            Assert.Equal(ActionResult.Success, CertificateActions.RemoveCertificates(session));

            Assert.Equal(0, this.CountInStore());
        }

        [Theory]
        [InlineData("currentUser", "TestCertificateBinary")]
        [InlineData("CurrentUser", "NoSuchBinary")]
        public void InstallCertificatesFailsOnABadRow(string storeLocation, string binaryKey)
        {
            var session = this.CreateSession(storeLocation, binaryKey);

            Assert.Equal(ActionResult.Failure, CertificateActions.InstallCertificates(session));

            // A failed install adds nothing to the store.
            Assert.Equal(0, this.CountInStore());
        }

        private Session CreateSession(string storeLocation, string binaryKey)
        {
            var database = new Database();
            database.AddTable("Binary", "Name", "Data");
            database.AddRow("Binary", "TestCertificateBinary", this.certificateData);
            database.AddTable("CustomCertificate", "Id", "StoreLocation", "StoreName", "BinaryKey");
            database.AddRow("CustomCertificate", "TestCertificate.cer", storeLocation, "My", binaryKey);
            database.AddTable("RemoveCertificate", "Id", "StoreLocation", "StoreName", "Thumbprint");
            return new Session(database, null);
        }

        private int CountInStore()
        {
            int count = 0;
            // The count is captured by the closure because WithStore returns nothing.
            WithStore(store => count = store.Certificates.Find(X509FindType.FindByThumbprint, this.certificate.Thumbprint, false).Count);
            return count;
        }

        private static void WithStore(Action<X509Store> action)
        {
            // CurrentUser and My match the store named in every row the sessions create.
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            // ReadWrite is needed for Add and Remove. The store is closed even when the action
            // throws.
            store.Open(OpenFlags.ReadWrite);
            try
            {
                action(store);
            }
            finally
            {
                store.Close();
            }
        }
    }
}
