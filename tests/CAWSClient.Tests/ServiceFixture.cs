/*
 * Starts the test server as a Mono child process, shares one instance of it across all test
 * classes in the service collection and hands its port to the tests. Also provides AddInTest, the
 * base class that resets the add-in's stored settings and drives Init. Parallel runs are turned
 * off because every test writes the same registry settings and uses the one server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CAWSClient.Tests
{
    /// <summary>
    /// Starts the stand-in service on a free loopback port, with the user alice/secret.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        private Process m_server;
        public int Port;

        public ServiceFixture() : this("server.pfx")
        {
        }

        internal ServiceFixture(string a_certificate)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono");
            // Port 0 lets the server pick a free port, and its first output line is read to learn
            // which one it chose.
            start.Arguments = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CysaNixServer.exe") + "\" --port 0 --user alice --password secret --cert \"" +
                              Fixture.RepoPath("stubs/certs/" + a_certificate) + "\"";
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            m_server = Process.Start(start);
            string line = m_server.StandardOutput.ReadLine();
            // Takes the text after the last colon up to the first slash, so a line ending in
            // localhost:41234/ would give 41234.
            Port = int.Parse(line.Substring(line.LastIndexOf(':') + 1).Split('/')[0]);
        }

        public void Dispose()
        {
            m_server.Kill();
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>
    /// Sets the add-in's settings as it saves them, and plays the user at the certificate dialog.
    /// </summary>
    public abstract class AddInTest
    {
        protected ServiceFixture m_service;

        protected AddInTest(ServiceFixture a_service)
        {
            m_service = a_service;
            // xUnit builds a new instance for each test, so each test starts from the checked-in
            // profile, the localhost server folder, English strings and none of the optional
            // settings.
            Fixture.SetConfig("TEMP_DIR", Fixture.RepoPath("src/CAWSClient/Profile"));
            Fixture.SetConfig("SERVER_DIR", "localhost");
            Fixture.SetConfig("LANG", "EN");
            foreach (string name in new string[] { "USE_CERTS", "SSL_CERT_HASH", "SIGN_CERT_HASH", "SSL_CERT_NAME", "SIGN_CERT_NAME", "DATE_FORMAT" })
            {
                Fixture.SetConfig(name, null);
            }
        }

        /// <summary>
        /// Calls Init and presses OK (or Cancel) when the dialog shows, after a_inspect has seen it.
        /// </summary>
        protected Main Init(string a_password = "secret", bool a_cancel = false, Action<CertificateForm> a_inspect = null)
        {
            Main main = new Main();
            EventHandler idle = null;
            // Init blocks while the dialog runs, and the dialog's message loop raises Idle. The
            // handler waits until the form is visible, unhooks itself so that it clicks only once,
            // and then presses OK or Cancel.
            idle = delegate
            {
                CertificateForm form = Application.OpenForms.OfType<CertificateForm>().FirstOrDefault();
                if (form == null || !form.Visible) return;
                Application.Idle -= idle;
                if (a_inspect != null) a_inspect(form);
                (a_cancel ? form.CancelButton : form.AcceptButton).PerformClick();
            };
            Application.Idle += idle;
            main.Init("localhost:" + m_service.Port, "alice", a_password, 0);
            // Also removes the handler when Init returned without showing the dialog.
            Application.Idle -= idle;
            return main;
        }

        protected static Main Wait(Main a_main)
        {
            // Polls every 100 ms for up to two minutes, then fails the test if Main is still not
            // complete.
            DateTime end = DateTime.Now.AddMinutes(2);
            while (!a_main.IsCompleted() && DateTime.Now < end)
            {
                Thread.Sleep(100);
            }
            Assert.True(a_main.IsCompleted());
            return a_main;
        }

        protected static string Text(string a_code)
        {
            // Reads the English strings file of the profile and returns the trimmed text of the
            // TEXT element with that code attribute. First throws if no element has the code.
            return System.Xml.Linq.XDocument.Load(Fixture.RepoPath("src/CAWSClient/Profile/localhost/strings_en.xml"))
                .Root.Elements("TEXT").First(e => (string)e.Attribute("code") == a_code).Value.Trim();
        }
    }
}
