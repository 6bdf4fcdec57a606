namespace BELVINOR.Corporate.Diagnostics.WebServices
{
    /// <summary>
    /// Reply of every IDiagnostics operation: an error number (0 = success) and message, the script
    /// listing of GetListByModel/GetAll and the script bytes of Download.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="ResponseResult", Namespace="http://schemas.datacontract.org/2004/07/BELVINOR.Corporate.Diagnostics.WebServic" +
        "es")]
    public partial class ResponseResult
    {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMessage { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int ErrorNumber { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] ScriptData { get; set; }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ScriptInfo[] ScriptListing { get; set; }
    }
}
