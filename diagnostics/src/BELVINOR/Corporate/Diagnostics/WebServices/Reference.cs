namespace BELVINOR.Corporate.Diagnostics.WebServices
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ScriptInfo", Namespace="http://schemas.datacontract.org/2004/07/BELVINOR.Corporate.Diagnostics.WebServic" +
        "es")]
    public partial class ScriptInfo : object, System.Runtime.Serialization.IExtensibleDataObject
    {
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        private System.DateTime DateCreatedField;
        
        private string FileNameField;
        
        private bool IsPublishedField;
        
        private bool IsSystemScriptField;
        
        private string ModelField;
        
        private int ScriptIDField;
        
        private string ScriptNameField;
        
        private int ScriptTypeField;
        
        private string VersionField;

        public System.Runtime.Serialization.ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime DateCreated
        {
            get
            {
                return this.DateCreatedField;
            }
            set
            {
                this.DateCreatedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FileName
        {
            get
            {
                return this.FileNameField;
            }
            set
            {
                this.FileNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsPublished
        {
            get
            {
                return this.IsPublishedField;
            }
            set
            {
                this.IsPublishedField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsSystemScript
        {
            get
            {
                return this.IsSystemScriptField;
            }
            set
            {
                this.IsSystemScriptField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Model
        {
            get
            {
                return this.ModelField;
            }
            set
            {
                this.ModelField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ScriptID
        {
            get
            {
                return this.ScriptIDField;
            }
            set
            {
                this.ScriptIDField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ScriptName
        {
            get
            {
                return this.ScriptNameField;
            }
            set
            {
                this.ScriptNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ScriptType
        {
            get
            {
                return this.ScriptTypeField;
            }
            set
            {
                this.ScriptTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Version
        {
            get
            {
                return this.VersionField;
            }
            set
            {
                this.VersionField = value;
            }
        }
    }
}

namespace Corporate.Diagnostics {
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(ConfigurationName="IDiagnostics")]
public interface IDiagnostics
{
    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDiagnostics/Add", ReplyAction="http://tempuri.org/IDiagnostics/AddResponse")]
    BELVINOR.Corporate.Diagnostics.WebServices.ResponseResult Add(string userName, string password, string model, int scriptType, string scriptName, string fileName, bool isSystemScript, bool isPublished, string version);

    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDiagnostics/Download", ReplyAction="http://tempuri.org/IDiagnostics/DownloadResponse")]
    BELVINOR.Corporate.Diagnostics.WebServices.ResponseResult Download(string userName, string password, int scriptId);

    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDiagnostics/GetListByModel", ReplyAction="http://tempuri.org/IDiagnostics/GetListByModelResponse")]
    BELVINOR.Corporate.Diagnostics.WebServices.ResponseResult GetListByModel(string userName, string password, string model);

    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDiagnostics/GetAll", ReplyAction="http://tempuri.org/IDiagnostics/GetAllResponse")]
    BELVINOR.Corporate.Diagnostics.WebServices.ResponseResult GetAll(string userName, string password);

    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDiagnostics/Delete", ReplyAction="http://tempuri.org/IDiagnostics/DeleteResponse")]
    BELVINOR.Corporate.Diagnostics.WebServices.ResponseResult Delete(string userName, string password, int scriptId);

    [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IDiagnostics/Upload", ReplyAction="http://tempuri.org/IDiagnostics/UploadResponse")]
    BELVINOR.Corporate.Diagnostics.WebServices.ResponseResult Upload(string userName, string password, int scriptId, byte[] data);
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.vendor.example/webservices/", ConfigurationName="diagToolSoap")]
public interface diagToolSoap
{
    // CODEGEN: Generating message contract since the wrapper name (SendDiagToolData) of message SendDiagToolDataRequest does not match the default value (SendDiagToolData)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/webservices/SendDiagToolData", ReplyAction="*")]
    SendDiagToolDataResponse SendDiagToolData(SendDiagToolDataRequest request);

    // CODEGEN: Generating message contract since the wrapper name (SendDiagToolData) of message SendDiagToolDataRequest does not match the default value (SendDiagToolData)
    [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/webservices/SendDiagToolData", ReplyAction="*")]
    System.Threading.Tasks.Task<SendDiagToolDataResponse> SendDiagToolDataAsync(SendDiagToolDataRequest request);
}
}
