/*
 * Client proxies for a SOAP service with five operations, each offered as a blocking call and as a
 * Begin/End pair, together with the XML-serializable types they exchange. Each proxy method puts
 * its arguments into an object array, passes it with the operation name to the base class Invoke
 * or BeginInvoke, and casts the first returned element to OutParams. Requests carry an InParams
 * made of an identifier and a ParametersCollection of typed, named values. Every operation answers
 * with an OutParams holding a numeric RQID, a free-form XML Result node and an optional
 * RequestState. The two proxy classes differ only in their base class.
 */
namespace CAWSClient.CysaNix {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Xml.Schema;
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.ComponentModel;
    using System.Web.Services.Description;
    using System.Xml;
    using Microsoft.Web.Services2;
    
    
    /// <summary>
    /// Derives from the WSE 2.0 WebServicesClientProtocol, so calls pass through the WSE filter
    /// pipeline and can carry WS-Security and other SOAP headers. Its operations match
    /// CysaNixService one for one, so contract changes must be made in both classes.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CysaNixServiceSoap", Namespace="http://market.service.example/wse")]
    public class CysaNixServiceWse : Microsoft.Web.Services2.WebServicesClientProtocol {
        
        /// <summary>
        /// Every call goes to this fixed local address unless the caller assigns Url first. Url is
        /// read on each Invoke, so changing it later redirects the calls that follow.
        /// </summary>
        public CysaNixServiceWse() {
            this.Url = "http://localhost/wse/etraceservice.asmx";
        }
        
        /// <summary>
        /// Invoke finds this method's SOAP action, namespaces and Wrapped style through the name
        /// passed to it as a string, so renaming the C# method without changing that string breaks
        /// the call. The request body is a RunSynchrous element that contains an Input element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://market.service.example/wse/RunSynchrous", RequestNamespace="http://market.service.example/wse", ResponseNamespace="http://market.service.example/wse", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Output", IsNullable=true)]
        public OutParams RunSynchrous([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] InParams Input) {
            // results[0] is the deserialized Output element. A SOAP fault comes back as a
            // SoapException thrown from Invoke, not as a null result.
            object[] results = this.Invoke("RunSynchrous", new object[] {
                        Input});
            return ((OutParams)(results[0]));
        }
        
        /// <summary>
        /// Sends the same request without blocking and returns the IAsyncResult that must later be
        /// passed to EndRunSynchrous. asyncState is returned unchanged through that result.
        /// </summary>
        public System.IAsyncResult BeginRunSynchrous(InParams Input, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("RunSynchrous", new object[] {
                        Input}, callback, asyncState);
        }
        
        /// <summary>
        /// Blocks until the call started by BeginRunSynchrous finishes. Faults and transport errors
        /// from the call are thrown here, not from the Begin method.
        /// </summary>
        public OutParams EndRunSynchrous(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((OutParams)(results[0]));
        }
        
        /// <summary>
        /// Same wire shape as RunSynchrous; only the operation name and SOAP action differ. On the
        /// client side this call still blocks until the service responds.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://market.service.example/wse/RunAsynchrous", RequestNamespace="http://market.service.example/wse", ResponseNamespace="http://market.service.example/wse", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Output", IsNullable=true)]
        public OutParams RunAsynchrous([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] InParams Input) {
            object[] results = this.Invoke("RunAsynchrous", new object[] {
                        Input});
            return ((OutParams)(results[0]));
        }
        
        /// <summary>
        /// Starts RunAsynchrous without blocking. The returned IAsyncResult is the only handle
        /// EndRunAsynchrous accepts for collecting this call's result.
        /// </summary>
        public System.IAsyncResult BeginRunAsynchrous(InParams Input, System.AsyncCallback callback, object asyncState) 
        {
            return this.BeginInvoke("RunAsynchrous", new object[] {
                        Input}, callback, asyncState);
        }
        
        /// <summary>
        /// Completes a call started by BeginRunAsynchrous and rethrows any failure raised while it
        /// ran.
        /// </summary>
        public OutParams EndRunAsynchrous(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((OutParams)(results[0]));
        }
        
        /// <summary>
        /// Sends the integer as an RQID child element. OutParams carries an int field with the same
        /// name, so a value read from an earlier response can be passed back here.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://market.service.example/wse/CheckRQResult", RequestNamespace="http://market.service.example/wse", ResponseNamespace="http://market.service.example/wse", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Output", IsNullable=true)]
        public OutParams CheckRQResult(int RQID) 
        {
            object[] results = this.Invoke("CheckRQResult", new object[] {
                        RQID});
            return ((OutParams)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking form of CheckRQResult. The RQID is boxed into the argument array exactly as
        /// in the blocking version.
        /// </summary>
        public System.IAsyncResult BeginCheckRQResult(int RQID, System.AsyncCallback callback, object asyncState) 
        {
            return this.BeginInvoke("CheckRQResult", new object[] {
                        RQID}, callback, asyncState);
        }
        
        public OutParams EndCheckRQResult(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((OutParams)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://market.service.example/wse/GetActualDateTime", RequestNamespace="http://market.service.example/wse", ResponseNamespace="http://market.service.example/wse", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Output", IsNullable=true)]
        public OutParams GetActualDateTime() 
        {
            // The operation takes no arguments, so an empty array is passed. Invoke still expects
            // an array with one entry per parameter.
            object[] results = this.Invoke("GetActualDateTime", new object[0]);
            return ((OutParams)(results[0]));
        }
        
        /// <summary>
        /// No arguments here either; only the callback and state travel with the call.
        /// </summary>
        public System.IAsyncResult BeginGetActualDateTime(System.AsyncCallback callback, object asyncState) 
        {
            return this.BeginInvoke("GetActualDateTime", new object[0], callback, asyncState);
        }
        
        public OutParams EndGetActualDateTime(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((OutParams)(results[0]));
        }
        
        /// <summary>
        /// DateTimeParam is written as an xs:dateTime value that keeps the time of day, unlike
        /// DateParam below, which drops it.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://market.service.example/wse/GetChangesOverview", RequestNamespace="http://market.service.example/wse", ResponseNamespace="http://market.service.example/wse", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Output", IsNullable=true)]
        public OutParams GetChangesOverview(System.DateTime DateTimeParam) 
        {
            object[] results = this.Invoke("GetChangesOverview", new object[] {
                        DateTimeParam});
            return ((OutParams)(results[0]));
        }
        
        /// <summary>
        /// Same serialization of DateTimeParam as the blocking call; the result comes back through
        /// EndGetChangesOverview.
        /// </summary>
        public System.IAsyncResult BeginGetChangesOverview(System.DateTime DateTimeParam, System.AsyncCallback callback, object asyncState) 
        {
            return this.BeginInvoke("GetChangesOverview", new object[] {
                        DateTimeParam}, callback, asyncState);
        }
        
        public OutParams EndGetChangesOverview(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((OutParams)(results[0]));
        }
    }
    
    /// <summary>
    /// Plain ASMX proxy without the WSE pipeline, so no WS-Security headers are added. The wire
    /// operations are identical to CysaNixServiceWse.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CysaNixServiceSoap", Namespace="http://market.service.example/wse")]
    public class CysaNixService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public CysaNixService() 
        {
            // Defaults to localhost, as in CysaNixServiceWse. Set Url before calling.
            this.Url = "http://localhost/wse/etraceservice.asmx";
        }
        
        /// <summary>
        /// Same request and response shape as CysaNixServiceWse.RunSynchrous. Invoke again locates
        /// the attributes by the method name string.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://market.service.example/wse/RunSynchrous", RequestNamespace="http://market.service.example/wse", ResponseNamespace="http://market.service.example/wse", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Output", IsNullable=true)]
        public OutParams RunSynchrous([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] InParams Input) 
        {
            object[] results = this.Invoke("RunSynchrous", new object[] {
                        Input});
            return ((OutParams)(results[0]));
        }
        
        public System.IAsyncResult BeginRunSynchrous(InParams Input, System.AsyncCallback callback, object asyncState) 
        {
            return this.BeginInvoke("RunSynchrous", new object[] {
                        Input}, callback, asyncState);
        }
        
        /// <summary>
        /// As in the WSE proxy, errors from the call are thrown here, not from BeginRunSynchrous.
        /// </summary>
        public OutParams EndRunSynchrous(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((OutParams)(results[0]));
        }
        
        /// <summary>
        /// Mirrors CysaNixServiceWse.RunAsynchrous on the wire; the client thread blocks until the
        /// response arrives.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://market.service.example/wse/RunAsynchrous", RequestNamespace="http://market.service.example/wse", ResponseNamespace="http://market.service.example/wse", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Output", IsNullable=true)]
        public OutParams RunAsynchrous([System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] InParams Input) 
        {
            object[] results = this.Invoke("RunAsynchrous", new object[] {
                        Input});
            return ((OutParams)(results[0]));
        }
        
        public System.IAsyncResult BeginRunAsynchrous(InParams Input, System.AsyncCallback callback, object asyncState) 
        {
            return this.BeginInvoke("RunAsynchrous", new object[] {
                        Input}, callback, asyncState);
        }
        
        public OutParams EndRunAsynchrous(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((OutParams)(results[0]));
        }
        
        /// <summary>
        /// RQID is sent as an int child element, matching the field of that name in OutParams.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://market.service.example/wse/CheckRQResult", RequestNamespace="http://market.service.example/wse", ResponseNamespace="http://market.service.example/wse", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Output", IsNullable=true)]
        public OutParams CheckRQResult(int RQID) 
        {
            object[] results = this.Invoke("CheckRQResult", new object[] {
                        RQID});
            return ((OutParams)(results[0]));
        }
        
        public System.IAsyncResult BeginCheckRQResult(int RQID, System.AsyncCallback callback, object asyncState) 
        {
            return this.BeginInvoke("CheckRQResult", new object[] {
                        RQID}, callback, asyncState);
        }
        
        public OutParams EndCheckRQResult(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((OutParams)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://market.service.example/wse/GetActualDateTime", RequestNamespace="http://market.service.example/wse", ResponseNamespace="http://market.service.example/wse", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Output", IsNullable=true)]
        public OutParams GetActualDateTime() 
        {
            // Takes no parameters, so an empty argument array is passed to Invoke.
            object[] results = this.Invoke("GetActualDateTime", new object[0]);
            return ((OutParams)(results[0]));
        }
        
        public System.IAsyncResult BeginGetActualDateTime(System.AsyncCallback callback, object asyncState) 
        {
            return this.BeginInvoke("GetActualDateTime", new object[0], callback, asyncState);
        }
        
        public OutParams EndGetActualDateTime(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((OutParams)(results[0]));
        }
        
        /// <summary>
        /// The DateTime goes out as xs:dateTime with its time of day, as in the WSE proxy.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://market.service.example/wse/GetChangesOverview", RequestNamespace="http://market.service.example/wse", ResponseNamespace="http://market.service.example/wse", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("Output", IsNullable=true)]
        public OutParams GetChangesOverview(System.DateTime DateTimeParam) 
        {
            object[] results = this.Invoke("GetChangesOverview", new object[] {
                        DateTimeParam});
            return ((OutParams)(results[0]));
        }
        
        public System.IAsyncResult BeginGetChangesOverview(System.DateTime DateTimeParam, System.AsyncCallback callback, object asyncState) 
        {
            return this.BeginInvoke("GetChangesOverview", new object[] {
                        DateTimeParam}, callback, asyncState);
        }
        
        public OutParams EndGetChangesOverview(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((OutParams)(results[0]));
        }
    }
    
    /// <summary>
    /// Request body for both Run operations. FID and Parameters become child elements in this
    /// namespace, and a null field is left out of the XML because neither field is marked nullable.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://market.service.example/wse")]
    public class InParams {
        
        public string FID;
        
        public ParametersCollection Parameters;
    }
    
    /// <summary>
    /// Each array is written as a flat run of same-named elements with no wrapper; for example, two
    /// IntParam entries give two sibling IntParam elements. A null array writes nothing, while a
    /// null entry inside an array writes an element marked xsi:nil because IsNullable is set.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://market.service.example/wse")]
    public class ParametersCollection {
        
        [System.Xml.Serialization.XmlElementAttribute("BooleanParam", IsNullable=true)]
        public BooleanParam[] BooleanParam;
        
        [System.Xml.Serialization.XmlElementAttribute("DateParam", IsNullable=true)]
        public DateParam[] DateParam;
        
        [System.Xml.Serialization.XmlElementAttribute("DateTimeParam", IsNullable=true)]
        public DateTimeParam[] DateTimeParam;
        
        [System.Xml.Serialization.XmlElementAttribute("DecimalParam", IsNullable=true)]
        public DecimalParam[] DecimalParam;
        
        [System.Xml.Serialization.XmlElementAttribute("IntParam", IsNullable=true)]
        public IntParam[] IntParam;
        
        [System.Xml.Serialization.XmlElementAttribute("StringParam", IsNullable=true)]
        public StringParam[] StringParam;
        
        [System.Xml.Serialization.XmlElementAttribute("XmlParam", IsNullable=true)]
        public XmlParam[] XmlParam;
    }
    
    /// <summary>
    /// Name becomes an attribute and Value the element text, so Name "x" with true is written as
    /// &lt;BooleanParam Name="x"&gt;true&lt;/BooleanParam&gt;. On reading, text other than true,
    /// false, 1 or 0 makes deserialization fail.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://market.service.example/wse")]
    public class BooleanParam {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public bool Value;
    }
    
    /// <summary>
    /// Status carried in OutParams.RQState. Both strings are child elements, and this code does not
    /// interpret them.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://market.service.example/wse")]
    public class RequestState {
        
        public string Code;
        
        public string Description;
    }
    
    /// <summary>
    /// Response of every operation. Result holds whatever XML the service puts in that element, so
    /// callers must inspect it themselves. RQState may be null, and RQID reads as zero when its
    /// element is absent, since an int cannot be null.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://market.service.example/wse")]
    public class OutParams {
        
        public int RQID;
        
        public System.Xml.XmlNode Result;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public RequestState RQState;
    }
    
    /// <summary>
    /// Any receives the single child element, whatever its name and namespace, so a caller can send
    /// a raw XML fragment. Name is the attribute that labels it.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://market.service.example/wse")]
    public class XmlParam {
        
        [System.Xml.Serialization.XmlAnyElementAttribute()]
        public System.Xml.XmlElement Any;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name;
    }
    
    /// <summary>
    /// Same Name-attribute and text-value layout as BooleanParam. The text is sent as given, with
    /// characters such as &lt; escaped on writing.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://market.service.example/wse")]
    public class StringParam {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value;
    }
    
    /// <summary>
    /// Value is written as plain integer text. Non-numeric or out-of-range text makes
    /// deserialization fail rather than give zero.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://market.service.example/wse")]
    public class IntParam {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public int Value;
    }
    
    /// <summary>
    /// Written through XmlConvert, so the separator is always a period whatever the thread culture;
    /// for example, 12.5 is sent as 12.5, not 12,5.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://market.service.example/wse")]
    public class DecimalParam {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public decimal Value;
    }
    
    /// <summary>
    /// Value is written as full xs:dateTime text, including the time of day.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://market.service.example/wse")]
    public class DateTimeParam {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name;
        
        [System.Xml.Serialization.XmlTextAttribute()]
        public System.DateTime Value;
    }
    
    /// <summary>
    /// DataType date writes only the calendar date, so any time of day in Value is lost, and
    /// reading gives midnight of that date.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://market.service.example/wse")]
    public class DateParam {
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name;
        
        [System.Xml.Serialization.XmlTextAttribute(DataType="date")]
        public System.DateTime Value;
    }
}
