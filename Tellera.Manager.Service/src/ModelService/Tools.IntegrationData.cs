/*
 * Sends a saved form record and its detail lines into an external ERP document through the v14 or
 * v15 entegration service, then writes the ERP ids it gets back into the form tables.
 * IntegrationSave reads the header row with GetUserFormDataListDataTable and the detail rows with
 * GetUserFormDetailList, and both of these go through GetDataTable. An integration definition,
 * found with a query built from the report query over those rows, chooses the ERP document, the
 * target database and the column mapping. An optional data source query can replace the rows.
 * GetDataTableData runs free SQL with $PEntDb substituted. Failures are passed to LogYaz and come
 * back as an error result or an empty table.
 */
using TELLERA.Repository.Classes;
using Tellera.Manager.Service.Models.Designer;
using ErpEntegration;
using ErpEntegration.Mikro.v14;
using ErpEntegration.Mikro.v15;
using ErpEntegration.Mikro.v14.EntObjects;
using ErpEntegration.Mikro.v15.EntObjects;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using System.Web.Http;
using DevExpress.XtraReports.UI;
using System.Data.SqlClient;
using System.Net.Mail;

namespace Tellera.Manager.Service.ModelService
{
    public partial class Tools
    {
        /// <summary>
        /// A result with no Error means either that the ERP save worked or that no integration was
        /// found. If repository is null, one is built from the connection and used for the
        /// write-back updates.
        /// </summary>
        public static Result<int> IntegrationSave(OctopusProject proje,string tablename, string formname, string masterid, int saveuserid, Repository<OctopusItems> repository, string connection, string reportquery, string entdb, string lang)
        {
            Result<int> result = new Result<int>();
            try
            {
                // masterid must parse as an int; a non-numeric value throws and lands in the outer
                // catch.
                var ft = GetUserFormDataListDataTable(tablename, Convert.ToInt32(masterid), "", saveuserid, connection);
                var fd = GetUserFormDetailList(tablename, masterid, false, saveuserid, connection);
                DataSet ds = new DataSet("filedataset");
                ds.Tables.Add(ft);
                // The detail table gets a fixed name so the report query can refer to it. The
                // header table keeps the name GetDataTable gave it: "OctopusTable", or "error"
                // when the table is missing.
                fd.TableName = "OctopodTableDetail";
                ds.Tables.Add(fd);
                var queryparams = new Dictionary<string, object>();
                // Placeholders in reportquery are resolved against ds. The parameters collected
                // into queryparams go to GetIntegrationID along with the query.
                var query = MailService.SetStringDataQuery(reportquery, ds, saveuserid, entdb, connection, lang, null, null, 0, queryparams);
                var integration = GetIntegrationID(formname, 0, saveuserid, proje.ProjectID, connection ,query, queryparams);
                var rrep = false;
                // rrep marks that the repository was created here, and it is passed on to each
                // Update call.
                if (repository == null)
                {
                    repository = new Repository<OctopusItems>(connection);
                    rrep = true;
                }
                if (integration.IntegrationID > 0)
                {
                    // With a data source set, ft is replaced by the result of the stored field
                    // query (ReportFields row FID). Every ERP dataset then reads its rows from ft
                    // and keys them by UserTableID.
                    if (integration.IntegrationDataSourceID > 0)
                    {
                        var fld = new Repository<ReportFields>(connection).GetById("", "FID = " + integration.IntegrationDataSourceID, 0, true).ResultT;
                        var fieldparams = new Dictionary<string, object>();
                        fld.FieldQuery = MailService.SetStringDataQuery(fld.FieldQuery, ds, saveuserid, entdb, connection, lang, null, null, 0, fieldparams);
                        var frq = ReportService.ReportResult(fld.FieldQuery, false, entdb, connection, saveuserid, 0, fieldparams);
                        if (frq.HasError)
                        {
                            LogYaz(frq.Error, connection, saveuserid);
                            result.Error = frq.Error;
                            return result;
                        }
                        ft = frq.ResultTable;
                    }
                    // Each FullName group is one ERP dataset, and its key is the name passed to
                    // FindDataSet.
                    var integrationdetails = integration.Details.GroupBy(g => g.FullName);
                    var mikroService = new ErpEntegration.Mikro.v15.MikroAppService();
                    var mikroService14 = new ErpEntegration.Mikro.v14.MikroAppService();

                    IEntegrationService c14 = new ErpEntegration.Mikro.v14.EntObjects.MikroEntService(mikroService14);
                    IEntegrationService c15 = new ErpEntegration.Mikro.v15.EntObjects.MikroEntService(mikroService);

                    string uid = "";
                    string psw = "";
                    var IntegrationSqlConnection = new SqlConnection(connection);

                    // Credentials come from the connection string. For example,
                    // "Server=x;UID=sa;Password=p" gives uid "sa" and psw "p". A matching segment
                    // with no '=' throws at the index.
                    string[] vboctopuserverisi = connection.Split(';');
                    foreach (string keyvalue in vboctopuserverisi)
                    {
                        if (keyvalue.ToLower().Contains("uid"))
                        {
                            uid = keyvalue.Split('=')[1];
                        }
                        if (keyvalue.ToLower().Contains("password") || keyvalue.ToLower().Contains("psw"))
                        {
                            psw = keyvalue.Split('=')[1];
                        }
                    }

                    // IntegrationType 0 selects v14 and any other value selects v15. The login
                    // targets the server of the connection string and the database
                    // IntegrationDBName.
                    var loginresult = (integration.IntegrationType == 0) ? c14.Login(IntegrationSqlConnection.DataSource, integration.IntegrationDBName, uid, psw, true) : c15.Login(IntegrationSqlConnection.DataSource, integration.IntegrationDBName, uid, psw, true);

                    if (loginresult.ResultType == EntResultType.ErrorOccured)
                    {
                        result.Error = loginresult.Exception.Message;
                        LogYaz(loginresult.Exception.Message, connection, saveuserid);
                        return result;
                    }

                    // Uses the same type choice as the login; a null IntegrationDocumentID becomes
                    // 0.
                    var ent = (integration.IntegrationType != 0) ? c15.GetEntObj(integration.IntegrationDocumentID ?? 0) : c14.GetEntObj(integration.IntegrationDocumentID ?? 0);

                    var pObject = new Object();
                    // Holds the header rows once the "Main" dataset has loaded them, and only when
                    // there is no data source. A "$P" column missing from a detail table falls
                    // back to this table's first row, so that fallback only finds values if Main
                    // came earlier in key order.
                    DataTable dtSqlMain = new DataTable("mainnew");
                    foreach (var intGroup in integrationdetails.OrderBy(s => s.Key))
                    {
                        IEntDataSet mt = ent.FindDataSet(intGroup.Key);
                        DataTable dt = new DataTable("new");
                        var frm = proje.Detail.Forms.FirstOrDefault(s => s.Name == formname);
                        // Without a data source, the Main dataset reads the header table and every
                        // other dataset reads the _DETAIL rows of the same master record.
                        if (integration.IntegrationDataSourceID == 0)
                        {
                            // An empty masterid is read as 0.
                            if (mt.Name == "Main") dtSqlMain = GetUserFormDataListDataTable(frm.TableName, Convert.ToInt32(string.IsNullOrEmpty(masterid) ? "0" : masterid), "", saveuserid, connection);
                            dt = mt.Name == "Main" ? dtSqlMain : GetUserFormDetailList(frm.TableName, masterid, false, saveuserid, connection);
                        }
                        else
                        {
                            dt = ft;
                        }
                        for (int i = 0;i < dt.Rows.Count;i++ )
                        {
                            Dictionary<string, object> works = new Dictionary<string, object>();
                            // Header rows are keyed by UserTableID and detail rows by
                            // UserDetailTableID. With a data source it is always UserTableID. An
                            // empty cell gives id 0.
                            var cName = mt.Name == "Main" ? "UserTableID" : "UserDetailTableID";
                            if (integration.IntegrationDataSourceID > 0) cName="UserTableID";
                            var id = Convert.ToInt32(string.IsNullOrEmpty(dt.Rows[i][cName].ToString()) ? "0" : dt.Rows[i][cName]);
                            foreach (var col in intGroup)
                            {
                                // Mappings with no ColName are skipped.
                                if (string.IsNullOrEmpty(col.ColName))
                                {
                                    continue;
                                }
                                // A ColName holding "$P" names a source column once "$P" is
                                // removed; for example "$PStockCode" reads StockCode from the
                                // current row. Any other ColName is a literal, converted to
                                // IntegrationDataType.
                                if (col.ColName.Contains("$P"))
                                {
                                    var ncolName = col.ColName.Replace("$P", "");
                                    if (dt.Columns.Contains(ncolName))
                                    {
                                        pObject = dt.Rows[i][ncolName];
                                    }
                                    else
                                    {
                                        if (dtSqlMain.Columns.Contains(ncolName))
                                        {
                                            // The fallback reads the first header row, whatever
                                            // row of the detail table is being processed.
                                            pObject = dtSqlMain.Rows[0][ncolName];
                                        }
                                        else
                                        {
                                            // A column found in neither table is left out of the
                                            // record.
                                            continue;
                                        }
                                    }
                                }
                                else
                                {
                                    pObject = DatabaseService.ConvertIntegrationValue(col.ColName, col.IntegrationDataType);
                                }
                                // Two mappings with the same IntegrationColName in one group make
                                // Add throw. The outer catch then fails the whole save.
                                works.Add(col.IntegrationColName, pObject);
                            }
                            if (works.Count > 0)
                            {
                                // The source key looks like "Form-Header-12" or "Form-Detail-7".
                                // Detail is chosen when the group's FullName contains
                                // "DetailViews". The key is parsed back after the save to find the
                                // row to update.
                                var hde = intGroup.FirstOrDefault().FullName.Contains("DetailViews") ? "Detail" : "Header";
                                mt.AddData(frm.Name + "-" + hde + "-" + id,works);
                            }
                        }
                    }

                    // One Save covers every dataset filled above.
                    var saveresult = ent.Save();
                    if (saveresult.ResultType == EntResultType.Success)
                    {
                        foreach (var intGroup in integrationdetails.OrderBy(s => s.Key))
                        {
                            // RecordInfo pairs each source key added to the dataset with the ERP
                            // object created for it.
                            foreach (var entdr in ent.FindDataSet(intGroup.Key).RecordInfo())
                            {
                                var obj = entdr.TargetObject;
                                // The key is parsed from the end so form names containing '-'
                                // still work. For example, "Sales-Order-Detail-7" gives form
                                // "Sales-Order", type "Detail" and id "7".
                                var fsplit = entdr.SourceObject.ToString().Split('-');
                                var ocformname = string.Join("-", fsplit, 0, fsplit.Length - 2);
                                var hdtype = fsplit[fsplit.Length - 2];
                                var orgid = fsplit[fsplit.Length - 1];
                                var orgform = proje.Detail.Forms.FirstOrDefault(s => s.Name == ocformname);
                                // Records whose form name is not in the project are skipped.
                                if (orgform != null)
                                {
                                    // Header ids go to the base table by UserTableID and detail
                                    // ids to the _DETAIL table by UserDetailTableID. With a data
                                    // source, every id goes to the base table.
                                    var mytable = orgform.TableName + (hdtype == "Detail" ? "_DETAIL" : "");
                                    var whcol = hdtype == "Header" ? "UserTableID" : "UserDetailTableID";
                                    if (integration.IntegrationDataSourceID > 0) { mytable= orgform.TableName; whcol = "UserTableID"; }
                                    // The target object's string form is written as the
                                    // IntegrationID value.
                                    var updateOcto = "UPDATE " + mytable + " SET IntegrationID = " + obj + " WHERE "+ whcol+" = " + orgid;
                                    repository.Update(updateOcto, rrep, null);
                                }
                            }
                        }
                    }
                    else
                    {
                        // When the ERP save fails, nothing is written back to the form tables.
                        LogYaz(saveresult.Exception.Message, connection, saveuserid);
                        result.Error = saveresult.Exception.Message;
                        return result;
                    }
                }
                // When no integration matched (IntegrationID 0), the result returns empty without
                // contacting the ERP.
                return result;
            }
            catch (Exception ex)
            {
                LogYaz(ex.Message, connection, saveuserid);
                result.Error = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// The default filter is UserTableID = id. A non-empty wherequery replaces it completely.
        /// An empty tablename, or any exception, returns an empty unnamed table.
        /// </summary>
        public static DataTable GetUserFormDataListDataTable(string tablename, int id, string wherequery, int userid, string connection)
        {
            try
            {
                if (tablename != "")
                {
                    var whsql = "UserTableID = " + id;
                    if (!string.IsNullOrEmpty(wherequery))
                    {
                        whsql = wherequery;
                    }
                    return GetDataTable(tablename, id, whsql, userid, connection);
                }
                else
                {
                    return new DataTable();
                }
            }
            catch (Exception ex)
            {
                LogYaz(ex.Message, connection, userid);
                return new DataTable();
            }
        }

        /// <summary>
        /// When mastergrid is false, this reads tablename_DETAIL rows whose MasterTableID equals
        /// id. When it is true, it reads tablename rows whose UserTableID is in the comma list id.
        /// An id that is not numeric throws, is logged and gives an empty table.
        /// </summary>
        public static DataTable GetUserFormDetailList(string tablename, string id, bool mastergrid, int userid, string connection)
        {
            try
            {
                tablename = !mastergrid ? tablename + "_DETAIL" : tablename;
                string wherequery = !mastergrid ? " MasterTableID = " + int.Parse(id.Trim()) : " UserTableID in (" + ToIdList(id) + ")";
                // ORDER BY can go inside the filter because GetDataTable only adds "where " in
                // front of it.
                wherequery = wherequery + " ORDER BY LineNumber";
                return GetDataTable(tablename, 0, wherequery, userid, connection);
            }
            catch (Exception ex)
            {
                LogYaz(ex.Message, connection, userid);
                return new DataTable();
            }
        }

        /// <summary>
        /// Turns "3, 5,8" into "3,5,8"; each element is parsed as an int, so any non-numeric
        /// element throws.
        /// </summary>
        private static string ToIdList(string id)
        {
            return string.Join(",", id.Split(',').Select(s => int.Parse(s.Trim())));
        }

        /// <summary>
        /// Builds "where " plus wherequery, or plus UserTableID = id when wherequery is empty, and
        /// runs it only if sys.tables lists the table. It returns a table named "OctopusTable", or
        /// an empty table named "error" when the table is missing or the query throws.
        /// </summary>
        public static DataTable GetDataTable(string tablename, int id, string wherequery, int userid, string connection)
        {
            try
            {
                if (tablename != "")
                {
                    var conn = new SqlConnection(connection);
                    string sql = "where " + (string.IsNullOrEmpty(wherequery) ? "UserTableID = " + id : wherequery);

                    Repository<TableColumnList> stableColumnList = new Repository<TableColumnList>(connection, DbProvider.ProviderType.MsSql);

                    // Single quotes are doubled so the name can sit inside the string literal.
                    string checksql = "select count(*) from sys.tables WItH (NOLOCK) where name = '" + tablename.Replace("'", "''") + "'";
                    int ischeck = stableColumnList.GetByInt(checksql).ResultInt;
                    if (ischeck > 0)
                    {
                        using (conn)
                        using (var cmd = new SqlCommand("select * from [" + tablename.Replace("]", "]]") + "] WITH (NOLOCK) " + sql, conn)) // get record of selected id
                        {
                            // A timeout of 0 makes the command wait without limit.
                            cmd.CommandTimeout = 0;

                            conn.Open();

                            var reader = cmd.ExecuteReader();
                            DataTable dt = new DataTable("OctopusTable");


                            // With no rows, the columns are still built with their names and
                            // types, so callers can still test Columns.Contains.
                            if (!reader.HasRows)
                            {
                                for (int i = 0; i < reader.FieldCount; i++)
                                    dt.Columns.Add(reader.GetName(i), reader.GetFieldType(i));

                            }
                            else
                            {
                                dt.Load(reader);
                            }

                            reader.Close();
                            conn.Close();
                            return dt;

                        }
                    }
                }
                return new DataTable("error");
            }
            catch (Exception ex)
            {
                LogYaz(ex.Message, connection, userid);
                return new DataTable("error");
            }
        }

        /// <summary>
        /// Runs the given SQL as-is on the connection and returns the rows, or just the columns
        /// when there are none. On error the message goes to LogYaz and an empty table named "new"
        /// is returned.
        /// </summary>
        public static DataTable GetDataTableData(string sql, string entdb, int userid, string connection, Dictionary<string, object> paramlist = null)
        {
            try
            {
                var conn = new SqlConnection(connection);
                
                if (sql.Contains("$PEntDb"))
                {
                    // The "$PEntDb$" form is replaced first so its trailing '$' is consumed. For
                    // example, "select * from $PEntDb$.dbo.X" with entdb "ERP" becomes "select *
                    // from ERP.dbo.X".
                    sql = sql.Replace("$PEntDb$",entdb);
                    sql = sql.Replace("$PEntDb", entdb);
                }
                using (conn)
                using (var cmd = new SqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = 0;
                    
                    // Each dictionary key is used as the SQL parameter name exactly as given.
                    if (paramlist != null)
                        foreach (var p in paramlist) cmd.Parameters.Add(new SqlParameter(p.Key, p.Value));
                    DataTable dt = new DataTable();
                    conn.Open();

                    var reader = cmd.ExecuteReader();

                    if (!reader.HasRows)
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                            dt.Columns.Add(reader.GetName(i), reader.GetFieldType(i));

                    }
                    else
                    {
                        dt.Load(reader);
                    }
                   
                    reader.Close();
                    conn.Close();
                    return dt;

                }
            }
            catch (Exception ex)
            {
                LogYaz(ex.Message, connection, userid);
                return new DataTable("new");
            }
        }
    }
}
