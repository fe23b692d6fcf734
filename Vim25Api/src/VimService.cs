/*
 * Wraps five SOAP operations as typed methods that all follow one pattern. Each packs its
 * arguments, _this first, into an object array in parameter order, passes it to Invoke under the
 * operation name, and casts element 0 of the reply, the returnval element, to the declared return
 * type. RetrieveServiceContent comes first, since the references later calls take as _this come
 * from its ServiceContent, for example sessionManager for Login and propertyCollector for the
 * property calls. RetrievePropertiesEx and ContinueRetrievePropertiesEx page through large results
 * by token.
 */
namespace Vim25Api {
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks>
    /// SOAP client of the vSphere API (vim25). Each call is posted to Url with the SOAPAction
    /// "urn:vim25/6.0"; the session cookie set by Login is kept in CookieContainer.
    /// </remarks>
    [WebServiceBinding(Name="VimBinding", Namespace="urn:vim25")]
    public partial class VimService {
        
        /// <remarks/>
        [SoapDocumentMethod("urn:vim25/6.0", RequestNamespace="urn:vim25", ResponseNamespace="urn:vim25", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("returnval")]
        public ServiceContent RetrieveServiceContent(ManagedObjectReference _this) {
            // The array order must match the parameter order, because the wrapped request element
            // writes its children in this sequence.
            object[] results = this.Invoke("RetrieveServiceContent", new object[] {
                        _this});
            return ((ServiceContent)(results[0]));
        }
        
        /// <remarks/>
        [SoapDocumentMethod("urn:vim25/6.0", RequestNamespace="urn:vim25", ResponseNamespace="urn:vim25", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("returnval")]
        public UserSession Login(ManagedObjectReference _this, string userName, string password, string locale) {
            object[] results = this.Invoke("Login", new object[] {
                        _this,
                        userName,
                        password,
                        locale});
            return ((UserSession)(results[0]));
        }
        
        /// <remarks/>
        [SoapDocumentMethod("urn:vim25/6.0", RequestNamespace="urn:vim25", ResponseNamespace="urn:vim25", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("returnval")]
        public ObjectContent[] RetrieveProperties(ManagedObjectReference _this, [XmlElement("specSet")] PropertyFilterSpec[] specSet) {
            // With XmlElement("specSet") on the parameter, each filter spec is sent as its own
            // repeated specSet element rather than inside one wrapper element.
            object[] results = this.Invoke("RetrieveProperties", new object[] {
                        _this,
                        specSet});
            return ((ObjectContent[])(results[0]));
        }
        
        /// <remarks/>
        [SoapDocumentMethod("urn:vim25/6.0", RequestNamespace="urn:vim25", ResponseNamespace="urn:vim25", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("returnval")]
        public RetrieveResult RetrievePropertiesEx(ManagedObjectReference _this, [XmlElement("specSet")] PropertyFilterSpec[] specSet, RetrieveOptions options) {
            // options.maxObjects caps how many objects one reply carries; when more remain, the
            // returned RetrieveResult holds a token.
            object[] results = this.Invoke("RetrievePropertiesEx", new object[] {
                        _this,
                        specSet,
                        options});
            return ((RetrieveResult)(results[0]));
        }
        
        /// <remarks/>
        [SoapDocumentMethod("urn:vim25/6.0", RequestNamespace="urn:vim25", ResponseNamespace="urn:vim25", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
        [return: XmlElement("returnval")]
        public RetrieveResult ContinueRetrievePropertiesEx(ManagedObjectReference _this, string token) {
            // Pass the token from the previous RetrieveResult and repeat until a result arrives
            // with a null token, which marks the last page.
            object[] results = this.Invoke("ContinueRetrievePropertiesEx", new object[] {
                        _this,
                        token});
            return ((RetrieveResult)(results[0]));
        }
    }
}
