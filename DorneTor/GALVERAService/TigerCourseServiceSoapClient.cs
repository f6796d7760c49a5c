/*
 * WCF proxy for the course service. Each method passes its arguments unchanged to the channel that
 * ClientBase builds from the configured endpoint and returns the service's answer, so a fault or
 * timeout reaches the caller as the channel's exception. ReturnObjectOfString is the
 * XML-serialized result of GetYunAppUrl.
 */
using System;
using System.ServiceModel;
using System.Xml.Serialization;
namespace DorneTor.GALVERAService
{
    /// <summary>
    /// WCF client of the course service; the parameterless constructor uses the endpoint that
    /// App.config declares for GALVERAService.TigerCourseServiceSoap.
    /// </summary>
    public partial class TigerCourseServiceSoapClient : ClientBase<TigerCourseServiceSoap>, TigerCourseServiceSoap
    {
        public TigerCourseServiceSoapClient()
        {
        }

        public string BalanceCheck(string key, int accountid, int itemid)
        {
            // All four methods go through this one channel of the instance.
            return Channel.BalanceCheck(key, accountid, itemid);
        }

        public string Pay(string key, int accountid, int itemid)
        {
            return Channel.Pay(key, accountid, itemid);
        }

        public ReturnObjectOfString GetYunAppUrl(string key, int accountid, int courseid, bool isQuery, int accounttype)
        {
            return Channel.GetYunAppUrl(key, accountid, courseid, isQuery, accounttype);
        }

        public string GetCourseInfo(string key, int accountid, int courseid, bool isQuery, int accounttype)
        {
            return Channel.GetCourseInfo(key, accountid, courseid, isQuery, accounttype);
        }
    }

    /// <summary>
    /// GetYunAppUrl的返回对象
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "http://www.course-service.example/")]
    public partial class ReturnObjectOfString
    {
    }
}
