// Stand-in for Microsoft WSE 2.0 (Microsoft.Web.Services2.Security.X509): certificates and the
// certificate store, handed on to System.Security.Cryptography.X509Certificates.
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Microsoft.Web.Services2.Security.X509
{
    /// <summary>
    /// Keeps the certificate it is made from, with its private key, for signing.
    /// </summary>
    public class X509Certificate : System.Security.Cryptography.X509Certificates.X509Certificate
    {
        private X509Certificate2 m_certificate;

        public X509Certificate(X509Certificate2 a_certificate) : base(a_certificate)
        {
            m_certificate = a_certificate;
        }

        internal X509Certificate2 Certificate2
        {
            get { return m_certificate; }
        }

        /// <summary>
        /// The subject's common name.
        /// </summary>
        public string SimpleDisplayName
        {
            get { return m_certificate.GetNameInfo(X509NameType.SimpleName, false); }
        }

        /// <summary>
        /// True unless a key usage extension leaves out digitalSignature.
        /// </summary>
        public bool SupportsDigitalSignature
        {
            get
            {
                foreach (X509Extension extension in m_certificate.Extensions)
                {
                    X509KeyUsageExtension usage = extension as X509KeyUsageExtension;
                    if (usage != null)
                    {
                        return (usage.KeyUsages & X509KeyUsageFlags.DigitalSignature) != 0;
                    }
                }
                return true;
            }
        }
    }

    public class X509CertificateStore
    {
        private X509Store m_store;

        private X509CertificateStore(X509Store a_store)
        {
            m_store = a_store;
        }

        public static X509CertificateStore CurrentUserStore(string a_name)
        {
            return new X509CertificateStore(new X509Store(a_name, StoreLocation.CurrentUser));
        }

        public bool OpenRead()
        {
            try
            {
                m_store.Open(OpenFlags.ReadOnly);
            }
            catch (CryptographicException)
            {
                return false;
            }
            return true;
        }

        public ArrayList Certificates
        {
            get
            {
                ArrayList certificates = new ArrayList();
                foreach (X509Certificate2 certificate in m_store.Certificates)
                {
                    certificates.Add(new X509Certificate(certificate));
                }
                return certificates;
            }
        }

        public void Close()
        {
            m_store.Close();
        }
    }
}
