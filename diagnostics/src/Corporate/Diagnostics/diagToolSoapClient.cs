namespace Corporate.Diagnostics {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class diagToolSoapClient : System.ServiceModel.ClientBase<Corporate.Diagnostics.diagToolSoap>, Corporate.Diagnostics.diagToolSoap {
        
        public diagToolSoapClient() {
        }
        
        public diagToolSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public diagToolSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public diagToolSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public diagToolSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Corporate.Diagnostics.SendDiagToolDataResponse Corporate.Diagnostics.diagToolSoap.SendDiagToolData(Corporate.Diagnostics.SendDiagToolDataRequest request) {
            return base.Channel.SendDiagToolData(request);
        }
        
        public bool SendDiagToolData(int userID, string FileName, long FileSize, string FileContent) {
            Corporate.Diagnostics.SendDiagToolDataRequest inValue = new Corporate.Diagnostics.SendDiagToolDataRequest();
            inValue.Body = new Corporate.Diagnostics.SendDiagToolDataRequestBody();
            inValue.Body.userID = userID;
            inValue.Body.FileName = FileName;
            inValue.Body.FileSize = FileSize;
            inValue.Body.FileContent = FileContent;
            Corporate.Diagnostics.SendDiagToolDataResponse retVal = ((Corporate.Diagnostics.diagToolSoap)(this)).SendDiagToolData(inValue);
            return retVal.Body.SendDiagToolDataResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<Corporate.Diagnostics.SendDiagToolDataResponse> Corporate.Diagnostics.diagToolSoap.SendDiagToolDataAsync(Corporate.Diagnostics.SendDiagToolDataRequest request) {
            return base.Channel.SendDiagToolDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<Corporate.Diagnostics.SendDiagToolDataResponse> SendDiagToolDataAsync(int userID, string FileName, long FileSize, string FileContent) {
            Corporate.Diagnostics.SendDiagToolDataRequest inValue = new Corporate.Diagnostics.SendDiagToolDataRequest();
            inValue.Body = new Corporate.Diagnostics.SendDiagToolDataRequestBody();
            inValue.Body.userID = userID;
            inValue.Body.FileName = FileName;
            inValue.Body.FileSize = FileSize;
            inValue.Body.FileContent = FileContent;
            return ((Corporate.Diagnostics.diagToolSoap)(this)).SendDiagToolDataAsync(inValue);
        }
    }
}
