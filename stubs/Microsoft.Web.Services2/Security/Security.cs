// Stand-in for Microsoft WSE 2.0 (Microsoft.Web.Services2.Security): the WS-Security 1.0 header
// with its tokens and XML signatures (RSA-SHA1), written into an envelope and read back from one.
using System;
using System.Collections;
using System.Security.Cryptography.Xml;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services2.Security.Tokens;

namespace Microsoft.Web.Services2.Security
{
    public interface ISecurityElement
    {
    }

    public class Security
    {
        public const string NamespaceURI = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
        public const string UtilityNamespaceURI = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
        public const string SoapNamespaceURI = "http://schemas.xmlsoap.org/soap/envelope/";

        private ArrayList m_tokens = new ArrayList();
        private ArrayList m_elements = new ArrayList();

        /// <summary>
        /// In this stub Tokens and Elements are plain ArrayLists that accept any object, unlike WSE
        /// 2.0, where they are a SecurityTokenCollection and a SecurityElementCollection.
        /// </summary>
        public ArrayList Tokens
        {
            get { return m_tokens; }
        }

        public ArrayList Elements
        {
            get { return m_elements; }
        }

        /// <summary>
        /// Puts a wsse:Security header with the tokens into the envelope, then signs each
        /// MessageSignature's references and, as WSE does by default, the Body, and adds the
        /// signatures after the tokens.
        /// </summary>
        public void WriteTo(XmlDocument a_envelope)
        {
            XmlElement header = (XmlElement)a_envelope.DocumentElement.SelectSingleNode("*[local-name()='Header']");
            if (header == null)
            {
                header = a_envelope.CreateElement("soap", "Header", SoapNamespaceURI);
                a_envelope.DocumentElement.PrependChild(header);
            }
            XmlElement security = a_envelope.CreateElement("wsse", "Security", NamespaceURI);
            security.SetAttribute("xmlns:wsu", UtilityNamespaceURI);
            header.AppendChild(security);
            foreach (SecurityToken token in m_tokens)
            {
                security.AppendChild(token.GetXml(a_envelope));
            }
            string body_id = "Body-" + Guid.NewGuid().ToString();
            ((XmlElement)a_envelope.DocumentElement.SelectSingleNode("*[local-name()='Body']")).SetAttribute("Id", UtilityNamespaceURI, body_id);
            // Read again, so the namespace declarations stand in the document as the reader sees them.
            a_envelope.LoadXml(a_envelope.OuterXml);
            security = SelectSecurity(a_envelope);
            foreach (MessageSignature signature in m_elements)
            {
                security.AppendChild(a_envelope.ImportNode(signature.ComputeXml(a_envelope, body_id), true));
            }
        }

        /// <summary>
        /// Reads the tokens of the envelope's Security header and checks each signature against the
        /// X.509 token it names; one that does not verify throws a FailedCheck fault.
        /// </summary>
        public static Security ReadFrom(XmlDocument a_envelope)
        {
            Security result = new Security();
            XmlElement security = SelectSecurity(a_envelope);
            if (security == null)
            {
                return result;
            }
            Hashtable tokens = new Hashtable();
            ArrayList signatures = new ArrayList();
            foreach (XmlNode node in security.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }
                SecurityToken token = null;
                if (element.LocalName == "UsernameToken" && element.NamespaceURI == NamespaceURI)
                {
                    token = UsernameToken.LoadXml(element);
                }
                else if (element.LocalName == "BinarySecurityToken" && element.NamespaceURI == NamespaceURI)
                {
                    token = X509SecurityToken.LoadXml(element);
                }
                else if (element.LocalName == "Signature" && element.NamespaceURI == SignedXml.XmlDsigNamespaceUrl)
                {
                    signatures.Add(element);
                }
                if (token != null)
                {
                    result.Tokens.Add(token);
                    tokens[token.Id] = token;
                }
            }
            foreach (XmlElement element in signatures)
            {
                result.Elements.Add(MessageSignature.Verify(a_envelope, element, tokens));
            }
            return result;
        }

        private static XmlElement SelectSecurity(XmlDocument a_envelope)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(a_envelope.NameTable);
            ns.AddNamespace("soap", SoapNamespaceURI);
            ns.AddNamespace("wsse", NamespaceURI);
            return (XmlElement)a_envelope.SelectSingleNode("/soap:Envelope/soap:Header/wsse:Security", ns);
        }

        internal static SoapException FailedCheck()
        {
            return new SoapException("The signature or decryption was invalid.", new XmlQualifiedName("FailedCheck", NamespaceURI));
        }
    }

    /// <summary>
    /// A reference to an element of the message by its wsu:Id, digested with SHA-1.
    /// </summary>
    public class SignatureReference : Reference
    {
        public SignatureReference(string a_uri) : base(a_uri)
        {
            this.DigestMethod = SignedXml.XmlDsigSHA1Url;
        }
    }

    /// <summary>
    /// An XML signature by an X.509 token's key over the references added to it.
    /// </summary>
    public class MessageSignature : ISecurityElement
    {
        private SecurityToken m_token;
        private ArrayList m_references = new ArrayList();

        public MessageSignature(SecurityToken a_token)
        {
            m_token = a_token;
        }

        public SecurityToken SigningToken
        {
            get { return m_token; }
        }

        public ArrayList References
        {
            get { return m_references; }
        }

        public void AddReference(SignatureReference a_reference)
        {
            m_references.Add(a_reference);
        }

        internal XmlElement ComputeXml(XmlDocument a_envelope, string a_body_id)
        {
            X509SecurityToken token = (X509SecurityToken)m_token;
            WsuSignedXml signed = new WsuSignedXml(a_envelope);
            signed.SigningKey = token.Certificate.Certificate2.PrivateKey;
            signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            signed.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            foreach (SignatureReference reference in m_references)
            {
                signed.AddReference(reference);
            }
            SignatureReference body = new SignatureReference("#" + a_body_id);
            body.AddTransform(new XmlDsigExcC14NTransform());
            signed.AddReference(body);
            XmlElement token_reference = a_envelope.CreateElement("wsse", "SecurityTokenReference", Security.NamespaceURI);
            XmlElement uri = a_envelope.CreateElement("wsse", "Reference", Security.NamespaceURI);
            uri.SetAttribute("URI", "#" + token.Id);
            uri.SetAttribute("ValueType", X509SecurityToken.ValueType);
            token_reference.AppendChild(uri);
            signed.KeyInfo = new KeyInfo();
            signed.KeyInfo.AddClause(new KeyInfoNode(token_reference));
            signed.ComputeSignature();
            return signed.GetXml();
        }

        internal static MessageSignature Verify(XmlDocument a_envelope, XmlElement a_signature, Hashtable a_tokens)
        {
            WsuSignedXml signed = new WsuSignedXml(a_envelope);
            signed.LoadXml(a_signature);
            XmlNamespaceManager ns = new XmlNamespaceManager(a_envelope.NameTable);
            ns.AddNamespace("wsse", Security.NamespaceURI);
            XmlAttribute uri = (XmlAttribute)a_signature.SelectSingleNode(".//wsse:SecurityTokenReference/wsse:Reference/@URI", ns);
            X509SecurityToken token = (uri == null) ? null : a_tokens[uri.Value.TrimStart('#')] as X509SecurityToken;
            if (token == null || !signed.CheckSignature(token.Certificate.Certificate2.PublicKey.Key))
            {
                throw Security.FailedCheck();
            }
            MessageSignature result = new MessageSignature(token);
            foreach (Reference reference in signed.SignedInfo.References)
            {
                result.AddReference(new SignatureReference(reference.Uri));
            }
            return result;
        }
    }

    /// <summary>
    /// Finds the elements that references name by their wsu:Id.
    /// </summary>
    internal class WsuSignedXml : SignedXml
    {
        public WsuSignedXml(XmlDocument a_document) : base(a_document)
        {
        }

        public override XmlElement GetIdElement(XmlDocument a_document, string a_id)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(a_document.NameTable);
            ns.AddNamespace("wsu", Security.UtilityNamespaceURI);
            XmlElement element = (XmlElement)a_document.SelectSingleNode("//*[@wsu:Id='" + a_id + "']", ns);
            return (element != null) ? element : base.GetIdElement(a_document, a_id);
        }
    }
}
