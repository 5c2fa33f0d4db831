/*
 * Obtains an X509 certificate into Cert and installs it, with a logger for output.
 */
using System.Security.Cryptography.X509Certificates;

namespace DisablePELLEZOAddin
{
    internal interface ICertInstaller
    {
        bool InstallCert();
        bool GetCert();
        X509Certificate2 Cert { get; set; }
        IConsoleLogger Logger { get; }
    }
}
