/*
 * Drives Init against the shared server and inspects the certificate dialog it shows. The tests
 * cover which certificates each combo box lists, which one is preselected from the stored hashes,
 * how stored certificates that are missing and a cancelled dialog are reported, and what happens
 * with a language that has no strings.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace CAWSClient.Tests
{
    [Collection("service")]
    public class InitTests : AddInTest
    {
        public InitTests(ServiceFixture a_service) : base(a_service)
        {
        }

        private static string[] Items(CertificateForm a_form, string a_combo)
        {
            // Finds the combo box by control name and returns the text of each item, so the test
            // can compare display names.
            return ((ComboBox)a_form.Controls[a_combo]).Items.Cast<object>().Select(i => i.ToString()).ToArray();
        }

        private static string Selected(CertificateForm a_form, string a_combo)
        {
            return ((ComboBox)a_form.Controls[a_combo]).SelectedItem.ToString();
        }

        [Fact]
        public void InitShowsTheStringsAndTheCertificates()
        {
            string title = null;
            string[] login = null, signing = null;
            Main main = Init(a_inspect: form =>
            {
                title = form.Text;
                login = Items(form, "cmbSSLCert");
                signing = Items(form, "cmbSignCert");
            });
            Assert.False(main.HasErrors(), main.Errors);
            Assert.Equal(Text("100006"), title);
            Assert.Contains("CAWSClient Test Login", login);
            Assert.Contains("CAWSClient Test Signing", login);
            // The signing list holds only certificates fit for signing, so the login certificate
            // appears in the login list but not in this one.
            Assert.Contains("CAWSClient Test Signing", signing);
            Assert.DoesNotContain("CAWSClient Test Login", signing);
        }

        [Fact]
        public void InitPreselectsTheStoredCertificatesOnlyWithUseCerts()
        {
            // USE_CERTS is not set yet, so the stored hashes must not steer the selection; this
            // first run only records the default choice.
            Fixture.SetConfig("SSL_CERT_HASH", Fixture.CertificateHash("signing.crt"));
            Fixture.SetConfig("SIGN_CERT_HASH", Fixture.CertificateHash("signing.crt"));
            string first = null, selected = null;
            Init(a_inspect: form => first = Selected(form, "cmbSSLCert"));
            // Stores the hash of whichever test certificate was not the default and turns
            // USE_CERTS on. A different selection in the second run proves that the stored hash
            // now picks the certificate.
            Fixture.SetConfig("SSL_CERT_HASH", Fixture.CertificateHash(first == "CAWSClient Test Login" ? "signing.crt" : "login.crt"));
            Fixture.SetConfig("USE_CERTS", "1");
            Main main = Init(a_inspect: form => selected = Selected(form, "cmbSSLCert"));
            Assert.False(main.HasErrors(), main.Errors);
            Assert.NotEqual(first, selected);
        }

        [Fact]
        public void InitReportsStoredCertificatesThatAreNotInstalled()
        {
            Fixture.SetConfig("USE_CERTS", "1");
            // These hashes match no installed certificate, so Init must report each saved name
            // after its string.
            Fixture.SetConfig("SSL_CERT_HASH", "00");
            Fixture.SetConfig("SIGN_CERT_HASH", "01");
            Fixture.SetConfig("SSL_CERT_NAME", "Old login");
            Fixture.SetConfig("SIGN_CERT_NAME", "Old signing");
            Main main = Init();
            Assert.Contains(Text("100028") + "Old login", main.Errors);
            Assert.Contains(Text("100029") + "Old signing", main.Errors);
        }

        [Fact]
        public void InitCancelledReportsIt()
        {
            Main main = Init(a_cancel: true);
            Assert.True(main.HasErrors());
            // Cancelling yields exactly one error, in the list markup that Errors uses.
            Assert.Equal("<lu><li>" + Text("100001") + "</li></lu>", main.Errors);
        }

        [Fact]
        public void InitReportsAnUnknownLanguage()
        {
            Fixture.SetConfig("LANG", "XX");
            Main main = Init();
            Assert.Contains("Cannot find language definition for language XX", main.Errors);
            // No strings load for XX, so the failed date parse shows the text code between
            // question marks in place of the text.
            Assert.False(main.AddParam("day", "05.03.2024", "DATE"));
            Assert.Contains("? 100003 ? (05.03.2024).", main.Errors);
        }
    }
}
