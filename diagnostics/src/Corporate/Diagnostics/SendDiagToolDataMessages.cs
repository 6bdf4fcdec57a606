/*
 * WCF message contracts for one SOAP call: the request carries a user ID, a file name, a file size
 * and the file content, and the response carries one boolean result. Because IsWrapped is false,
 * each contract's Body member is written directly as the SOAP body element named in
 * MessageBodyMember. The DataMember Order values fix the order of that element's children.
 */
namespace Corporate.Diagnostics {
    // Message contracts of the diagToolSoap.SendDiagToolData operation (document/literal, bare wrapper).

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class SendDiagToolDataRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendDiagToolData", Namespace="http://www.vendor.example/webservices/", Order=0)]
        public Corporate.Diagnostics.SendDiagToolDataRequestBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://www.vendor.example/webservices/")]
    public partial class SendDiagToolDataRequestBody {
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public int userID;

        /// <summary>
        /// With EmitDefaultValue false, a null FileName is left out of the message, while userID
        /// and FileSize are always written, even when 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string FileName;

        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public long FileSize;

        /// <summary>
        /// A null FileContent is likewise omitted rather than sent as an empty element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string FileContent;
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public partial class SendDiagToolDataResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendDiagToolDataResponse", Namespace="http://www.vendor.example/webservices/", Order=0)]
        public Corporate.Diagnostics.SendDiagToolDataResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://www.vendor.example/webservices/")]
    public partial class SendDiagToolDataResponseBody {
        /// <summary>
        /// A reply without this element leaves the result at false, since the member is not marked
        /// IsRequired.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool SendDiagToolDataResult;
    }
}
