using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace ActivationLauncher.ProductRegistrationStatus
{

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="activateSoap", Namespace="http://www.alralio.com/webservices")]
    public partial class activate : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback statusOperationCompleted;

        /// <remarks/>
        public activate() {
            Url = Properties.Settings.Default.Activate_ProductRegistrationStatus_activate;

            if (IsLocalFileSystemWebService(Url))
            {
                UseDefaultCredentials = true;
                useDefaultCredentialsSetExplicitly = false;
            }
            else
            {
                useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if (IsLocalFileSystemWebService(base.Url) && !useDefaultCredentialsSetExplicitly && !IsLocalFileSystemWebService(value))
                {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }

        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                useDefaultCredentialsSetExplicitly = true;
            }
        }

        /// <remarks/>
        public event statusCompletedEventHandler statusCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.alralio.com/webservices/status", RequestNamespace="http://www.alralio.com/webservices", ResponseNamespace="http://www.alralio.com/webservices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public regStatus status(string partNbr, string serialNumber) {
            object[] results = this.Invoke("status", new object[] {
                        partNbr,
                        serialNumber});
            return ((regStatus)(results[0]));
        }
        
        /// <remarks/>
        public void statusAsync(string partNbr, string serialNumber) {
            this.statusAsync(partNbr, serialNumber, null);
        }
        
        /// <remarks/>
        public void statusAsync(string partNbr, string serialNumber, object userState) {
            if ((this.statusOperationCompleted == null)) {
                this.statusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstatusOperationCompleted);
            }
            this.InvokeAsync("status", new object[] {
                        partNbr,
                        serialNumber}, this.statusOperationCompleted, userState);
        }
        
        private void OnstatusOperationCompleted(object arg) {
            if ((this.statusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.statusCompleted(this, new statusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.alralio.com/webservices/enabled", RequestNamespace="http://www.alralio.com/webservices", ResponseNamespace="http://www.alralio.com/webservices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool enabled(string partNbr) {
            object[] results = this.Invoke("enabled", new object[] {
                        partNbr});
            return ((bool)(results[0]));
        }
        
        private System.Threading.SendOrPostCallback enabledOperationCompleted;
        
        /// <remarks/>
        public event enabledCompletedEventHandler enabledCompleted;
        
        /// <remarks/>
        public void enabledAsync(string partNbr) {
            this.enabledAsync(partNbr, null);
        }
        
        /// <remarks/>
        public void enabledAsync(string partNbr, object userState) {
            if ((this.enabledOperationCompleted == null)) {
                this.enabledOperationCompleted = new System.Threading.SendOrPostCallback(this.OnenabledOperationCompleted);
            }
            this.InvokeAsync("enabled", new object[] {
                        partNbr}, this.enabledOperationCompleted, userState);
        }
        
        private void OnenabledOperationCompleted(object arg) {
            if ((this.enabledCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.enabledCompleted(this, new enabledCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.alralio.com/webservices/CleanupTest", RequestNamespace="http://www.alralio.com/webservices", ResponseNamespace="http://www.alralio.com/webservices", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CleanupTest() {
            object[] results = this.Invoke("CleanupTest", new object[0]);
            return ((bool)(results[0]));
        }
        
        private System.Threading.SendOrPostCallback CleanupTestOperationCompleted;
        
        /// <remarks/>
        public event CleanupTestCompletedEventHandler CleanupTestCompleted;
        
        /// <remarks/>
        public void CleanupTestAsync() {
            this.CleanupTestAsync(null);
        }
        
        /// <remarks/>
        public void CleanupTestAsync(object userState) {
            if ((this.CleanupTestOperationCompleted == null)) {
                this.CleanupTestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCleanupTestOperationCompleted);
            }
            this.InvokeAsync("CleanupTest", new object[0], this.CleanupTestOperationCompleted, userState);
        }
        
        private void OnCleanupTestOperationCompleted(object arg) {
            if ((this.CleanupTestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CleanupTestCompleted(this, new CleanupTestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }

        private bool IsLocalFileSystemWebService(string url)
        {
            if (url == null || url == string.Empty)
            {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (wsUri.Port >= 1024 && string.Compare(wsUri.Host, "localHost", System.StringComparison.
                OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            return false;
        }
    }
}
