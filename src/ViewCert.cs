/*
 * Wraps an X509 certificate for display. It shows the certificate's simple name, or a fixed
 * fallback text when there is no certificate. It also exposes the certificate, its hash string and
 * its signature support.
 */
using Microsoft.Web.Services2.Security.X509;

public class ViewCert
{
    private X509Certificate mCert;


    public ViewCert(X509Certificate cert)
    {
        mCert = cert;
    }

    public override string ToString()
    {
        if (mCert != null)
        {
            return mCert.SimpleDisplayName;
        }
        return "Certifikát neexistuje";
    }

    public X509Certificate GetCert()
    {
        return mCert;
    }

    public bool SupportsDigitalSignature
    {
        get { return mCert.SupportsDigitalSignature; }
    }

    public string GetCertHashString
    {
        get { return mCert.GetCertHashString(); }
    }
}
