// Stand-in for Microsoft WSE 2.0 (Microsoft.Web.Services2.Security.Tokens): the username and X.509
// tokens of a WS-Security 1.0 header.
using System;
using System.Xml;
using Microsoft.Web.Services2.Security.X509;

namespace Microsoft.Web.Services2.Security.Tokens
{
    /// <summary>
    /// This stub has only SendPlainText, and its UsernameToken constructor ignores the option and
    /// always writes the password as given; WSE 2.0 also offers SendHashed and SendNone.
    /// </summary>
    public enum PasswordOption
    {
        SendPlainText
    }

    public abstract class SecurityToken
    {
        private string m_id = "SecurityToken-" + Guid.NewGuid().ToString();

        public string Id
        {
            get { return m_id; }
        }

        public abstract XmlElement GetXml(XmlDocument a_document);

        protected XmlElement CreateElement(XmlDocument a_document, string a_name)
        {
            XmlElement element = a_document.CreateElement("wsse", a_name, Security.NamespaceURI);
            element.SetAttribute("Id", Security.UtilityNamespaceURI, m_id);
            return element;
        }

        protected static T Loaded<T>(T a_token, XmlElement a_element) where T : SecurityToken
        {
            a_token.m_id = a_element.GetAttribute("Id", Security.UtilityNamespaceURI);
            return a_token;
        }
    }

    /// <summary>
    /// A user name and the password as given, sent as PasswordText.
    /// </summary>
    public class UsernameToken : SecurityToken
    {
        private const string PasswordText = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText";
        private string m_username;
        private string m_password;

        public UsernameToken(string a_username, string a_password, PasswordOption a_option)
        {
            m_username = a_username;
            m_password = a_password;
        }

        public string Username
        {
            get { return m_username; }
        }

        public string Password
        {
            get { return m_password; }
        }

        public override XmlElement GetXml(XmlDocument a_document)
        {
            XmlElement token = CreateElement(a_document, "UsernameToken");
            XmlElement username = a_document.CreateElement("wsse", "Username", Security.NamespaceURI);
            username.InnerText = m_username;
            XmlElement password = a_document.CreateElement("wsse", "Password", Security.NamespaceURI);
            password.SetAttribute("Type", PasswordText);
            password.InnerText = m_password;
            token.AppendChild(username);
            token.AppendChild(password);
            return token;
        }

        internal static UsernameToken LoadXml(XmlElement a_element)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(a_element.OwnerDocument.NameTable);
            ns.AddNamespace("wsse", Security.NamespaceURI);
            XmlNode username = a_element.SelectSingleNode("wsse:Username", ns);
            XmlNode password = a_element.SelectSingleNode("wsse:Password", ns);
            return Loaded(new UsernameToken(username == null ? null : username.InnerText,
                                            password == null ? null : password.InnerText,
                                            PasswordOption.SendPlainText), a_element);
        }
    }

    /// <summary>
    /// A certificate, carried as a BinarySecurityToken.
    /// </summary>
    public class X509SecurityToken : SecurityToken
    {
        internal const string ValueType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3";
        private const string EncodingType = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary";
        private X509Certificate m_certificate;

        public X509SecurityToken(X509Certificate a_certificate)
        {
            m_certificate = a_certificate;
        }

        public X509Certificate Certificate
        {
            get { return m_certificate; }
        }

        public override XmlElement GetXml(XmlDocument a_document)
        {
            XmlElement token = CreateElement(a_document, "BinarySecurityToken");
            token.SetAttribute("ValueType", ValueType);
            token.SetAttribute("EncodingType", EncodingType);
            token.InnerText = Convert.ToBase64String(m_certificate.GetRawCertData());
            return token;
        }

        internal static X509SecurityToken LoadXml(XmlElement a_element)
        {
            byte[] raw = Convert.FromBase64String(a_element.InnerText);
            return Loaded(new X509SecurityToken(new X509Certificate(new System.Security.Cryptography.X509Certificates.X509Certificate2(raw))), a_element);
        }
    }
}
