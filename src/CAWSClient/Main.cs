/*
 * Entry object that a COM host obtains through Factory. Init builds the endpoint URL, obtains
 * client certificates through a dialog owned by the host window, and creates a CysaNixRun proxy;
 * AddParam then queues parameters on it. RunSynchrous or RunAsynchrous start a worker thread that
 * calls the service and stores either a result or error text, while the host polls IsCompleted,
 * IsRunning, LastCheck, Errors and Result, and can set a cancel flag with Abort. The worker and
 * the host share the status fields and error buffer, and every failure path records an error and
 * sets completion so that polling ends. Each response is used only after its signing certificate
 * matches the hash stored for the profile.
 */
using System;

using System.Windows.Forms; 
using System.Net.Security;

using Microsoft.Web.Services2;
using Microsoft.Web.Services2.Security;
using Microsoft.Web.Services2.Security.Tokens;

using System.Xml.Serialization;
using Microsoft.Web.Services2.Security.Xml;
using System.Security.Cryptography.Xml;
using Microsoft.Web.Services2.Security.X509;


using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

using System.IO;
using System.Text;
using System.Threading;

using System.Web.Services.Protocols;

using System.Runtime.InteropServices;

namespace CAWSClient
{
    [ProgId("CAWSClient.Main")] 
    public class Main : MarshalByRefObject	
	{
        
		string m_url; 
		string m_username;
		string m_password;
		string m_fid;

        /// <summary>
        /// Client certificates picked in the dialog. They are kept across Init calls, so the dialog
        /// appears only while either one is still null.
        /// </summary>
        X509Certificate  m_ssl_cert;
        X509Certificate  m_sign_cert;
        CysaNixRun m_proxy;
        /// <summary>
        /// Last result text; starting a new run does not clear it.
        /// </summary>
        string m_result;
        StringBuilder m_errors;
        /// <summary>
        /// Status flags written by the worker thread and read by the host's polling calls.
        /// </summary>
        bool m_is_completed=false;
        bool m_has_errors=false;
        bool m_is_running = false;
        bool m_cancelled = false;

        /// <summary>
        /// Static, so the provider from the latest Init is shared by every Main in this application
        /// domain.
        /// </summary>
        internal static StringProvider SP;
        System.DateTime m_lastCheck;
        public Main()
		{
		
		}
        /// <summary>
        /// The first error opens the list and Errors adds the closing tag, so two errors read back
        /// as the opening tag, one item element each, and the closing tag. The text is appended
        /// without escaping.
        /// </summary>
        internal void AddError( string a_text ) {
            if( this.m_errors.Length == 0 ) {
                this.m_errors.Append( "<lu>" );
            }
            this.m_errors.Append( "<li>" ).Append( a_text ).Append( "</li>" );
            this.m_has_errors = true;
        }

        /// <summary>
        /// Resets the status for a new session and prepares the proxy. Exceptions go to
        /// m_ExceptionHandler instead of propagating, so the host learns of failures only through
        /// HasErrors and Errors.
        /// </summary>
        public void Init(   string a_url, 
                            string a_username, 
                            string a_pass,
                            int a_excel_hwnd) {

            try {
                this.m_has_errors = false;
                this.m_is_completed = false;
                this.m_errors = new StringBuilder();
                this.m_cancelled = false;
                    
                SP = new StringProvider( this );
                // Errors recorded by the string provider end Init before the URL and proxy are set
                // up.
                if( this.m_has_errors ) {
                    return;
              	}
                
                // The given host name is placed between the fixed scheme and the service path, so
                // a_url must contain neither.
                this.m_url = "https://"+a_url+"/wse/CysaNixService.asmx";
			    this.m_username = a_username;
			    this.m_password = a_pass;
                 
                

                if( this.m_ssl_cert == null || this.m_sign_cert == null) {
                    string ssl_hash = null;
                    string sig_hash = null;

                    // The hashes from Registry.GetConfigField are passed to the dialog only when
                    // USE_CERTS is 1; otherwise the dialog gets nulls.
                    if(Registry.GetConfigField("USE_CERTS") == "1") {
                        ssl_hash = Registry.GetConfigField("SSL_CERT_HASH");
                        sig_hash = Registry.GetConfigField("SIGN_CERT_HASH");
                    }

                    // A cancelled or failed dialog records an error, but the proxy is still
                    // created below with whatever certificates are set; the run methods then
                    // refuse because m_has_errors is true.
                    if(!this.AskForCertificates(ssl_hash, sig_hash, new IntPtr(a_excel_hwnd))) {
                        this.AddError( SP.GetString( "100001" ) );
                    } 
                }
                this.m_proxy = new CysaNixRun(this.m_url, 
											 a_username, 
											 a_pass, 
											 this.m_ssl_cert,
											 this.m_sign_cert);
				// Three minutes, which the proxy stores as 180000 ms.
				this.m_proxy.timeOutSec = (60 * 3); 

            } catch( Exception e ) {

                this.m_ExceptionHandler( e );

            }
		}

        /// <summary>
        /// Queues one parameter, matching the type name case-insensitively. Returns false after
        /// recording an error. Any other exception, an unsupported type included, goes to
        /// m_ExceptionHandler and also returns false.
        /// </summary>
        public bool AddParam( string a_name, string a_value, string a_type ) {
            try {

                switch ( a_type.ToUpper() ) {
                    case "STRING":
                        this.m_proxy.AddStringParam( a_name, a_value );
                        break;
                    // SELECT values travel as plain strings, exactly like STRING.
                    case "SELECT" :
                        this.m_proxy.AddStringParam( a_name, a_value );
                        break;
                    case "DATE" :
                        string dateFormat = Registry.GetConfigField("DATE_FORMAT");
                        // The default pattern accepts one- or two-digit month and day; a null
                        // provider applies the current culture.
                        if(dateFormat == null) dateFormat = "yyyy-M-d";
                        DateTime date = DateTime.MinValue;
                        try {
                           date = DateTime.ParseExact(a_value, dateFormat, null);
                        } catch( FormatException ) {

                            // The rejected input is echoed in the message so the user can find it.
                            this.AddError( SP.GetString( "100003" ) + " (" + a_value + ")." );
                            return false;
				         }
                        this.m_proxy.AddDateParam( a_name, date);
                        break;
                    case "XML":
                        try {

                            this.m_proxy.AddXmlParam(a_name, a_value);
                        } catch(XmlException ex) {
                            this.AddError(SP.GetString("100027") + ex.Message);
                            return false;
                        }
                        break;
                    default :
                        // Caught by the outer handler, which reports it as a generic error with
                        // the stack trace.
                        throw new Exception( "Unsupported data type" );
                       
                }
                return true;
             } catch( Exception e ) {
                this.m_ExceptionHandler( e );
                return false;
             }      	
        
        }


        /// <summary>
        /// Runs the blocking call on a new thread so the host is not held up. If errors are already
        /// recorded, nothing is sent and the run counts as completed at once.
        /// </summary>
        public void RunSynchrous(string a_fid) {
            try {

                   if( !this.m_has_errors ) {

                        this.m_fid = a_fid;
                        // Cleared before the thread starts so that a poll cannot see the previous
                        // run's completion.
                        this.m_is_completed = false;
                            Thread proxyThread = new Thread( new ThreadStart( this.RunSynchrousThread ) );
                                proxyThread.Start();
                        
                    } else {
                  
                        this.m_is_completed = true;
                    }
                
            } catch( Exception e ) {
                this.m_ExceptionHandler( e );
                this.m_is_completed = true;
            }
            
        }

        public void RunAsynchrous(string a_fid) {
            try {
                     if( !this.m_has_errors ) {

                        this.m_fid = a_fid;
                        this.m_is_completed = false;
                        
                        Thread proxyThread = new Thread( new ThreadStart( this.RunAsynchrousThread ) );
                        proxyThread.Start();
                    } else {
                        this.m_is_completed = true;
                    }
               
            } catch( Exception e ) {
                this.m_ExceptionHandler( e );
                this.m_is_completed = true;
            }

        }
        /// <summary>
        /// Rebuilds the root start tag, keeping only attributes with no namespace and escaping
        /// their values, then appends everything after the first '&gt;' of the original markup and
        /// prefixes a UTF-8 declaration. For example, a root r that declares a default namespace
        /// and has attribute a=1 and child c becomes r with only a=1, followed by c and the end
        /// tag.
        /// </summary>
        private string m_transform4CA(XmlNode a_result) {
            
            StringBuilder sb = new StringBuilder();
            sb.Append("<").Append(a_result.Name);
            foreach(XmlAttribute atr in a_result.Attributes) {
                if(atr.NamespaceURI.Equals("") && !atr.LocalName.Equals("xmlns")) {
                    sb.Append(" ").Append(atr.Name).Append("=\"").Append(System.Security.SecurityElement.Escape(atr.Value)).Append("\"");
                }
            }
            sb.Append(">");
            // A root without children is written with an end tag, so the cut below keeps it.
            ((XmlElement)a_result).IsEmpty = false;
            string xml = a_result.OuterXml;
            int root_tag_end = xml.IndexOf(">");
            sb.Append( xml.Substring(root_tag_end+1) );
            
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + sb.ToString();
        }
        /*
         * RunSynchrousThread
         */ 
        private void RunSynchrousThread() {
            
            try
            {

                CysaNix.OutParams outParams = m_proxy.RunSynchronous(m_fid);
                
                // Checked before the content is used; on failure the verifier has already recorded
                // the reason.
                if(!m_verifyServerSignature(this.m_proxy.ResponseSoapContext)) {
                    this.m_is_completed = true;
                    return;
                }
                if(outParams.Result == null) {
                    this.AddError(SP.GetString("100004"));
                } else {
                    // Stored as raw XML; unlike the asynchronous path, no stylesheet is applied.
                    m_result = outParams.Result.OuterXml;
                }
                
                // Completion is set after the result, so a host that sees it can read Result.
                this.m_is_completed = true;
            } catch(Exception e) {
                this.m_ExceptionHandler( e );
                
                this.m_is_completed = true;
            } 
            return;
        }
        /*
         * RunAsynchrousThread
         */ 
        private void RunAsynchrousThread() {
            
            try {

                CysaNix.OutParams outParams = m_proxy.RunAsynchronous(m_fid);
                if(!m_verifyServerSignature(this.m_proxy.ResponseSoapContext)) {
                    this.m_is_completed = true;
                    return;
                }
                // Only a REGISTERED job is polled; any other state ends the run with an error.
                if(outParams.RQState.Code != "REGISTERED") {
                    AddError(SP.GetString("100024"));
                    this.m_is_completed = true;
                    return;
                }
                this.m_is_running = true;
                int RQID = outParams.RQID;
                m_lastCheck = System.DateTime.Now;
                string state = "";
                    
                // Exits on COMPLETED or ERROR, or once Abort sets the flag. The flag is tested
                // only here, so an abort takes effect after the current wait and check: up to 15
                // seconds plus the request time.
                while(state != "COMPLETED" && state != "ERROR" && !this.m_cancelled) {
                    System.Threading.Thread.Sleep(15000); //wait 15s between results checks
                    outParams = m_proxy.CheckRQResult(RQID);
                    // Each poll reply is verified like the first; a failed check stops polling and
                    // clears the running flag.
                    if(!m_verifyServerSignature(this.m_proxy.ResponseSoapContext)) {
                        this.m_is_running = false;
                        this.m_is_completed = true;
                        return;
                    }
                    state = outParams.RQState.Code;
                    m_lastCheck = System.DateTime.Now;
                }
                // After an abort, the last reply received is handled below as if the job had
                // completed; if no poll has run, that is the registration reply.
                this.m_is_running = false;
                if(state == "ERROR") {
                    AddError(SP.GetString("100025"));
                    this.m_is_completed = true;
                    
                    return;
                }
                if(outParams.Result == null) {
                    this.AddError(SP.GetString("100004"));
                } else {
                    // The rewritten root is reparsed and passed through acknowledgement.xslt from
                    // the profile directory; the output bytes are decoded as UTF-8 and become
                    // Result.
                    string res_xml = this.m_transform4CA(outParams.Result);

                    XmlDocument  doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(res_xml);
                    XslTransform xt = new XslTransform();
                    xt.Load(Registry.GetProfileDirectory() + "\\acknowledgement.xslt");
                    MemoryStream xslOutStream = new MemoryStream();
                    xt.Transform(doc, null, xslOutStream);
                    xslOutStream.Seek( 0, SeekOrigin.Begin );
                    byte[] byte_result = xslOutStream.ToArray();
                    string str_result = Encoding.UTF8.GetString( byte_result );
                    xslOutStream.Close();
                    this.m_result = str_result;
                }
                
                this.m_is_completed = true;
            } catch(Exception e) {
                // The running flag is cleared here as well, so IsRunning does not stay true after
                // a failure inside the loop.
                this.m_ExceptionHandler( e );
                this.m_is_completed = true;
                this.m_is_running = false;
            } 
            return;
        }

        
        /*
         * AskForCertificates
         */ 
        private bool AskForCertificates(string a_ssl_hash, string a_sign_hash, IntPtr a_excel_hwnd) {
            if(this.m_has_errors) {
                return false;
            }
            CertificateForm certif_frm = new CertificateForm(this, a_ssl_hash, a_sign_hash);
            if(this.m_has_errors) {
                return false;
            }
            if( certif_frm.ShowDialog(new ExcelWindow(a_excel_hwnd)) == DialogResult.OK ) {
                this.m_ssl_cert = certif_frm.SSLCertificate;
                this.m_sign_cert = certif_frm.SignCertificate;
                certif_frm.Close();
                return true;
            }
            certif_frm.Close();
            return false;
        }

        public bool IsCompleted() {
            return m_is_completed;
        }
        
        public bool IsRunning() {
            return m_is_running;
        }

        public bool HasErrors() {
            return m_has_errors;
        }
        /// <summary>
        /// Lists the current user's personal store as ViewCert wrappers. Returns null with an error
        /// recorded if the store cannot be opened or anything throws.
        /// </summary>
        public CertificateCollection GetCertificates() {
            try{
                CertificateCollection cc  = new CertificateCollection();
                X509CertificateStore cs = X509CertificateStore.CurrentUserStore("My");
                if (!cs.OpenRead()) {
                    this.AddError( SP.GetString( "100005" ) );
                    return null;
                }
                foreach (X509Certificate cert in cs.Certificates) {
                    cc.Add(new ViewCert(cert));
                }
                cs.Close();
                return cc;
            }catch(Exception e){
                this.m_ExceptionHandler( e );
                return null;
            }
             
        }


        public string Errors {
            // Appends the closing tag on each read; with no error the list is empty.
            get{return this.m_errors.Length == 0 ? "" : this.m_errors.ToString() + "</lu>";}
        }
        public string Result {
            get{return this.m_result;}
        }
        public DateTime LastCheck {
            get{return m_lastCheck;}
        }
        /// <summary>
        /// Only sets the flag read by the asynchronous polling loop; a synchronous call or a
        /// request already in flight keeps running.
        /// </summary>
        public void Abort() {
            this.m_cancelled = true;
        }
        
        /// <summary>
        /// Delegates to NSSafeXmlReader, which rewrites the text through its own writer; parse
        /// errors reach the caller.
        /// </summary>
        public string LoadXml(string a_xml) {
            NSSafeXmlReader anXmlReader = new NSSafeXmlReader(this);
            return anXmlReader.LoadXml(a_xml);
        }
        /// <summary>
        /// Parses the text, gives the root the namespace a_ns through XSDValidator, and writes the
        /// document back indented. Parse errors are not caught here.
        /// </summary>
        public string AddNSToXml( string a_xml, string a_ns) {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(a_xml);
            string result_xml = "";
            if(doc.DocumentElement != null) {
                XmlElement root = doc.DocumentElement;
                XSDValidator.SetDefaultNamespace(ref root, a_ns);
                MemoryStream  strm_out = new MemoryStream();
                    // The stream is UTF-16, so the bytes are decoded with the same encoding and
                    // the leading byte order mark is stripped.
                    XmlTextWriter writer = new XmlTextWriter(strm_out, Encoding.Unicode);
                    writer.Formatting = Formatting.Indented;
                    doc.WriteTo(writer);
                    writer.Flush();
                    strm_out.Seek(0, SeekOrigin.Begin);
                    // read the stream into a byte array
                    byte[] byte_arr = new byte[strm_out.Length];
                    strm_out.Read(byte_arr, 0, (int)(strm_out.Length));
                    writer.Close();
                    // convert to string
                    result_xml = Encoding.Unicode.GetString(byte_arr).TrimStart('\uFEFF').Trim();
            } 
            return result_xml;
            
        }
        
        /// <summary>
        /// Turns an exception into one user-facing error entry. A cryptographic exception whose
        /// message equals the no-private-key resource name gets its own text. A SOAP fault is
        /// mapped first by the ErrID element in its detail, then by its fault code name. Everything
        /// else gets the generic text with the message and stack trace.
        /// </summary>
        private void m_ExceptionHandler(Exception a_e) {
            if( a_e is System.Security.Cryptography.CryptographicException ) {
                if( a_e.Message.Equals( "Cryptography_CSP_NoPrivateKey" ) ) {
                    this.AddError( SP.GetString( "100012" ) );
                } else {
                    this.AddError( SP.GetString( "100013" ) +"\n"+ this.m_getExceptionString( a_e ) );
                }
            } else if( a_e is System.Web.Services.Protocols.SoapException ) {
                System.Web.Services.Protocols.SoapException e = (System.Web.Services.Protocols.SoapException)a_e;
                bool message = false;
                if( e.Detail != null ) {
                    System.Xml.XmlElement  detail = (System.Xml.XmlElement) e.Detail;
                    XmlNodeList nodes = detail.GetElementsByTagName( "ErrID",  "http://market.e-trace.biz/xsd/errors.xsd" );
                    // Zero or several ErrID elements count as having no usable id.
                    if( nodes.Count == 1 ) {
                        string errID = nodes[0].InnerText.Trim();
                        switch( errID ) {
                            case "-500" : AddError(SP.GetString("100016"));break;

                            case "-501" : AddError(SP.GetString("842"));break;

                            case "-502" : AddError(SP.GetString("843"));break;
                            
                            case "-506" : AddError(SP.GetString("847"));break;

                            case "-508" : AddError(SP.GetString("100017"));break;

                            case "-509" : AddError(SP.GetString("100018"));break;

                            case "-510" : AddError(SP.GetString("100019"));break;

                            case "-511" : AddError(SP.GetString("100020"));break;

                            case "-512" : AddError(SP.GetString("100021"));break;

                            case "-514" : AddError(SP.GetString("100022"));break;

                            case "-515" : AddError(SP.GetString("100023"));break;

                            case "-516" : AddError(SP.GetString("100026"));break;

                            // An unknown id falls through to the fault code mapping below.
                            default: message = true; break;
                        }
                    } else {
                        message = true;
                    }
                } else {
                    message = true;
                }
                if(message) {
                    // These names are the WS-Security fault codes; some get fixed English text
                    // instead of provider strings.
                    switch(e.Code.Name) {
                        case "FailedAuthentication": AddError(SP.GetString("100014")); break;
                        case "InvalidSecurity": AddError("An error was discovered processing the <Security> header."); break;
                        case "InvalidSecurityToken": AddError("An invalid security token was provided."); break;
                        case "FailedCheck": AddError(SP.GetString("100015")); break;
                        case "SecurityTokenUnavailable": AddError("Referenced security token could not be retrieved"); break;
                        default: this.AddError(SP.GetString("100002")+"\n"+ this.m_getExceptionString( a_e )); break;
                    }
                }
            } else {
                    this.AddError(SP.GetString("100002")+"\n"+ this.m_getExceptionString( a_e ));
            }
        }
        private string m_getExceptionString(Exception a_e) {
            return a_e.Message + "\n" + a_e.StackTrace;
        }
        /// <summary>
        /// Accepts a response only if exactly one signature uses an X.509 token and that
        /// certificate's hash equals the one stored for the current profile. Each failure records
        /// its own error and returns false.
        /// </summary>
        private bool m_verifyServerSignature(SoapContext a_sc) {
            int sig_count = 0;
            X509Certificate server_cert = null;
            foreach(ISecurityElement el in a_sc.Security.Elements) {
                if(el is MessageSignature) {
                    MessageSignature sig = (MessageSignature)el;
                    if(sig.SigningToken is X509SecurityToken) {
                        sig_count++;
                        server_cert = ((X509SecurityToken)sig.SigningToken).Certificate;
                    }
                }
            }
            // Zero signatures give the same error as several, so server_cert is never null past
            // this point.
            if(sig_count!=1) {
                AddError("Cannot verify server response: Too many signatures.");
                return false;
            }
            XmlDocument doc = new XmlDocument();
            // The profile file is read on every check; if it is missing, Load throws and the
            // calling thread's handler records the error.
            doc.Load(Registry.GetProfileDirectory() + "\\server_properties.xml");
            XmlNode hash_node = doc.SelectSingleNode("//current_profile/sha1_server_cert_hash");
            if(hash_node==null) {
                AddError("Cannot find server certificate hash. Server response cannot be verified.");
                return false;
            }
            // Both hex strings are upper-cased, so the stored hash may use either case.
            if(!hash_node.InnerText.ToUpper().Equals(server_cert.GetCertHashString().ToUpper())) {
                AddError("Cannot verify server response: bad server certificate.");
                return false;
            }
            return true;
        }




	}//end of Main class

}//end of namespace CAWSClient  
