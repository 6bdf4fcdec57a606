/*
 * Wraps one SOAP operation of the product registration service. The base SoapHttpClientProtocol
 * serializes the arguments, posts them over HTTP and deserializes the reply. A caller gets an
 * instance, for example through CreateWebServiceDelegate, and calls ProcessRegistrationWeb once
 * per registration.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace ActivationLauncher.ProductRegister
{
    /// <summary>
    /// Client of the product registration web service (ProdRegister.asmx). Its address comes from
    /// the setting Activate_ProductRegister_ProdRegister.
    /// </summary>
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBinding(Name = "ProdRegisterSoap", Namespace = "http://www.alralio.com/webservices")]
    public partial class ProdRegister : SoapHttpClientProtocol
    {
        /// <summary>
        /// The action and namespaces must match the service description exactly, or the server will
        /// not recognise the request.
        /// </summary>
        [SoapDocumentMethod("http://www.alralio.com/webservices/ProcessRegistrationWeb", RequestNamespace = "http://www.alralio.com/webservices", ResponseNamespace = "http://www.alralio.com/webservices", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string[] ProcessRegistrationWeb(string productCode, string version, string fullAUINumber, string partialAUINumber, string cboNumber, string registrationCode, string purchaseDate,
            string firstName, string lastName, string title, string company, string address, string address2, string city, string state, string zip, string country,
            string phone, string fax, string email, string referrals)
        {
            // Invoke pairs these values with the method's parameters by position, so this array
            // must keep the same order as the signature.
            object[] results = Invoke("ProcessRegistrationWeb", new object[] {
                        productCode, version, fullAUINumber, partialAUINumber, cboNumber, registrationCode, purchaseDate,
                        firstName, lastName, title, company, address, address2, city, state, zip, country,
                        phone, fax, email, referrals});
            // The first result is the call's return value, a string array built from the response.
            return (string[])results[0];
        }
    }
}
