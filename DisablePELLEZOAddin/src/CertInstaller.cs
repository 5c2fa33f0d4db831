using System;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace DisablePELLEZOAddin
{
    /// <summary>
    /// Loads the publisher certificate embedded in this assembly and adds it to the LocalMachine
    /// TrustedPublisher and AuthRoot stores. Writing to LocalMachine stores usually needs
    /// administrator rights.
    /// </summary>
    class CertInstaller : ICertInstaller
    {
        public CertInstaller(IConsoleLogger logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Small little wrapper for storing the extracted X509 certificate
        /// </summary>
        public X509Certificate2 Cert { get; set; }

        public IConsoleLogger Logger { get; private set; }

        /// <summary>
        /// Extracts the embedded cert from out assembly
        /// </summary>
        /// <returns></returns>
        public bool GetCert()
        {
            // load embedded resources 
            string[] resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();

            // find resurce name that ends in certificate name, should be the only cert there
            string resourceName = string.Empty;
            // The first resource whose name ends with the certificate file name is taken, ignoring
            // case. The resource prefix depends on the default namespace, so only the ending is
            // compared.
            foreach (string r in resources)
            {
                if (r.EndsWith("dalsarex.cer", StringComparison.InvariantCultureIgnoreCase))
                {
                    resourceName = r;
                    break;
                }
            }

            if (string.IsNullOrEmpty(resourceName))
            {
                Logger.WriteError("Digital certificate not found in assembly");
                return false;
            }

            try
            {
                // get an x509 cert using the stream
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    // copy to byte data and then try to make cert
                    var data = new byte[(int)stream.Length];
                    // A single Read call can return fewer bytes than asked for. This relies on
                    // a manifest resource stream returning the whole content at once.
                    stream.Read(data, 0, data.Length);
                    try
                    {
                        Cert = new X509Certificate2(data);
                    }
                    catch(Exception ex)
                    {
                        Logger.WriteError("Unable to extract certificate from assembly: [" + ex.Message + "]");
                        return false;
                    }
                }

                if (Cert == null)
                {
                    Logger.WriteError("Extract of certificate from assembly failed");
                    return false;
                }
            }
            catch(Exception ex)
            {
                Logger.WriteError("Error while extracting digital certificate: [" + ex.Message + "]");
                return false;
            }

            Logger.WriteSuccess("Extracted digital certificate OK from assembly.", doAddLineFirst: true);
            return true;
        }


        /// <summary>
        /// Install the cert and writes errors
        /// </summary>
        /// <returns></returns>
        public bool InstallCert()
        {
            // Short-circuits, so nothing is written to any store unless the certificate was
            // extracted.
            if (GetCert() && InstallCertificate())
            {
                return true; // successfully installed!
            }

            return false; // something failed so don't install cert as couldn't get it 
        }

        /// <summary>
        /// Install the cert to the local computer
        /// </summary>
        /// <returns></returns>
        private bool InstallCertificate()
        {
            // trusted pub just trusts that cert was from PELLEZO distributor
            // trusted root trusts all certificates issued by PELLEZO distributor
            List<StoreName> storeTypes = new List<StoreName>();
            storeTypes.Add(StoreName.TrustedPublisher);
            storeTypes.Add(StoreName.AuthRoot);

            // Stops at the first store that fails. A failure in AuthRoot leaves the certificate
            // already added to TrustedPublisher.
            foreach (StoreName storeName in storeTypes)
            {
                try
                {
                    // add cert to store
                    X509Store store = new X509Store(storeName, StoreLocation.LocalMachine);
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(Cert);

                    // detach
                    store.Close();
                }
                catch (Exception ex)
                {
                    Logger.WriteError("Problem adding digital cert to store [" + Enum.GetName(typeof(StoreName), storeName) + "] - [" + ex.Message + "]");
                    return false;
                }

            }

            return true;
        }
    }
}
