// Stand-in for the CysaNix SOAP service: checks each request's WS-Security header, runs the
// operations RunSynchrous, RunAsynchrous and CheckRQResult, and signs every answer that is no fault.
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services2.Security;
using Microsoft.Web.Services2.Security.Tokens;

namespace CysaNixServer
{
    public class Service
    {
        private const string NS = "http://market.service.example/wse";
        private const string ERRORS_NS = "http://market.e-trace.biz/xsd/errors.xsd";

        private string m_user;
        private string m_password_hash;
        private X509SecurityToken m_token;
        private int m_run_seconds;
        private Hashtable m_requests = Hashtable.Synchronized(new Hashtable());
        private int m_last_rqid = 0;

        /// <summary>
        /// A request of RunAsynchrous: RUNNING until its run ends in COMPLETED or ERROR.
        /// </summary>
        private class Request
        {
            public string State = "RUNNING";
            public XmlElement Result;
        }

        public Service(string a_user, string a_password, X509Certificate2 a_certificate, int a_run_seconds)
        {
            m_user = a_user;
            m_password_hash = Convert.ToBase64String(new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes(a_password)));
            m_token = new X509SecurityToken(new Microsoft.Web.Services2.Security.X509.X509Certificate(a_certificate));
            m_run_seconds = a_run_seconds;
        }

        /// <summary>
        /// Answers one request envelope: the answer's envelope, with status 200, or a fault with 500.
        /// </summary>
        public byte[] Handle(string a_action, byte[] a_request, out int a_status)
        {
            XmlDocument answer;
            try
            {
                XmlDocument request = new XmlDocument();
                request.PreserveWhitespace = true;
                request.XmlResolver = null;
                request.Load(new MemoryStream(a_request));
                Authenticate(Security.ReadFrom(request), request);
                XmlNamespaceManager ns = new XmlNamespaceManager(request.NameTable);
                ns.AddNamespace("soap", Security.SoapNamespaceURI);
                ns.AddNamespace("s", NS);
                string operation = a_action.Substring(a_action.LastIndexOf('/') + 1);
                XmlElement call = (XmlElement)request.SelectSingleNode("/soap:Envelope/soap:Body/s:" + operation, ns);
                if (call == null || a_action != NS + "/" + operation)
                {
                    throw Fault("Client", Security.SoapNamespaceURI, "Unknown SOAPAction " + a_action, null);
                }
                answer = Answer(operation, Run(operation, call, ns));
                a_status = 200;
            }
            catch (SoapException e)
            {
                answer = FaultEnvelope(e);
                a_status = 500;
            }
            MemoryStream result = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            using (XmlWriter writer = XmlWriter.Create(result, settings))
            {
                answer.WriteTo(writer);
            }
            return result.ToArray();
        }

        /// <summary>
        /// The user name and password hash must be the configured ones, and a signature of an X.509
        /// token must cover the username token and the Body.
        /// </summary>
        private void Authenticate(Security a_security, XmlDocument a_request)
        {
            UsernameToken user = null;
            foreach (SecurityToken token in a_security.Tokens)
            {
                if (token is UsernameToken) user = (UsernameToken)token;
            }
            if (user == null || user.Username != m_user || user.Password != m_password_hash)
            {
                throw Fault("FailedAuthentication", Security.NamespaceURI, "The security token could not be authenticated or authorized.", null);
            }
            string body = "#" + ((XmlElement)a_request.DocumentElement.SelectSingleNode("*[local-name()='Body']")).GetAttribute("Id", Security.UtilityNamespaceURI);
            foreach (MessageSignature signature in a_security.Elements)
            {
                ArrayList uris = new ArrayList();
                foreach (SignatureReference reference in signature.References)
                {
                    uris.Add(reference.Uri);
                }
                if (signature.SigningToken is X509SecurityToken && uris.Contains("#" + user.Id) && uris.Contains(body)) return;
            }
            throw Fault("FailedCheck", Security.NamespaceURI, "The username token and the Body are not signed.", null);
        }

        /// <summary>
        /// The Output element of the operation: its RQID, Result and RQState.
        /// </summary>
        private XmlElement Run(string a_operation, XmlElement a_call, XmlNamespaceManager a_ns)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement output = doc.CreateElement("Output", NS);
            int rqid = 0;
            string state;
            XmlElement result = null;
            if (a_operation == "CheckRQResult")
            {
                rqid = int.Parse(a_call.SelectSingleNode("s:RQID", a_ns).InnerText);
                Request request = (Request)m_requests[rqid];
                if (request == null)
                {
                    throw Fault("Server", Security.SoapNamespaceURI, "Unknown request " + rqid, "-502");
                }
                lock (request)
                {
                    state = request.State;
                    result = request.Result;
                }
            }
            else if (a_operation == "RunSynchrous" || a_operation == "RunAsynchrous")
            {
                XmlNode fid = a_call.SelectSingleNode("s:Input/s:FID", a_ns);
                XmlNode parameters = a_call.SelectSingleNode("s:Input/s:Parameters", a_ns);
                string function = (fid == null) ? "" : fid.InnerText;
                if (a_operation == "RunSynchrous")
                {
                    result = Execute(function, parameters);
                    if (result == null)
                    {
                        throw Fault("Server", Security.SoapNamespaceURI, "Unknown function " + function, "-501");
                    }
                    state = "COMPLETED";
                }
                else
                {
                    rqid = Interlocked.Increment(ref m_last_rqid);
                    Request request = new Request();
                    m_requests[rqid] = request;
                    new Thread(delegate() { Complete(request, function, parameters); }).Start();
                    state = "REGISTERED";
                }
            }
            else
            {
                throw Fault("Client", Security.SoapNamespaceURI, "Unknown operation " + a_operation, null);
            }
            output.AppendChild(doc.CreateElement("RQID", NS)).InnerText = rqid.ToString();
            if (result != null)
            {
                output.AppendChild(doc.CreateElement("Result", NS)).AppendChild(doc.ImportNode(result, true));
            }
            XmlElement rqstate = (XmlElement)output.AppendChild(doc.CreateElement("RQState", NS));
            rqstate.AppendChild(doc.CreateElement("Code", NS)).InnerText = state;
            rqstate.AppendChild(doc.CreateElement("Description", NS)).InnerText = "Request " + rqid + " " + state;
            return output;
        }

        /// <summary>
        /// The background run of a registered request, which takes the configured time.
        /// </summary>
        private void Complete(Request a_request, string a_function, XmlNode a_parameters)
        {
            Thread.Sleep(m_run_seconds * 1000);
            XmlElement result = Execute(a_function, a_parameters);
            lock (a_request)
            {
                a_request.Result = result;
                a_request.State = (result == null) ? "ERROR" : "COMPLETED";
            }
        }

        /// <summary>
        /// ECHO lists the function and each parameter (type, name, value, an XmlParam's element as
        /// it came); any other function is unknown and gives null.
        /// </summary>
        private XmlElement Execute(string a_function, XmlNode a_parameters)
        {
            if (a_function != "ECHO")
            {
                return null;
            }
            XmlDocument doc = new XmlDocument();
            XmlElement echo = doc.CreateElement("Echo", NS);
            echo.SetAttribute("Function", a_function);
            if (a_parameters != null)
            {
                foreach (XmlNode parameter in a_parameters.ChildNodes)
                {
                    if (!(parameter is XmlElement)) continue;
                    XmlElement param = (XmlElement)echo.AppendChild(doc.CreateElement("Param", NS));
                    param.SetAttribute("Type", parameter.LocalName);
                    param.SetAttribute("Name", ((XmlElement)parameter).GetAttribute("Name"));
                    if (parameter.LocalName == "XmlParam")
                    {
                        foreach (XmlNode child in parameter.ChildNodes)
                        {
                            param.AppendChild(doc.ImportNode(child, true));
                        }
                    }
                    else
                    {
                        param.InnerText = parameter.InnerText;
                    }
                }
            }
            return echo;
        }

        /// <summary>
        /// The answer's envelope, with the Body signed by the server certificate.
        /// </summary>
        private XmlDocument Answer(string a_operation, XmlElement a_output)
        {
            XmlDocument doc = Envelope();
            XmlElement body = (XmlElement)doc.DocumentElement.LastChild;
            body.AppendChild(doc.CreateElement(a_operation + "Response", NS)).AppendChild(doc.ImportNode(a_output, true));
            Security security = new Security();
            security.Tokens.Add(m_token);
            security.Elements.Add(new MessageSignature(m_token));
            security.WriteTo(doc);
            return doc;
        }

        private XmlDocument FaultEnvelope(SoapException a_fault)
        {
            XmlDocument doc = Envelope();
            XmlElement fault = (XmlElement)doc.DocumentElement.LastChild.AppendChild(doc.CreateElement("soap", "Fault", Security.SoapNamespaceURI));
            XmlElement code = (XmlElement)fault.AppendChild(doc.CreateElement("faultcode"));
            code.SetAttribute("xmlns:c", a_fault.Code.Namespace);
            code.InnerText = "c:" + a_fault.Code.Name;
            fault.AppendChild(doc.CreateElement("faultstring")).InnerText = a_fault.Message;
            if (a_fault.Detail != null)
            {
                fault.AppendChild(doc.ImportNode(a_fault.Detail, true));
            }
            return doc;
        }

        private static XmlDocument Envelope()
        {
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            XmlElement envelope = (XmlElement)doc.AppendChild(doc.CreateElement("soap", "Envelope", Security.SoapNamespaceURI));
            envelope.AppendChild(doc.CreateElement("soap", "Body", Security.SoapNamespaceURI));
            return doc;
        }

        /// <summary>
        /// A fault with the code in the given namespace; a server error id goes into its detail as ErrID.
        /// </summary>
        private static SoapException Fault(string a_code, string a_ns, string a_text, string a_error_id)
        {
            XmlElement detail = null;
            if (a_error_id != null)
            {
                XmlDocument doc = new XmlDocument();
                detail = doc.CreateElement("detail");
                detail.AppendChild(doc.CreateElement("e", "ErrID", ERRORS_NS)).InnerText = a_error_id;
            }
            return new SoapException(a_text, new XmlQualifiedName(a_code, a_ns), null, detail);
        }
    }
}
