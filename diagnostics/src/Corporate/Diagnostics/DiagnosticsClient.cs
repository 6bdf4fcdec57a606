namespace Corporate.Diagnostics {
    using BELVINOR.Corporate.Diagnostics.WebServices;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DiagnosticsClient : System.ServiceModel.ClientBase<Corporate.Diagnostics.IDiagnostics>, Corporate.Diagnostics.IDiagnostics {
        
        public DiagnosticsClient() {
        }
        
        public DiagnosticsClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DiagnosticsClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DiagnosticsClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DiagnosticsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public BELVINOR.Corporate.Diagnostics.WebServices.ResponseResult Add(string userName, string password, string model, int scriptType, string scriptName, string fileName, bool isSystemScript, bool isPublished, string version) {
            return base.Channel.Add(userName, password, model, scriptType, scriptName, fileName, isSystemScript, isPublished, version);
        }
        
        public BELVINOR.Corporate.Diagnostics.WebServices.ResponseResult Download(string userName, string password, int scriptId) {
            return base.Channel.Download(userName, password, scriptId);
        }
        
        public BELVINOR.Corporate.Diagnostics.WebServices.ResponseResult GetListByModel(string userName, string password, string model) {
            return base.Channel.GetListByModel(userName, password, model);
        }
        
        public BELVINOR.Corporate.Diagnostics.WebServices.ResponseResult GetAll(string userName, string password) {
            return base.Channel.GetAll(userName, password);
        }
        
        public BELVINOR.Corporate.Diagnostics.WebServices.ResponseResult Delete(string userName, string password, int scriptId) {
            return base.Channel.Delete(userName, password, scriptId);
        }
        
        public BELVINOR.Corporate.Diagnostics.WebServices.ResponseResult Upload(string userName, string password, int scriptId, byte[] data) {
            return base.Channel.Upload(userName, password, scriptId, data);
        }
    }
}
