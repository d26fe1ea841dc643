/*
 * Runs functions of the shared server through Main, both synchronously and by polling, and checks
 * the returned text and the errors. ECHO sends back the parameters of the request, so the result
 * shows how AddParam encoded each one. Each run is followed by Wait, which polls IsCompleted, so a
 * result is read only after Main reports the run complete.
 */
using System;
using System.IO;
using Xunit;

namespace CAWSClient.Tests
{
    [Collection("service")]
    public class RunTests : AddInTest
    {
        public RunTests(ServiceFixture a_service) : base(a_service)
        {
        }

        private Main RunSynchrous(Main a_main, string a_fid)
        {
            a_main.RunSynchrous(a_fid);
            return Wait(a_main);
        }

        [Fact]
        public void RunSynchrousGivesTheResult()
        {
            Main main = Init();
            Assert.True(main.AddParam("area", "north", "string"));
            RunSynchrous(main, "ECHO");
            Assert.False(main.HasErrors(), main.Errors);
            Assert.Equal("<Echo Function=\"ECHO\" xmlns=\"http://market.service.example/wse\"><Param Type=\"StringParam\" Name=\"area\">north</Param></Echo>", main.Result);
        }

        [Fact]
        public void AddParamSendsEachType()
        {
            Main main = Init();
            // SELECT is sent as a plain string parameter. A date with a one-digit month and day
            // comes back zero-padded in year-month-day form. XML is embedded as it was given, with
            // its own prefix and namespace.
            Assert.True(main.AddParam("kind", "peak", "SELECT"));
            Assert.True(main.AddParam("day", "2024-3-5", "DATE"));
            Assert.True(main.AddParam("order", "<o:order xmlns:o=\"urn:o\"><o:item>1</o:item></o:order>", "XML"));
            RunSynchrous(main, "ECHO");
            Assert.False(main.HasErrors(), main.Errors);
            Assert.Contains("<Param Type=\"StringParam\" Name=\"kind\">peak</Param>", main.Result);
            Assert.Contains("<Param Type=\"DateParam\" Name=\"day\">2024-03-05</Param>", main.Result);
            Assert.Contains("<Param Type=\"XmlParam\" Name=\"order\"><o:order xmlns:o=\"urn:o\"><o:item>1</o:item></o:order></Param>", main.Result);
        }

        [Fact]
        public void AddParamReadsDatesInTheConfiguredFormat()
        {
            Fixture.SetConfig("DATE_FORMAT", "dd.MM.yyyy");
            Main main = Init();
            // With the day.month.year format configured, the dotted value parses. The dash form
            // that the default accepts is then rejected and named in parentheses in the error.
            Assert.True(main.AddParam("day", "05.03.2024", "DATE"));
            RunSynchrous(main, "ECHO");
            Assert.Contains("<Param Type=\"DateParam\" Name=\"day\">2024-03-05</Param>", main.Result);
            Assert.False(main.AddParam("other", "2024-3-5", "DATE"));
            Assert.Contains(Text("100003") + " (2024-3-5).", main.Errors);
        }

        [Fact]
        public void AddParamReportsBadValuesAndTypes()
        {
            Main main = Init();
            // With no DATE_FORMAT set, the dotted date is rejected, the unclosed tag fails as XML
            // and INT is not a known type. Each of these returns false and adds its own message.
            Assert.False(main.AddParam("day", "05.03.2024", "DATE"));
            Assert.False(main.AddParam("order", "<order>", "XML"));
            Assert.False(main.AddParam("count", "3", "INT"));
            Assert.Contains(Text("100003") + " (05.03.2024).", main.Errors);
            Assert.Contains(Text("100027"), main.Errors);
            Assert.Contains(Text("100002") + "\nUnsupported data type", main.Errors);
        }

        [Fact]
        public void RunSynchrousReportsAnUnknownFunction()
        {
            Main main = RunSynchrous(Init(), "NOSUCH");
            Assert.Equal("<lu><li>" + Text("842") + "</li></lu>", main.Errors);
        }

        [Fact]
        public void RunSynchrousReportsAWrongPassword()
        {
            Main main = RunSynchrous(Init("wrong"), "ECHO");
            Assert.Equal("<lu><li>" + Text("100014") + "</li></lu>", main.Errors);
        }

        [Fact]
        public void RunSynchrousRejectsAnotherServerCertificate()
        {
            string profile = Fixture.TempDir();
            // Builds a copy of the profile folder whose server_properties.xml expects the signing
            // certificate's hash instead of the server's own, then points TEMP_DIR at the copy.
            // Checking the answer must therefore fail, and no result is kept.
            Directory.CreateDirectory(Path.Combine(profile, "localhost"));
            foreach (string file in Directory.GetFiles(Fixture.RepoPath("src/CAWSClient/Profile/localhost")))
            {
                File.Copy(file, Path.Combine(profile, "localhost", Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(profile, "localhost", "server_properties.xml"),
                "<p><current_profile><sha1_server_cert_hash>" + Fixture.CertificateHash("signing.crt") + "</sha1_server_cert_hash></current_profile></p>");
            Fixture.SetConfig("TEMP_DIR", profile + "\\");
            Main main = RunSynchrous(Init(), "ECHO");
            Assert.Null(main.Result);
            Assert.Equal("<lu><li>Cannot verify server response: bad server certificate.</li></lu>", main.Errors);
        }

        [Fact]
        public void RunSynchrousRefusesAnUntrustedServer()
        {
            ServiceFixture untrusted = new ServiceFixture("untrusted.pfx");
            try
            {
                // Swaps in a server whose certificate is not trusted, so Init connects to its
                // port. The shared server is left alone, and this extra one is stopped in finally.
                // The error must begin with a general string and carry the TrustFailure status.
                m_service = untrusted;
                Main main = RunSynchrous(Init(), "ECHO");
                Assert.Null(main.Result);
                Assert.StartsWith("<lu><li>" + Text("100002") + "\n", main.Errors);
                Assert.Contains("TrustFailure", main.Errors);
            }
            finally
            {
                untrusted.Dispose();
            }
        }
    
        [Fact]
        public void RunAsynchrousGivesTheAcknowledgement()
        {
            Main main = Init();
            Assert.True(main.AddParam("area", "north", "STRING"));
            DateTime start = DateTime.Now;
            main.RunAsynchrous("ECHO");
            Wait(main);
            Assert.False(main.HasErrors(), main.Errors);
            // The acknowledgement may begin with a byte order mark, which is trimmed before the
            // comparison.
            Assert.Equal("Function: ECHO\narea (StringParam): north\n", main.Result.TrimStart('\uFEFF'));
            Assert.False(main.IsRunning());
            // A LastCheck more than 29 seconds after the start shows that the completion was seen
            // only by a check made that late.
            Assert.True(main.LastCheck > start.AddSeconds(29));
        }

        [Fact]
        public void RunAsynchrousReportsARunThatEndsInError()
        {
            Main main = Init();
            main.RunAsynchrous("NOSUCH");
            Wait(main);
            Assert.Equal("<lu><li>" + Text("100025") + "</li></lu>", main.Errors);
        }

        [Fact]
        public void AbortStopsThePolling()
        {
            Main main = Init();
            DateTime start = DateTime.Now;
            main.RunAsynchrous("ECHO");
            // Waits until the run has started, or has already ended, before aborting it.
            while (!main.IsRunning() && !main.IsCompleted())
            {
                System.Threading.Thread.Sleep(100);
            }
            main.Abort();
            Wait(main);
            // Ending within 25 seconds shows that the abort stopped the run before the late check
            // seen in RunAsynchrousGivesTheAcknowledgement.
            Assert.True(DateTime.Now < start.AddSeconds(25));
            Assert.Equal("<lu><li>" + Text("100004") + "</li></lu>", main.Errors);
        }
    }
}
