using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace CAWSClient.Tests
{
    /// <summary>
    /// Paths of the checkout and the test certificates of stubs/certs.
    /// </summary>
    public static class Fixture
    {
        public static string RepoPath(string a_relative)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return Path.Combine(dir, a_relative);
        }

        public static string CertificateHash(string a_file)
        {
            return new X509Certificate2(RepoPath("stubs/certs/" + a_file)).GetCertHashString();
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
