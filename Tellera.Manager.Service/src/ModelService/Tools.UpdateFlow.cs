/*
 * Records decisions on workflow items stored in OCTOPOD_WORK_FLOWS and provides helpers used
 * around them. UpdateFlow stores one user's decision on an approval item. It then builds a C#
 * boolean expression from the other users' states on that item and evaluates it by compiling code
 * at run time through GetIfStateValueFlow. If the expression holds, it closes the item and passes
 * the next configured state to SaveFlow. The other methods load a user or an integration record,
 * build a default table or WCF binding, read a MAC address, and save master-detail grid rows,
 * rolling back on the first failed write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Web.Script.Serialization;
using System.Web.Http;
using System.CodeDom.Compiler;
using System.Reflection;
using static TELLERA.Repository.Classes.DbProvider;
using TELLERA.Repository.Classes;
using Microsoft.CSharp;

using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.Models.Document;
using Tellera.Manager.Service.Models;
using DevExpress.XtraReports.UI;
using System.Data;
using System.Data.SqlClient;
using System.ServiceModel;
using static ErpEntegration.IServiceCaller;

namespace Tellera.Manager.Service.ModelService
{
    public partial class Tools
    {
        /// <summary>
        /// Returns true when the decision is stored, or when the item stays open because other
        /// users have not decided. Returns false when the document already has an 'a25' row, when
        /// the item is no longer open, or on any failure.
        /// </summary>
        public static bool UpdateFlow(Repository<OctopusWorkFlows> rpt, string proses, int userid, OctopusProject project, string formname, int masterid, int updatestate, string description, int flowid, string entdb, string lang, string connection, int useridlog)
        {
            try
            {
                OctopusWorkFlow firstflow = new OctopusWorkFlow();
                OctopusWorkFlowConnection flowcon = new OctopusWorkFlowConnection();
                OctopusWorkFlow targetstate = new OctopusWorkFlow();
                OctopusWorkFlows updateflow = new OctopusWorkFlows();
                var where = "";
                // Any 'a25' row for this project, form and document blocks all further updates,
                // including a second updatestate 3 call, because the branch at the updatestate
                // check writes exactly such a row.
                var q = "select COUNT(*) from OCTOPOD_WORK_FLOWS WITH (NOLOCK) where FlowProses = 'a25' and FlowProjectID = " + project.ProjectID + " and FlowFormName = '" + (formname ?? "").Replace("'", "''") + "' and FlowDocumentID = " + masterid;
                var fls = rpt.GetByInt(q, false).ResultInt;
                if (fls > 0)
                {
                    return false;
                }

                where = "FlowID = " + flowid;
                // Loads the row being decided. Its project, document, form and item name scope
                // every later query, instead of the method's own project and masterid arguments.
                updateflow = rpt.GetById("", where, 0, false).ResultT;

                var flowFormNameSql = (updateflow.FlowFormName ?? "").Replace("'", "''");
                var flowItemNameSql = (updateflow.FlowItemName ?? "").Replace("'", "''");

                // Rows with FlowUserID 0 are the item rows, and the query orders them newest
                // first. A state other than 0 means the item was already closed, so the decision
                // is refused.
                q = "select FlowState from OCTOPOD_WORK_FLOWS WITH (NOLOCK) where FlowProjectID = " + updateflow.FlowProjectID + " and FlowDocumentID = " + updateflow.FlowDocumentID + " and FlowFormName = '" + flowFormNameSql + "' and FlowItemName = '" + flowItemNameSql + "' and FlowUserID = 0 order by FlowID desc";
                var lastItemState = rpt.GetByInt(q, false).ResultInt;
                if (lastItemState != 0)
                {
                    return false;
                }

                // State 3 does not touch the loaded row. It adds a new 'a25' row in state 1 and
                // reports whether the save returned a nonzero id.
                if (updatestate == 3)
                {
                    var savenew = new OctopusWorkFlows()
                    {
                        FlowDateTime = DateTime.Now,
                        FlowEndDateTime = DateTime.Now,
                        FlowUserID = userid,
                        FlowProjectID = project.ProjectID,
                        FlowState = 1,
                        FlowFormName = formname,
                        FlowDocumentID = masterid,
                        FlowProses = "a25",
                        FlowItemName = firstflow.FieldName,
                        FlowDescription = description,
                        FlowTaskFormName = "",
                        FlowItemText = firstflow.FieldText,
                        FlowItemAndor = ""
                    };
                    var id = rpt.Save(savenew, false);
                    if (id.ResultInt == 0)
                    {
                        return false;
                    }
                    return true;
                }
                else if ((proses == "a23" || proses == "a24") && updatestate == 0)
                {
                    updateflow.FlowState = 2;
                }
                else
                {
                    updateflow.FlowState = updatestate == 3 ? 1 : updatestate;
                }

                updateflow.FlowUserDescription = description;
                updateflow.FlowEndDateTime = DateTime.Now;
                rpt.Update(updateflow);

                // Finds the newest item row that is still open. Its FlowID marks where this
                // round's user rows begin, and the row itself is closed below.
                q = "select FlowID from OCTOPOD_WORK_FLOWS WITH (NOLOCK) where FlowProjectID = " + updateflow.FlowProjectID + " and FlowDocumentID = " + updateflow.FlowDocumentID + " and FlowFormName = '" + flowFormNameSql + "' and FlowItemName = '" + flowItemNameSql + "' and FlowUserID = 0 and FlowState = 0 order by FlowID desc";
                var sonflowid = rpt.GetByInt(q, false).ResultInt;

                string check = "";
                if (proses == "a23" || proses == "a24")
                {
                    firstflow = project.Detail.WorkFlow.FirstOrDefault(p => p.FieldType == CommonConstants.WORK_FLOW_STATE_first);
                    flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(p => p.Source == firstflow.FieldName && p.UserName.Length > 0 && p.Forms.Contains("^" + formname + "^"));

                    // User rows (FlowUserID above 0) created after the open item row, in creation
                    // order, each holding one user's state and its link operator.
                    var flowFlows = rpt.GetAll("", "FlowID > " + sonflowid + @" and FlowItemName = '" + flowItemNameSql + @"' and FlowUserID > 0 and FlowProjectID = " + updateflow.FlowProjectID + @" and FlowDocumentID = " + updateflow.FlowDocumentID + @" and  FlowFormName = '" + flowFormNameSql + "' order by FlowID").ResultList;
                    check = @"if ( ";
                    string andor = "&&";
                    // Each row adds "0 != state" followed by the operator stored on the next row.
                    // The last row reuses the previous operator, which the Remove call cuts off.
                    // Example: states 1 and 0, with "||" on the second row, give "if ( 0 != 1 || 0
                    // != 0 || ". After trimming and the tail appended below, this becomes "if ( 0
                    // != 1 || 0 != 0) return 1; else return 0;", which evaluates to 1.
                    for (int i = 0; i < flowFlows.Count; i++)
                    {
                        var user = flowFlows[i];
                        var n = i + 1;
                        if (n < flowFlows.Count)
                            andor = flowFlows[n].FlowItemAndor;

                        check += @"0 != " + user.FlowState + " " + andor + " ";
                    }
                    // Removes the trailing operator and its space. This is three characters only
                    // for the two-character operators such as "&&" or "||".
                    check = check.Remove(check.Length - 3, 3);
                }
                check += @") return 1; else return 0;";

                // The item closes when the compiled expression returns 1, or unconditionally for
                // an item whose text is "Add Custom User". A -1 result from a failed compilation
                // leaves it open.
                if (GetIfStateValueFlow(check) == 1 || updateflow.FlowItemText == @"Add Custom User")
                {
                    // The statement built here moves every item row still in state 0 to state 4.
                    // It runs after the open row has been set to 1, so that row keeps state 1.
                    q = "UPDATE OCTOPOD_WORK_FLOWS set FlowState = 4  where FlowState = 0 and FlowItemName = '" + flowItemNameSql + "' and FlowDocumentID = " + updateflow.FlowDocumentID + " and FlowProjectID = " + updateflow.FlowProjectID + " and  FlowFormName = '" + flowFormNameSql + "'";
                    var update = "UPDATE OCTOPOD_WORK_FLOWS set FlowState = 1 , FlowEndDateTime = '" + DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + "' where FlowID = " + sonflowid + "";
                    rpt.Update(update);
                    rpt.Update(q);

                    // Maps the decision to the ResultType names used by the workflow connections.
                    // a24 uses remove/done, and other processes use notconfirmation/confirmation.
                    string flowresults = updatestate == 0 ? "notconfirmation" : "confirmation";
                    if (proses == "a24")
                        flowresults = updatestate == 0 ? "remove" : "done";

                    if (flowresults == "confirmation" || flowresults == "done")
                    {
                        // A positive result is turned into the negative one when any user row in
                        // this round is in state 2. Example: under a23, one approval and one
                        // rejection give notconfirmation.
                        q = @"select top 1 FlowID from OCTOPOD_WORK_FLOWS WITH (NOLOCK) where FlowID > " + sonflowid + @" and FlowItemName = '" + flowItemNameSql + @"' and FlowUserID > 0 and FlowProjectID = " + updateflow.FlowProjectID + @" and FlowDocumentID = " + updateflow.FlowDocumentID + @" and  FlowFormName = '" + flowFormNameSql + @"' and FlowState = 2 order by FlowID";
                        var redcheck = rpt.GetByInt(q, false).ResultInt;
                        if (redcheck > 0)
                        {
                            flowresults = proses == "a24" ? "remove" : "notconfirmation";
                        }
                    }

                    // Picks the connection leaving this item for the chosen result. The form must
                    // appear in its '^'-delimited Forms list. The connection's Target names the
                    // workflow state to enter next.
                    flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(p => p.Source == updateflow.FlowItemName && p.ResultType == flowresults && p.Forms.Contains("^" + formname + "^"));
                    targetstate = flowcon == null ? null : project.Detail.WorkFlow.FirstOrDefault(p => p.FieldName == flowcon.Target);
                    if (targetstate != null)
                    {
                        if (!SaveFlow(rpt, targetstate, 0, project, formname, masterid, null, 1, "", flowid, entdb, lang, connection, useridlog))
                            return false;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged against the caller's log user and reported as false.
                // Writes that already ran are not undone here.
                Tools.LogYaz(ex.Message, connection, useridlog);
                return false;
            }
        }

        /// <summary>
        /// The value is used as the body of a static int method in generated code. It must
        /// therefore be complete statements that return an int. Compilation happens in memory on
        /// every call. Any exception, including one caused by a compile error, yields -1.
        /// </summary>
        public static int GetIfStateValueFlow(string value)
        {
            try
            {
                var provider = CodeDomProvider.CreateProvider("csharp");
                var param = new CompilerParameters { GenerateInMemory = true };

                var code = "using System; namespace Octopus {  public class OctopusClass { public static int OctopusResult() {  " + value + " } } }";

                var results = provider.CompileAssemblyFromSource(param, code);
                var assembly = results.CompiledAssembly;
                var program = assembly.CreateInstance("Octopus.OctopusClass");
                return Convert.ToInt32(program.GetType().InvokeMember("OctopusResult", BindingFlags.InvokeMethod, null, program, null));
            }
            catch (Exception ex)
            {
                return -1;
            }
        }

        /// <summary>
        /// Like GetIfStateValueFlow but returns a string. Single quotes become double quotes first,
        /// so callers can write string literals with apostrophes. The assembly is not generated in
        /// memory and references System.dll. Compile errors are logged with line and column and
        /// give "", as does any exception.
        /// </summary>
        public static string GetIfStateValue(string value, int userid, string connection)
        {
            try
            {
                value = value.Replace("'", "\"");
                var code = "using System; namespace Octopus {  public class OctopusClass { public static string OctopusResult() {  " + value + " } } }";

                var provider = new CSharpCodeProvider();
                var param = new CompilerParameters { GenerateInMemory = false };
                param.ReferencedAssemblies.Add("System.dll");
                var newresults = provider.CompileAssemblyFromSource(param, code);
                if (newresults.Errors.HasErrors)
                {
                    var sb = new StringBuilder("Compiler Errors :\r\n");
                    foreach (CompilerError err in newresults.Errors)
                    {
                        sb.AppendFormat("Line {0},{1}\t: {2}\n", err.Line, err.Column, err.ErrorText);                        
                    }
                    Tools.LogYaz(sb.ToString(), connection, userid);
                    return "";
                }
                else
                {
                    var assembly = newresults.CompiledAssembly;
                    var program = assembly.CreateInstance("Octopus.OctopusClass");
                    return program.GetType().InvokeMember("OctopusResult", BindingFlags.InvokeMethod, null, program, null).ToString();
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Loads a user and decodes the menu and image byte fields as UTF-8 text. An empty image is
        /// replaced by a built-in PNG data URI. On failure the error is logged, and the object
        /// returned is whatever had been assigned before the exception.
        /// </summary>
        public static OctopusClientUsers GetUserID(int id, string connection)
        {
            var user = new OctopusClientUsers();

            try
            {
                Repository<OctopusClientUsers> rpt = new Repository<OctopusClientUsers>(connection);
                user = rpt.GetById("", "UserID = " + id, 0, true).ResultT;
                user.UserMenuStr = System.Text.Encoding.UTF8.GetString(user.UserMenu);
                user.UserImageBase64 = System.Text.Encoding.UTF8.GetString(user.UserImage);
                if (string.IsNullOrEmpty(user.UserImageBase64)) user.UserImageBase64 = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAADIAAAAyBAMAAADsEZWCAAAAElBMVEXR0dGqqqrCwsKysrK5ubnKysqGpJ8RAAAAtUlEQVQ4y72TMQ7CMAxFTaAH+CnsKRI7QepOBvZWgvtfBaESSv1jKRKob32K/W238iOP40lKuATAC9NEvLiy6TBxoSdvwa+2WVCrER+USbMJSxNhNcLMeW3D2UwTzEkHWnXG3FsrtdVg760qdW22nXltSRSNyolmVIPyZ+XJNOo6HGEQo9xeLOP/ZDZmH9t0VmqHiZ5WkNThWKBdKBfxxa1wUP3n34GycmD6vH4m5CbEIc/OyBPDUSvwZuB80QAAAABJRU5ErkJggg==";
            }
            catch (Exception ex)
            {
                Tools.LogYaz(ex.Message, connection, id);
            }
            return user;
        }

        /// <summary>
        /// A non-empty reportquery is run with paramlist to obtain the integration ID, and formname
        /// is cleared so the lookup goes by that ID. Otherwise the record is found by project and
        /// form name.
        /// </summary>
        public static OctopusIntegration GetIntegrationID(string formname, int Id, int userid, int projectid, string connection, string reportquery = "", Dictionary<string, object> paramlist = null)
        {
            try
            {
                Repository<OctopusIntegration> rpt = new Repository<OctopusIntegration>(connection);
                OctopusIntegration integration = new OctopusIntegration();

                if (!string.IsNullOrEmpty(reportquery))
                {
                    formname = "";
                    Id = rpt.GetByInt(reportquery, true, paramlist).ResultInt;
                }

                integration = string.IsNullOrEmpty(formname) ? rpt.GetById("", "IntegrationID = " + Id, 0, true).ResultT :
                    rpt.GetById("", "IntegrationProjectID = " + projectid + " and IntegrationProjectFormName = '" + formname.Replace("'", "''") + "'", 0, true).ResultT;

                // IntegrationData holds a binary-serialized list of details. The formatter matches
                // assemblies by simple name, and the custom binder resolves the serialized type
                // names. Any failure is logged and returns an empty OctopusIntegration.
                integration.Details = new List<OctopusIntegrationDetail>();
                using (var stream = new MemoryStream(integration.IntegrationData))
                {
                    var formatter = new BinaryFormatter();
                    formatter.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                    formatter.Binder = new PreMergeToMergedDeserializationBinder();

                    integration.Details.AddRange((List<OctopusIntegrationDetail>)formatter.Deserialize(stream));
                }

                return integration;
            }
            catch (Exception ex)
            {
                Tools.LogYaz(ex.Message, connection, userid);
                return new OctopusIntegration();
            }
        }

        public static DataTable GetDefaultDataTable()
        {
            // A one-column table, named "new" with a column "new".
            return new DataTable("new") { Columns = { "new" } };
        }

        private static BasicHttpBinding GetDefaultBinding()
        {
            // Every size and reader quota is set to Int32.MaxValue, so large messages are not
            // rejected by size. Clients authenticate with Windows credentials at the transport
            // level, without requiring HTTPS. Cookies are kept between calls.
            return new BasicHttpBinding()
            {
                AllowCookies = true,
                MaxBufferPoolSize = 2147483647,
                MaxBufferSize = 2147483647,
                MaxReceivedMessageSize = 2147483647,
                Security = { Mode = BasicHttpSecurityMode.TransportCredentialOnly, Transport = { ClientCredentialType = HttpClientCredentialType.Windows } },
                ReaderQuotas =
                {
                    MaxStringContentLength = 2147483647,
                    MaxArrayLength = 2147483647,
                    MaxDepth = 2147483647,
                    MaxBytesPerRead = 2147483647
                }
            };
        }

        public static string GetMACAddress()
        {
            NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
            String sMacAddress = string.Empty;

            // Keeps the first adapter, in enumeration order, whose address string is non-empty.
            // Later adapters are skipped. The result is "" when no adapter reports an address.
            foreach (NetworkInterface adapter in nics)
            {
                if (sMacAddress == String.Empty)
                {
                    sMacAddress = adapter.GetPhysicalAddress().ToString();
                }
            }
            return sMacAddress;
        }

        /// <summary>
        /// Writes the rows of a JSON grid as detail records of a form and returns the updated grid
        /// JSON. The returned ID is that of the last saved row.
        /// </summary>
        public static MasterSaveReturn SaveFormMasterGrid(OctopusProject project, Dictionary<string, string> form, string tablename, int userid, int projeid, int formtype, string connection, string lang, string entdb, string griddata, string formname, string deleterows, Repository<OctopusItems> rpt, DateTime savedate)
        {
            var ID = 0;
            var rowUserTableID = "";
            var msr = new MasterSaveReturn();
            var serializer = new JavaScriptSerializer();
            // "[]" has length 2, so an empty grid skips all work and returns ID 0.
            if (griddata.Length > 2)
            {
                dynamic data = serializer.Deserialize(griddata, typeof(object));
                var detailitems = project.Detail.Items.Where(p => p.FormID == formname);

                // temp is the caller's form dictionary, not a copy. Each row's values overwrite
                // its entries, and a key missing from a later row keeps the earlier row's value.
                var temp = form;
                var rowid = 0;

                // deleterows is a comma-separated list of record IDs, and empty entries are
                // skipped. The first failed delete rolls back the transaction held by the
                // repository's provider and returns the error.
                if (!string.IsNullOrEmpty(deleterows))
                {
                    var delsplit = deleterows.Split(',');
                    foreach (var d in delsplit)
                    {
                        if (string.IsNullOrEmpty(d)) continue;

                        var query = DatabaseService.GetNewFormRemoveQuery(tablename, Convert.ToInt32(d));

                        var rq = rpt.Save(query, false);

                        if (rq.HasError)
                        {
                            rpt.dbprovider.ConTranRollBack();
                            msr.Error = rq.Error;
                            return msr;
                        }
                    }
                }

                foreach (dynamic item in data)
                {
                    var detailitem = new OctopusItems();

                    rowUserTableID = "0";
                    foreach (KeyValuePair<string, object> itemd in item)
                    {
                        var key = itemd.Key;
                        string val = itemd.Value == null ? "" : itemd.Value.ToString();

                        // An empty UserTableID becomes null, and the row is then skipped. A row
                        // without the key keeps "0" and is saved as a new record.
                        if (key == "UserTableID")
                        {
                            val = string.IsNullOrEmpty(val) ? null : val;
                            rowUserTableID = val;
                        }

                        if (temp.ContainsKey(key))
                            temp[key] = val;
                        else
                            temp.Add(key, val);
                    }
                    if (string.IsNullOrEmpty(rowUserTableID)) continue;

                    // The query uses the form's first master-detail item and the grid columns
                    // whose FieldID equals that item's FieldName. rowid passes the index of the
                    // row among the saved ones.
                    detailitem = detailitems.Where(p => p.FieldType.Equals((int)FormItemType.MasterDetail)).FirstOrDefault();
                    var savequery = DatabaseService.GetNewFormQueryMasterDetail(detailitems, project.Detail.GridColList.Where(p => p.FieldID == detailitem.FieldName), temp, tablename, Convert.ToInt32(rowUserTableID), userid, projeid, formtype, rowid, connection, lang, entdb, savedate);

                    if (String.IsNullOrEmpty(savequery))
                        continue;

                    var r = rpt.Save(savequery, false);
                    ID = r.ResultInt;

                    if (r.HasError)
                    {
                        rpt.dbprovider.ConTranRollBack();
                        msr.Error = r.Error;
                        return msr;
                    }

                    // New rows get the ID returned by the save written back into the grid data.
                    // The serialized griddata therefore carries the keys of the inserted records.
                    if (rowUserTableID == "0")
                    {
                        item["UserTableID"] = ID.ToString();
                    }

                    // A save that returns ID 0 without an error also rolls back, but msr carries
                    // no error text and its ID stays 0.
                    if (ID == 0)
                    {
                        rpt.dbprovider.ConTranRollBack();
                        return msr;
                    }

                    rowid++;
                }

                msr.griddata = serializer.Serialize(data);
            }

            msr.ID = ID;
            return msr;
        }

    }
}
