/*
 * Sends a product registration to the web registration service and returns its raw string-array
 * reply. The service client comes from the static CreateWebService delegate, which points at the
 * configured URL and can be replaced with another factory.
 */
using ActivationLauncher.ProductRegister;
using System;
using System.Globalization;

namespace ActivationLauncher {
    public class ProductRegistration {
        /// <summary>
        /// Called once per ProductRegistration, in its constructor, so replacing it affects only
        /// instances created afterwards.
        /// </summary>
        public static CreateWebServiceDelegate CreateWebService = delegate {
            return new ProdRegister() {
                 Url = Properties.Settings.Default.Activate_ProductRegister_ProdRegister
            };
        };

        private readonly ProdRegister _service;

        public ProductRegistration() {
            _service = CreateWebService();
        }

        /// <summary>
        /// With null registration info, every personal field is sent empty and the purchase date is
        /// now. A null Email is sent empty, while other null properties are passed on as they are.
        /// Partial AUI number and fax are always empty, and referrals is always Web.
        /// </summary>
        public virtual string[] RegisterProduct(string productCode, string version, string fullAUINumber, string cboNumber, string registrationCode, IUserRegistrationInfo userRegistrationInfo) {
            // Fall back to validation functionality (to get license key) if no productRegistartion info provided
            var firstName = userRegistrationInfo != null ? userRegistrationInfo.FirstName : "";
            var lastName = userRegistrationInfo != null ? userRegistrationInfo.LastName : "";
            var title = userRegistrationInfo != null ? userRegistrationInfo.Title : "";
            var company = userRegistrationInfo != null ? userRegistrationInfo.Company : "";
            var address1 = userRegistrationInfo != null ? userRegistrationInfo.Address1 : "";
            var address2 = userRegistrationInfo != null ? userRegistrationInfo.Address2 : "";
            var city = userRegistrationInfo != null ? userRegistrationInfo.City : "";
            var state = userRegistrationInfo != null ? userRegistrationInfo.State : "";
            var postalCode = userRegistrationInfo != null ? userRegistrationInfo.PostalCode : "";
            var country = userRegistrationInfo != null ? userRegistrationInfo.Country : "";
            var phone = userRegistrationInfo != null ? userRegistrationInfo.Phone : "";
            var purchaseDate = userRegistrationInfo != null ? userRegistrationInfo.PurchaseDate : DateTime.Now;
            var email = "";
            if (userRegistrationInfo != null && userRegistrationInfo.Email != null) {
                email = userRegistrationInfo.Email;
            }

            // The purchase date is sent as two-digit month, two-digit day and year separated by
            // slashes under the invariant culture, so the machine's culture doesn't change it. The
            // reply is returned unchanged; ActivationModel expects three entries.
            return _service.ProcessRegistrationWeb(
                productCode, 
                version, 
                fullAUINumber,
                "",     //partialAuiNumber
                cboNumber,  
                registrationCode,
                string.Format(CultureInfo.InvariantCulture, "{0:MM/dd/yyyy}",purchaseDate), //format date into MM/dd/yyyy
                firstName,      //first name.,
                lastName,       //last name
                title,          //title,
                company,        //company
                address1,       //address
                address2,       //address2
                city,           //city
                state,          //state
                postalCode,     //zip
                country,        //country
                phone,          //phone
                "",             //fax
                email,          //email
                "Web"          //referrals
                );
        }
    }

    public class ProductRegistrationWebException : Exception {
    }
}
