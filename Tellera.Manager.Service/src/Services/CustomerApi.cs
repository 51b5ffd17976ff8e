/*
 * Exposes stored SQL queries as a web API. A caller passes a user name, a password and an API id,
 * and can add positional parameter values and a customer id. GetData picks the connection string,
 * switching to a customer's own database when that customer is set up for one. It then checks the
 * user and password, loads the API record, checks the user against the record's authorized list,
 * fills the query placeholders and runs the query into a DataTable. GetDataDataTable returns that
 * result as it is, while GetDataXml turns the result or its error messages into XML, and failures
 * come back as errors on the response instead of exceptions.
 */
using System.Data.SqlClient;
using System.Web;
using System.Xml.Linq;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Contracts;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;
using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.ModelService;
using TELLERA.Repository.Classes;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel.Activation;

namespace Tellera.Manager.Service.Services
{
    /// <summary>
    /// Müşteri İle İlgili Çalışabcak Serviceler
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class CustomerApi : BaseService, ICustomerApi
    {

        #region APIS ************************************************

        /// <summary>
        /// Returns GetData's response unchanged; on failure ResultData is still the default
        /// one-column table and the message list carries the reason.
        /// </summary>
        public CustomerApiResponse GetDataDataTable(string username, string userpsw, int apiid, List<string> param = null,int customerid = -1)
        {
            return GetData(username, userpsw, apiid, param,customerid);
        }

        public XElement GetDataXml(string username, string userpsw, int apiid, List<string> param = null, int customerid = -1)
        {
            var response = GetData(username, userpsw, apiid, param,customerid);
            // On error, each message becomes one row of an octopod table with a single error
            // column, so callers get XML either way and can tell the cases apart by the lowercase
            // table name against the Octopod data table.
            if (response.HasError)
            {
                var errTable = new DataTable("octopod");
                errTable.Columns.Add("error");

                foreach (var item in response.MessageList)
                {
                    var r = errTable.NewRow();
                    r["error"] = item.Message;
                    errTable.Rows.Add(r);
                }

                var strWriter = new StringWriter();
                // DataTable.WriteXml needs the table to have a name, which both branches supply;
                // the written text is then parsed back into an XElement.
                errTable.WriteXml(strWriter);
                return XElement.Parse(strWriter.ToString());
            }
            else
            {
                var strWriter = new StringWriter();
                response.ResultData.WriteXml(strWriter);
                return XElement.Parse(strWriter.ToString());
            }
        }

        #endregion APIS *********************************************

        /// <summary>
        /// Every early exit returns the same response with one error message, and any exception is
        /// caught and recorded on it too, so the order of checks (user, then API, then
        /// authorization) decides which message a caller sees.
        /// </summary>
        private CustomerApiResponse GetData(string username, string userpsw, int apiid, List<string> param, int customerid)
        {
            // ResultData starts as the default table so that even error responses have a named
            // table to serialize.
            var response = new CustomerApiResponse {ResultData = GetDefaultDataTable()};
            try
            {


                var connstr = ConfigurationManager.AppSettings["connection"];

                // Only a positive customer id can redirect the connection; the default -1 and 0
                // keep the configured connection.
                if (customerid > 0)
                {
                    var cinfo = Tools.GetCustomerID(customerid, 0);
                    // Connect type 0 with a URL means the customer has its own database on the
                    // same server: for URL Demo the database is TELLERA_OCTOPOD_Demo, reached with
                    // the customer's SQL login instead of the configured credentials.
                    if (cinfo.CustomerConnectType == 0 && !string.IsNullOrEmpty(cinfo.CustomerConnectUrl))
                    {
                        var connb = new SqlConnectionStringBuilder(connstr);
                        var cdbname = "TELLERA_OCTOPOD_" + cinfo.CustomerConnectUrl;
                        connstr = "data source=" + connb.DataSource + ";database=" + cdbname + ";uid=" +
                                  cinfo.CustomerSqlUserName + ";password=" + cinfo.CustomerSqlUserPsw +
                                  ";Connect Timeout=100000;pooling=false";
                    }

                  
                }
                var muser = new Repository<OctopusClientUsers>(connstr);
                var param1 = new Dictionary<string, object>();
                param1.Add("@UserName", username);
                var cuser = muser.GetById("", "UserName = @UserName", 0, true, param1).ResultT;

                // A UserID of 0 counts as no such user, and a wrong password gives the same
                // message, so the caller cannot tell which check failed.
                if (cuser.UserID == 0 || cuser.UserPassword != userpsw)
                {
                    response.AddError("Hatalı Kullanıcı...");
                    return response;
                }
                var mapi = new Repository<OctopodWebApi>(connstr);
                // The dictionary is reused for the API lookup, so it is cleared first to drop
                // @UserName.
                param1.Clear();
                param1.Add("@ApiID", apiid);
                var api = mapi.GetById("", "ApiID = @ApiID", 1, true, param1).ResultT;
                if (api.ApiID == 0)
                {
                    response.AddError("Geçersiz Api Bilgisi.");
                    return response;
                }

                // AuthorizedUsers is a comma list of user ids matched whole token by token: with
                // 3,7,12 user 7 passes but user 1 or 17 does not, and a space after a comma keeps
                // that id from matching.
                var auth = api.AuthorizedUsers.Split(',');
                var contains = auth.Contains(cuser.UserID.ToString());
                if (!contains)
                {
                    response.AddError("Yetkisiz Kullanıcı.");
                    return response;
                }
                var sqlparams = new Dictionary<string, object>();
                if (param != null)
                {
                    // count is the position in param, so the first value fills the [0] placeholder
                    // and the second the [1]; SetQueryValue gets the shared sqlparams dictionary,
                    // whose entries are bound below as SqlParameters.
                    var count = 0;
                    foreach (var p in param)
                    {
                        // "$P" + "aram[n]" is the $Param[n] placeholder.
                        api.Query = ReportService.SetQueryValue(api.Query, "aram[" + count + "]", p, sqlparams);
                        count++;
                    }
                }
                using (var docon = new SqlConnection(connstr))
                using (var docom = new SqlCommand(api.Query, docon))
                {
                    // A timeout of 0 lets the query run without a time limit.
                    docom.CommandTimeout = 0;
                    foreach (var sp in sqlparams) docom.Parameters.Add(new SqlParameter(sp.Key, sp.Value));
                    docon.Open();
                    var sqldr = docom.ExecuteReader();
                    // Rows are loaded into the table made at the start of GetData, which keeps its
                    // name Octopod.
                    response.ResultData.Load(sqldr);
                    sqldr.Close();
                    docon.Close();
                }

                return response;
            }
            catch (Exception exc)
            {
                response.AddError(exc);
                return response;
            }
        }

        /// <summary>
        /// Returns a fixed string without touching the database or checking a login.
        /// </summary>
        public string Data()
        {
            return "Octopod";
        }


       

        /// <summary>
        /// Builds the empty table named Octopod with one OctopodCol column that GetData puts in
        /// every response before anything else runs.
        /// </summary>
        private static DataTable GetDefaultDataTable()
        {
            return new DataTable("Octopod")
            {
                Columns = {"OctopodCol"}
            };
        }
    }
}
