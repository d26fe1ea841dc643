/*
 * Locates files of the checkout by walking up from the test output folder, reads certificate
 * hashes from the test certificate files, writes the add-in's per-user settings to the registry
 * and makes scratch folders.
 */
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
                // Climbs one directory per pass until it reaches a folder that holds stubs. The
                // trailing slash is trimmed so that GetDirectoryName drops the last folder name
                // rather than only the slash.
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return Path.Combine(dir, a_relative);
        }

        public static string CertificateHash(string a_file)
        {
            // Returns the SHA-1 thumbprint as uppercase hex, the form in which the tests compare
            // listed and stored hashes.
            return new X509Certificate2(RepoPath("stubs/certs/" + a_file)).GetCertHashString();
        }

        /// <summary>
        /// Saves a setting of the add-in under HKCU; null deletes it.
        /// </summary>
        public static void SetConfig(string a_name, string a_value)
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\VB and VBA Program Settings\ClientApplication.xla\Configuration");
            if (a_value == null)
            {
                // With throwOnMissingValue set to false, deleting a setting that is absent does
                // nothing.
                key.DeleteValue(a_name, false);
            }
            else
            {
                key.SetValue(a_name, a_value);
            }
            key.Close();
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
