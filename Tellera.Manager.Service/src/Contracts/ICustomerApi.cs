/*
 * Sets up the webHttp endpoints of the customer data api. Two POST operations take the same query
 * string and differ only in result format: JSON for GetDataDataTable and XML for GetDataXml. A
 * third operation is a GET with no parameters. The UriTemplate of each operation, not its method
 * name, fixes the path clients call.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Xml.Linq;
using Tellera.Manager.Service.Messages.Response;

namespace Tellera.Manager.Service.Contracts
{
    /// <summary>
    /// REST (webHttp) api: primitives in the query string, the List&lt;string&gt; param as the POST body.
    /// </summary>
    [ServiceContract]
    public interface ICustomerApi
    {
        /// <summary>
        /// Because the body style is Bare, the POST body is the JSON array itself, such as
        /// ["a","b"], with no wrapper object naming param.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetDataDataTable?username={username}&userpsw={userpsw}&apiid={apiid}&customerid={customerid}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        CustomerApiResponse GetDataDataTable(string username, string userpsw, int apiid, List<string> param = null, int customerid = -1);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "GetDataXml?username={username}&userpsw={userpsw}&apiid={apiid}&customerid={customerid}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Xml)]
        XElement GetDataXml(string username, string userpsw, int apiid, List<string> param = null, int customerid = -1);

        [OperationContract]
        [WebGet(UriTemplate = "Data", ResponseFormat = WebMessageFormat.Json)]
        string Data();
    }
}
