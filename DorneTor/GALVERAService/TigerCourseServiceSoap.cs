using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
namespace DorneTor.GALVERAService
{
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [ServiceContractAttribute(Namespace="http://www.course-service.example/", ConfigurationName="GALVERAService.TigerCourseServiceSoap")]
    public interface TigerCourseServiceSoap
    {
        
        [OperationContractAttribute(Action="http://www.course-service.example/BalanceCheck", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        string BalanceCheck(string key, int accountid, int itemid);
        
        [OperationContractAttribute(Action="http://www.course-service.example/Pay", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        string Pay(string key, int accountid, int itemid);
        
        [OperationContractAttribute(Action="http://www.course-service.example/GetYunAppUrl", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        ReturnObjectOfString GetYunAppUrl(string key, int accountid, int courseid, bool isQuery, int accounttype);
        
        [OperationContractAttribute(Action="http://www.course-service.example/GetCourseInfo", ReplyAction="*")]
        [XmlSerializerFormatAttribute(SupportFaults=true)]
        string GetCourseInfo(string key, int accountid, int courseid, bool isQuery, int accounttype);
    }
}
