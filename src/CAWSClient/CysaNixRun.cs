/*
 * Wraps the CysaNix WSE proxy for one endpoint. The Add methods queue typed parameters,
 * pGetInParams turns them into a single InParams when a run starts, and SignSoap attaches security
 * tokens to the request context before each call. RunSynchronous and RunAsynchronous start a job
 * by its FID, and CheckRQResult polls an asynchronous job by its request id. The queued parameters
 * are never cleared, so every run sends everything added since construction. After a call, the
 * response envelope and its signing certificate can be read back from the same proxy.
 */
using System;
using System.Xml;
using Microsoft.Web.Services2;
using Microsoft.Web.Services2.Security;
using Microsoft.Web.Services2.Security.Tokens;

using Microsoft.Web.Services2.Security.X509;
using Microsoft.Web.Services2.Security.Xml;



using System.Security.Cryptography;



using System.Text;

using System.Net;
using System.Net.Security;



namespace CAWSClient{
    public class CysaNixRun{
        /// <summary>
        /// Proxy shared by every call: SignSoap writes tokens into its request context, and its
        /// response context holds the last reply.
        /// </summary>
        private CysaNix.CysaNixServiceWse e_trace;
        /// <summary>
        /// Optional certificate that signs requests; when it is null, SignSoap adds only the
        /// username token.
        /// </summary>
        private X509Certificate mSignCert;
        private string userName;
        private string password ;
        /// <summary>
        /// The proxy keeps its timeout in milliseconds, so setting 180 stores 180000. Reading back
        /// uses integer division, so a stored 1500 reads as 1.
        /// </summary>
        public int timeOutSec { get{return e_trace.Timeout / 1000;}set{e_trace.Timeout = value * 1000;} } 	
		
        /// <summary>
        /// There is one list per parameter type, each holding CysaNix parameter objects in the
        /// order they were added; pGetInParams copies them into typed arrays.
        /// </summary>
        private System.Collections.ArrayList m_StringParams = new System.Collections.ArrayList();
        private System.Collections.ArrayList m_BoolParams = new System.Collections.ArrayList();
        private System.Collections.ArrayList m_DateTimeParams = new System.Collections.ArrayList();
        private System.Collections.ArrayList m_DateParams = new System.Collections.ArrayList();
        private System.Collections.ArrayList m_IntParams = new System.Collections.ArrayList();
        private System.Collections.ArrayList m_DecimalParams = new System.Collections.ArrayList();
        private System.Collections.ArrayList m_XmlParams = new System.Collections.ArrayList();
        
        public CysaNixRun(string URL, 
                         string userName, 
                         string password, 
                         X509Certificate loginCert,
                         X509Certificate signCert){
            
            this.e_trace = new CysaNix.CysaNixServiceWse();
            // Accepts only a server certificate with no validation problem.
            ServicePointManager.CertificatePolicy = new TrustAllCertificatePolicy();
            
            e_trace.Url = URL;
            // The login certificate becomes an HTTPS client certificate; when it is null, nothing
            // is added.
            if(loginCert != null) e_trace.ClientCertificates.Add(loginCert);
            this.mSignCert = signCert;
            
            this.userName = userName;
            this.password = password;
        }
        
		public CysaNix.OutParams RunSynchronous(string FID) {
            CysaNix.InParams inParams = pGetInParams();
            inParams.FID = FID;            
			// SignSoap must run before the call, because it fills the request context that the
			// call sends.
			SignSoap();
            return e_trace.RunSynchrous(inParams);
		}    
		
		/// <summary>
		/// Same steps as RunSynchronous; Main reads RQID and RQState from this reply to poll with
		/// CheckRQResult.
		/// </summary>
		public CysaNix.OutParams RunAsynchronous(string FID) {
	        
		    CysaNix.InParams inParams = pGetInParams();
            inParams.FID = FID;
            SignSoap();
            return e_trace.RunAsynchrous(inParams);
	    }
	   
	    /// <summary>
	    /// Sends no parameters but still goes through SignSoap.
	    /// </summary>
	    public CysaNix.OutParams CheckRQResult(int RQID) 
        {     
            SignSoap();
	        return e_trace.CheckRQResult(RQID);
		}

        public XmlDocument getSoapResponse() {
            return this.e_trace.ResponseSoapContext.Envelope;
        }
        public XmlDocument getSoapRequest() {
            return this.e_trace.RequestSoapContext.Envelope;
        }
        /// <summary>
        /// Returns the certificate of the first signature in the last response that uses an X.509
        /// token, or null if there is none; any later signatures are ignored.
        /// </summary>
        public X509Certificate signCertResponse() {
            SoapContext sc = this.e_trace.ResponseSoapContext;

            foreach(ISecurityElement el in sc.Security.Elements) {
                if(el is MessageSignature) {
                    MessageSignature sig = (MessageSignature)el;
                    if(sig.SigningToken is X509SecurityToken) {
                        X509Certificate server_cert = ((X509SecurityToken)sig.SigningToken).Certificate;
                        return server_cert;
                    }
                }
            }
            return null;            
        }

        /// <summary>
        /// The ResponseSoapContext returns the 'last'
        /// response SOAP envelope assoc. with this proxy
        /// object.
        /// </summary>
        public SoapContext ResponseSoapContext {
            get {
                return this.e_trace.ResponseSoapContext;
            }
        }
        
        public void Dispose() {
            this.e_trace.Dispose();
        }
        
        /// <summary>
        /// Creates a fresh InParams with an empty collection and fills only the arrays whose lists
        /// are non-empty; an empty list leaves that array unset. ToArray copies each list, so later
        /// Add calls do not change an InParams that was already built.
        /// </summary>
        protected CysaNix.InParams pGetInParams() {

            CysaNix.InParams oInParams	= new CysaNix.InParams();
            
            oInParams.Parameters = new CysaNix.ParametersCollection();
            if ( m_BoolParams.Count > 0 ) {
                oInParams.Parameters.BooleanParam = (CysaNix.BooleanParam[]) m_BoolParams.ToArray( typeof(CysaNix.BooleanParam) );
            }
            if ( m_DateParams.Count > 0 ) {
                oInParams.Parameters.DateParam = (CysaNix.DateParam[]) m_DateParams.ToArray( typeof(CysaNix.DateParam) );
            }
            if ( m_DateTimeParams.Count > 0) {
                oInParams.Parameters.DateTimeParam = (CysaNix.DateTimeParam[]) m_DateTimeParams.ToArray( typeof(CysaNix.DateTimeParam) );
            }
            if ( m_DecimalParams.Count > 0) {
                oInParams.Parameters.DecimalParam = (CysaNix.DecimalParam[]) m_DecimalParams.ToArray( typeof(CysaNix.DecimalParam) );
            }
            if ( m_IntParams.Count > 0 ) {
                oInParams.Parameters.IntParam = (CysaNix.IntParam[]) m_IntParams.ToArray( typeof(CysaNix.IntParam) );
            }
             if ( m_StringParams.Count > 0 ) {
                oInParams.Parameters.StringParam = (CysaNix.StringParam[]) m_StringParams.ToArray( typeof(CysaNix.StringParam) );
            }
             if ( m_XmlParams.Count > 0) {
                oInParams.Parameters.XmlParam = (CysaNix.XmlParam[]) m_XmlParams.ToArray(typeof(CysaNix.XmlParam));
            }
             
            return oInParams;
        }
        

	    /// <summary>
	    /// Each Add method wraps a name and value in the matching CysaNix type and appends it;
	    /// duplicate names stay as separate entries.
	    /// </summary>
	    public void AddBoolParam( string a_Name, bool a_Value ) {
		    
		    CysaNix.BooleanParam oBoolParam = new CysaNix.BooleanParam();
		    oBoolParam.Name = a_Name;
		    oBoolParam.Value = a_Value;
		    
		    m_BoolParams.Add(oBoolParam);
	    }
    	
	    public void AddDateParam( string a_Name, DateTime a_Value ) {
		    CysaNix.DateParam oDateParam = new CysaNix.DateParam();
		    oDateParam.Name = a_Name;
		    oDateParam.Value = a_Value;
		    
		    m_DateParams.Add(oDateParam);
	    }
    	
	    public void AddDateTimeParam( string a_Name, DateTime a_Value ) {
		    CysaNix.DateTimeParam oDateTimeParam = new CysaNix.DateTimeParam();
		    oDateTimeParam.Name = a_Name;
		    oDateTimeParam.Value = a_Value;
		    
		    m_DateTimeParams.Add(oDateTimeParam);
	    }
    	
	    public void AddStringParam( string a_Name, string a_Value ) {
		    CysaNix.StringParam oStringParam = new CysaNix.StringParam();
		    oStringParam.Name = a_Name;
		    oStringParam.Value = a_Value;
		    
		    m_StringParams.Add(oStringParam);
	    }
    	
	    public void AddIntParam( string a_Name, int a_Value ) {
		    CysaNix.IntParam oIntParam = new CysaNix.IntParam();
		    oIntParam.Name = a_Name;
		    oIntParam.Value = a_Value;
		    
		    m_IntParams.Add(oIntParam);
	    }
        public void AddXmlParam( string a_Name, string a_Value ) {
            CysaNix.XmlParam oXmlParam = new CysaNix.XmlParam();
		    oXmlParam.Name = a_Name;
		    // A null or empty value sends the parameter with no content.
		    if(a_Value == null || a_Value.Equals("")) {
                oXmlParam.Any = null;
            } else {
                XmlDocument xd = new XmlDocument();
                // With no resolver, external resources referenced by the text are not fetched.
                xd.XmlResolver = null;
                // Malformed text throws XmlException here, before the parameter is added, so the
                // list is unchanged; Main.AddParam catches it.
                xd.LoadXml(a_Value);
                oXmlParam.Any = xd.DocumentElement;
            }
		    m_XmlParams.Add(oXmlParam);
        }
    	
	    public void AddDecimalParam( string a_Name, decimal a_Value) {
		    CysaNix.DecimalParam oDecimalParam = new CysaNix.DecimalParam();
		    oDecimalParam.Name = a_Name;
		    oDecimalParam.Value = a_Value;
		    
		    m_DecimalParams.Add(oDecimalParam);
	    }
        
        

        /// <summary>
        /// Adds security headers only when the request context holds no token yet, so repeated
        /// calls on the same context do not stack duplicates. The username token carries a hash of
        /// the password, and a signing certificate, if one was given, adds an X.509 token and a
        /// signature made with it.
        /// </summary>
        private void SignSoap() {
            SoapContext outSoap = this.e_trace.RequestSoapContext;
            if(outSoap.Security.Tokens.Count==0) {
                //apply usernametoken
                System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(this.password);
                byte[] byteHash = md5.ComputeHash(passwordBytes);
                // The 16-byte MD5 digest always encodes to a 24-character Base64 string.
                string hashedPassword = Convert.ToBase64String(byteHash);

                // With SendPlainText, the header carries that hash string itself, not a digest of
                // it.
                UsernameToken token = new UsernameToken(this.userName, hashedPassword, PasswordOption.SendPlainText);
                outSoap.Security.Tokens.Add(token);
                if(this.mSignCert!=null){
                    X509SecurityToken x509Token = new X509SecurityToken(this.mSignCert);
                    outSoap.Security.Tokens.Add(x509Token);
                    // Besides the username token, referenced by its id, the signature covers the
                    // message body, which WSE signs by default.
                    MessageSignature sig = new MessageSignature(x509Token);
                    // Exclusive canonicalization lets the token hash the same way whatever
                    // namespace declarations it inherits from the envelope.
                    SignatureReference refer = new SignatureReference("#" + token.Id);
                    refer.AddTransform(new XmlDsigExcC14NTransform());
                    sig.AddReference(refer);
                    outSoap.Security.Elements.Add(sig);
                }
            }
        }
    }
}
