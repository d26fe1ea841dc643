/*
 * Holds ViewCert objects in the order they were added and hands them out through a forward-only
 * cursor. Each step reports one entry's name, hash string and signature support as plain out
 * values.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace CAWSClient
{
	public class CertificateCollection : MarshalByRefObject
	{
		private System.Collections.ArrayList m_certs;
		private int m_pos = 0;

		public CertificateCollection()
		{
			m_certs = new System.Collections.ArrayList();
		}

		public void Add(ViewCert a_cert)
		{
			m_certs.Add(a_cert);
		}

        public void MoveFirst()
        {
            m_pos = 0;
        }

		/// <summary>
		/// Returns false and empty outputs once the cursor passes the last item. Add never resets
		/// it, so call MoveFirst to start again.
		/// </summary>
		public bool NextCertificate(out string a_certname, out string a_certhash,out bool a_signcert)
		{
			a_certname = "";
			a_certhash = "";
			a_signcert = false;
											
			if (m_pos >= m_certs.Count)
			{
				return false;
			}

			ViewCert l_cert = (ViewCert) m_certs [m_pos++];
			a_certname = l_cert.ToString();
			a_certhash = l_cert.GetCertHashString;
			a_signcert = l_cert.SupportsDigitalSignature;
			return true;
    }

		public int Count
		{
			get
			{
				return m_certs.Count;
			}
		}
	}
}
