// Stand-in for Microsoft WSE 2.0 (Microsoft.Web.Services2): the client protocol that puts the
// request context's security into every request envelope and reads the answer's security back.
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Web.Services.Protocols;

namespace Microsoft.Web.Services2
{
    /// <summary>
    /// The envelope of one message and its WS-Security header.
    /// </summary>
    public class SoapContext
    {
        private Microsoft.Web.Services2.Security.Security m_security;
        private XmlDocument m_envelope;

        public SoapContext(Microsoft.Web.Services2.Security.Security a_security)
        {
            m_security = a_security;
        }

        public Microsoft.Web.Services2.Security.Security Security
        {
            get { return m_security; }
        }

        public XmlDocument Envelope
        {
            get { return m_envelope; }
            set { m_envelope = value; }
        }
    }

    /// <summary>
    /// RequestSoapContext lasts for the proxy's life and goes with every call; ResponseSoapContext
    /// is the last answer's, whose signatures have been checked.
    /// </summary>
    public class WebServicesClientProtocol : SoapHttpClientProtocol
    {
        private SoapContext m_request_context = new SoapContext(new Microsoft.Web.Services2.Security.Security());
        private SoapContext m_response_context;

        public SoapContext RequestSoapContext
        {
            get { return m_request_context; }
        }

        public SoapContext ResponseSoapContext
        {
            get { return m_response_context; }
        }

        protected override XmlWriter GetWriterForMessage(SoapClientMessage a_message, int a_buffer_size)
        {
            return new SoapEnvelopeWriter(m_request_context, a_message.Stream, new MemoryStream());
        }

        /// <summary>
        /// A signature that does not verify fails the call with the fault code FailedCheck.
        /// </summary>
        protected override XmlReader GetReaderForMessage(SoapClientMessage a_message, int a_buffer_size)
        {
            XmlDocument envelope = new XmlDocument();
            envelope.PreserveWhitespace = true;
            envelope.XmlResolver = null;
            envelope.Load(a_message.Stream);
            SoapContext context = new SoapContext(Microsoft.Web.Services2.Security.Security.ReadFrom(envelope));
            context.Envelope = envelope;
            m_response_context = context;
            return new XmlNodeReader(envelope);
        }
    }

    /// <summary>
    /// Collects the envelope that the protocol writes; when it is flushed after its root element
    /// has ended, adds the Security header and sends it on.
    /// </summary>
    internal class SoapEnvelopeWriter : XmlTextWriter
    {
        private SoapContext m_context;
        private Stream m_target;
        private MemoryStream m_buffer;
        private int m_depth = 0;
        private bool m_ended = false;
        private bool m_sent = false;

        public SoapEnvelopeWriter(SoapContext a_context, Stream a_target, MemoryStream a_buffer)
            : base(a_buffer, new UTF8Encoding(false))
        {
            m_context = a_context;
            m_target = a_target;
            m_buffer = a_buffer;
        }

        public override void WriteStartElement(string a_prefix, string a_local_name, string a_ns)
        {
            base.WriteStartElement(a_prefix, a_local_name, a_ns);
            m_depth++;
        }

        public override void WriteEndElement()
        {
            base.WriteEndElement();
            m_ended = (--m_depth == 0);
        }

        public override void WriteFullEndElement()
        {
            base.WriteFullEndElement();
            m_ended = (--m_depth == 0);
        }

        public override void Flush()
        {
            base.Flush();
            if (!m_ended || m_sent)
            {
                return;
            }
            m_sent = true;
            XmlDocument envelope = new XmlDocument();
            envelope.PreserveWhitespace = true;
            envelope.Load(new MemoryStream(m_buffer.ToArray()));
            m_context.Security.WriteTo(envelope);
            m_context.Envelope = envelope;
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            XmlWriter writer = XmlWriter.Create(m_target, settings);
            envelope.WriteTo(writer);
            writer.Flush();
        }
    }
}
