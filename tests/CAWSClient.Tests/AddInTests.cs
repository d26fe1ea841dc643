/*
 * Checks the add-in entry points that need no running service: listing the current user's
 * certificates with hash and signing flag, writing to the event log, and creating Main through
 * Factory in a separate application domain. Each test gets Main from CreateMainObject, which first
 * stores the test output folder as INSTALL_DIR.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace CAWSClient.Tests
{
    public class AddInTests
    {
        [Fact]
        public void GetCertificatesListsTheUserCertificates()
        {
            CertificateCollection certificates = CreateMainObject().GetCertificates();
            Dictionary<string, string> hashes = new Dictionary<string, string>();
            Dictionary<string, bool> signing = new Dictionary<string, bool>();
            string name, hash;
            bool sign;
            // The collection is walked as a cursor: MoveFirst rewinds it and NextCertificate
            // returns false after the last entry. Keying by display name overwrites duplicates, so
            // the count check below also proves that the names are distinct.
            certificates.MoveFirst();
            while (certificates.NextCertificate(out name, out hash, out sign))
            {
                hashes[name] = hash;
                signing[name] = sign;
            }
            Assert.Equal(certificates.Count, hashes.Count);
            Assert.Equal(Fixture.CertificateHash("login.crt"), hashes["CAWSClient Test Login"]);
            Assert.Equal(Fixture.CertificateHash("signing.crt"), hashes["CAWSClient Test Signing"]);
            Assert.False(signing["CAWSClient Test Login"]);
            Assert.True(signing["CAWSClient Test Signing"]);
        }

        [Fact]
        public void WriteToEventLogWritesAnEntry()
        {
            string dir = Fixture.TempDir();
            // With Mono's local event log type, EventLog writes entries as files under this
            // folder. The variable is cleared in finally so that later tests use the default log.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
            try
            {
                Log.WriteToEventLog("entry from the add-in", EventLogEntryType.Warning);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
            }
            string[] entries = Directory.GetFiles(Path.Combine(dir, "Application"), "*", SearchOption.AllDirectories);
            // Exactly one file may exist under the Application log, and its text must carry both
            // the message and the add-in's assembly name.
            string entry = File.ReadAllText(Assert.Single(entries));
            Assert.Contains("entry from the add-in", entry);
            Assert.Contains("CAWSClient.dll", entry);
        }

        [Fact]
        public void CreateMainObjectGivesAMainInItsOwnDomain()
        {
            Main main = CreateMainObject();
            // A transparent proxy shows that Main lives in another domain. The LoadXml call proves
            // that calls cross into it, and its result has the namespace dropped.
            Assert.True(RemotingServices.IsTransparentProxy(main));
            Assert.Equal("<a>1</a>", main.LoadXml("<a xmlns=\"urn:a\">1</a>"));
        }

        /// <summary>
        /// Main as the add-in takes it, from Factory with the install folder saved under HKLM.
        /// </summary>
        private static Main CreateMainObject()
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\ExampleSoft\CysaNixClientApplication");
            // BaseDirectory is the folder the tests run from, so INSTALL_DIR points at the
            // binaries beside the test assembly.
            key.SetValue("INSTALL_DIR", AppDomain.CurrentDomain.BaseDirectory);
            key.Close();
            return new Factory().CreateMainObject();
        }
    }
}
