/*
 * Adds and removes X.509 certificates in Windows certificate stores during an installation, driven
 * by rows of the installer database. Each public custom action wraps its work in TryCustomAction,
 * so any exception that escapes is logged and reported as Failure. GetCertificates turns table
 * rows into CertificateItem objects. For CustomCertificate it extracts each certificate from the
 * Binary table to a file next to this assembly and loads it; for RemoveCertificate it reads only a
 * stored thumbprint. The install action and both removal actions then open each item's store
 * read-write, look the certificate up by thumbprint and close the store again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Deployment.WindowsInstaller;
using static ElvaVio.Install.Common.CustomActions.Utility;

namespace ElvaVio.Install.Common.CustomActions
{
    public static class CertificateActions
    {
        /// <summary>
        /// One certificate row. Certificate is filled only when reading CustomCertificate and
        /// Thumbprint only when reading RemoveCertificate, so code that uses either must allow for
        /// the other being null.
        /// </summary>
        private class CertificateItem
        {
            public string Id { get; set; }
            public StoreName StoreName { get; set; }
            public StoreLocation StoreLocation { get; set; }
            public string Thumbprint { get; set; }
            public X509Certificate2 Certificate { get; set; }
        }

        [CustomAction]
        public static ActionResult InstallCertificates(Session session)
        {
            if (session == null) { throw new ArgumentNullException(nameof(session)); }

            session.Log("Starting {0} action...", nameof(InstallCertificates));

            return TryCustomAction(session, () =>
            {
                // The whole list is built before anything is installed. If GetCertificates returns
                // null after a bad row, the foreach throws and TryCustomAction turns that into
                // Failure with no certificate installed.
                var certificates = GetCertificates(session);
                foreach (var certificateItem in certificates)
                {
                    X509Store store = new X509Store(certificateItem.StoreName, certificateItem.StoreLocation);
                    try
                    {
                        store.Open(OpenFlags.ReadWrite);

                        // validOnly is false, so a matching certificate counts as installed even
                        // if it is expired or untrusted; the thumbprint comes from the loaded
                        // file.
                        var installedCerts = store.Certificates.Find(X509FindType.FindByThumbprint, certificateItem.Certificate.Thumbprint, false);

                        if (installedCerts.Count > 0)
                        {
                            session.Log("Certificate '{0}' is already installed.", certificateItem.Id);
                            // continue still runs the finally block, so the store is closed before
                            // the next item.
                            continue;
                        }

                        store.Add(certificateItem.Certificate);
                        session.Log("Certificate '{0}' was installed successfully.", certificateItem.Id);
                    }
                    catch (System.Security.SecurityException ex)
                    {
                        session.Log("An exception occurred while installing certificate '{0}'. Exception details: {1}", certificateItem.Id, ex.ToString());
                        // The first store or crypto error ends the action; certificates added
                        // earlier in the loop stay in their stores.
                        return ActionResult.Failure;
                    }
                    catch (System.Security.Cryptography.CryptographicException ex)
                    {
                        session.Log("An exception occurred while installing certificate '{0}'. Exception details: {1}", certificateItem.Id, ex.ToString());
                        return ActionResult.Failure;
                    }
                    finally
                    {
                        store?.Close();
                    }
                }
                return ActionResult.Success;
            });
        }

        /// <summary>
        /// Reads CustomCertificate again and removes store entries matching the thumbprints of the
        /// extracted files; any caught store error fails the action.
        /// </summary>
        [CustomAction]
        public static ActionResult UninstallCertificates(Session session)
        {
            if (session == null) { throw new ArgumentNullException(nameof(session)); }

            session.Log("Starting {0} action...", nameof(UninstallCertificates));

            return TryCustomAction(session, () =>
            {
                return RemoveCertificates(session, false, true);
            });
        }

        /// <summary>
        /// Removes certificates listed by thumbprint in RemoveCertificate. Store errors are logged
        /// and the next row is tried, so this fails only on an exception that escapes to
        /// TryCustomAction.
        /// </summary>
        [CustomAction]
        public static ActionResult RemoveCertificates(Session session)
        {
            if (session == null) { throw new ArgumentNullException(nameof(session)); }

            session.Log("Starting {0} action...", nameof(RemoveCertificates));

            return TryCustomAction(session, () =>
            {
                return RemoveCertificates(session, true, false);
            });
        }

        /// <summary>
        /// Shared removal loop. isRemoveMode picks the source table in GetCertificates, and
        /// failOnError decides whether a caught store error ends the loop with Failure or is only
        /// logged.
        /// </summary>
        private static ActionResult RemoveCertificates(Session session, bool isRemoveMode, bool failOnError)
        {
            var certificates = GetCertificates(session, removeTask: isRemoveMode);
            foreach (var certificateItem in certificates)
            {
                X509Store store = new X509Store(certificateItem.StoreName, certificateItem.StoreLocation);
                try
                {
                    store.Open(OpenFlags.ReadWrite);

                    // Items from CustomCertificate carry a loaded certificate and items from
                    // RemoveCertificate only a thumbprint string, so the lookup falls back from
                    // one to the other.
                    var installedCerts = store.Certificates.Find(X509FindType.FindByThumbprint, certificateItem.Certificate?.Thumbprint ?? certificateItem.Thumbprint, false);

                    if (installedCerts.Count > 0)
                    {
                        // RemoveRange takes out every match, so all copies with the same
                        // thumbprint go together; finding no match is not an error.
                        store.RemoveRange(installedCerts);
                        session.Log("Removed certificate '{0}'.", certificateItem.Id);
                    }
                }
                catch (System.Security.SecurityException ex)
                {
                    session.Log("An exception occurred while removing certificate '{0}'. Exception details: {1}", certificateItem.Id, ex.ToString());
                    if (failOnError) { return ActionResult.Failure; }
                }
                catch (System.Security.Cryptography.CryptographicException ex)
                {
                    session.Log("An exception occurred while removing certificate '{0}'. Exception details: {1}", certificateItem.Id, ex.ToString());
                    if (failOnError) { return ActionResult.Failure; }
                }
                finally
                {
                    store?.Close();
                }
            }
            return ActionResult.Success;
        }

        /// <summary>
        /// Reads every row of the chosen table into a list. It returns null as soon as any row has
        /// an unparsable store value or a binary that can't be extracted, and rows read before that
        /// are dropped too.
        /// </summary>
        private static List<CertificateItem> GetCertificates(Session session, bool removeTask = false)
        {
            using (var view = session.Database.OpenView(removeTask ? "select `Id`, `StoreLocation`, `StoreName`, `Thumbprint` from `RemoveCertificate`" : "select `Id`, `StoreLocation`, `StoreName`, `BinaryKey` from `CustomCertificate`"))
            {
                if (view == null)
                {
                    session.Log("Unable to open view into the certificate table.");
                    return null;
                }
                var certificates = new List<CertificateItem>();

                view.Execute();
                Record record = view.Fetch();
                while (record != null)
                {
                    // Columns are Id, StoreLocation, StoreName, then Thumbprint or BinaryKey
                    // depending on the table.
                    string certificateId = record.GetString(1);

                    var certificateItem = new CertificateItem
                    {
                        Id = certificateId
                    };

                    if(removeTask)
                    {
                        certificateItem.Thumbprint = record.GetString(4);
                    }

                    // Enum.TryParse here is case-sensitive on member names, so 'LocalMachine'
                    // parses and 'localmachine' does not; a numeric string is also accepted.
                    if (!Enum.TryParse(record.GetString(2), out StoreLocation storeLocation))
                    {
                        session.Log("Invalid StoreLocation value for certificate {0}.", certificateId);
                        return null;
                    }
                    certificateItem.StoreLocation = storeLocation;

                    if (!Enum.TryParse(record.GetString(3), out StoreName storeName))
                    {
                        session.Log("Invalid StoreName value for certificate {0}.", certificateId);
                        return null;
                    }
                    certificateItem.StoreName = storeName;

                    if(!removeTask)
                    {
                        // The certificate file is written into the assembly's own directory, named
                        // after the row Id, and then loaded from that same path.
                        if (!ExtractBinary(session.Database, record.GetString(4), Path.Combine(InstallationPath, certificateId)))
                        {
                            session.Log("Unable to retrieve certificate file from the database for {0}.", certificateId);
                            return null;
                        }

                        certificateItem.Certificate = new X509Certificate2(Path.Combine(InstallationPath, certificateId));
                    }

                    certificates.Add(certificateItem);

                    record = view.Fetch();
                }

                return certificates;
            }
        }
    }
}
