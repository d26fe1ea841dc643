using System.Net;
using System.Security.Cryptography.X509Certificates;
namespace CAWSClient
{
	/// <summary>
	/// Certificate policy that accepts only server certificates
	/// for which no validation problem was reported.
	/// </summary>
	public class TrustAllCertificatePolicy : System.Net.ICertificatePolicy
	{
		public TrustAllCertificatePolicy()
		{
		}


		#region ICertificatePolicy Members

		/// <summary>
		/// Only a problem code of zero accepts the certificate. Any nonzero code rejects it and the
		/// request fails.
		/// </summary>
		public bool CheckValidationResult(ServicePoint sp, X509Certificate cert, WebRequest req, int problem)
		{
			return problem == 0;
		}
		#endregion
	}
}
