/*
 * Exposes form operations as a WCF service. The operations save, read and delete user form records
 * together with their detail rows and attached files, step between records, start workflows and
 * integrations, list and invoke classes from plug-in assemblies under an Addition folder, and
 * update the application from downloaded archives. Most public methods follow one shape: build a
 * FormResponse from Tools.GetDefaultDataTable, resolve a connection string from request.Base, call
 * SetContextUser and then WriteLog, and do the work. On exception they add the error to the
 * response and log it with Tools.LogYaz rather than throwing. Methods that write several
 * statements open a transaction on their repository's dbprovider and end each return path with a
 * commit or a rollback.
 */
#region using

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Net;
using SharpCompress.Common;
using SharpCompress.Readers;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Contracts;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;
using Tellera.Manager.Service.ModelService;
using Tellera.Manager.Service.Models.Designer;
using TELLERA.Repository.Classes;
using TELLERA.Repository.DbMapping;
using static TELLERA.Repository.Classes.DbProvider;
using Tellera.Manager.Service.Models;

#endregion using

namespace Tellera.Manager.Service.Services
{
    /// <summary>
    /// Allows the service to run in ASP.NET compatibility mode when the host enables it, so the
    /// HTTP pipeline and its context are available to the calls.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class FormsService : BaseService, IFormsService
    {
        /// <summary>
        /// Saves a main form and any extra forms through Tools.SaveForm inside one transaction. The
        /// response Id and SaveDateTime are set only when the whole save commits; on failure the
        /// response holds every message returned by SaveForm.
        /// </summary>
        public FormResponse SaveAndUpdateDataNewForm(FormsRequest request)
        {
            FormResponse Model = new FormResponse { DataTable = Tools.GetDefaultDataTable() };
            string conn = Tools.GetConnectionString(request.Base, false);
            // The repository is created before the try block so that the catch block can still
            // roll back the transaction it opened.
            var rep = new Repository<OctopusItems>(conn, ProviderType.SqlServer);

            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                // The transaction is opened before any write, and every later write made through
                // rep, including those inside Tools.SaveForm, shares it.
                rep.dbprovider.ConTranOpen();

                // Mobile clients send form values as a JSON object string, not a dictionary. The
                // string is deserialized into request.formdata, replacing whatever was there. Each
                // extra form's FormDataMobile is converted the same way, and a null ExtraFormData
                // list is skipped.
                if (request.LoginType == LoginType.ClientMobil)
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    request.formdata = serializer.Deserialize<Dictionary<string, string>>(request.formdatamobile);

                    if (request.ExtraFormData != null)
                    {
                        foreach (ExtraFormData extraFormData in request.ExtraFormData)
                        {
                            extraFormData.FormData = serializer.Deserialize<Dictionary<string, string>>(extraFormData.FormDataMobile);
                        }
                    }


                }

                // The empty FormData dictionary and FormUploadFile list built here are replaced a
                // few lines below by request.formdata and request.filelist, so extra ends up
                // carrying whatever the request holds, null included.
                ExtraFormData extra = new ExtraFormData
                {
                    FormData = new Dictionary<string, string>(),
                    FormUploadFile = new List<UploadFileList>(),
                    ClientHost = request.ClientHost,
                    Connection = conn,
                    EntDb = request.EntDb,
                    ExtraDeleteRows = request.deleterows,
                    ExtraFormName = request.formname,
                    ExtraProjectID = request.projectid,
                    ExtraTableName = request.tablename,
                    lang = request.lang
                };
                extra.FormData = request.formdata;



                extra.FormUploadFile = request.filelist;
                extra.UserID = request.UserId;
                extra.lang = request.lang;
                // The same rep is passed in so that the main form and all extra forms are written
                // inside the transaction opened above. The result reports HasError, MessageList,
                // Id and SaveDateTime.
                var res = Tools.SaveForm(extra, request.ExtraFormData, rep, request.UserId);

                // On a reported failure every message is copied into the response, the transaction
                // is rolled back and the method returns without setting Id.
                if (res.HasError)
                {
                    foreach (var item in res.MessageList)
                        Model.AddError(item.Message);
                    rep.dbprovider.ConTranRollBack();
                    return Model;
                }

                // The commit happens only after SaveForm reports success, and the new record's Id
                // and save time are copied only after it.
                rep.dbprovider.ConTranCommit();
                Model.Id = res.Id;
                Model.SaveDateTime = res.SaveDateTime;
            }
            catch (Exception ex)
            {
                Model.AddError(ex);
                rep.dbprovider.ConTranRollBack();
                Tools.LogYaz(ex.Message, conn, request.UserId);
            }

            return Model;
        }

        /// <summary>
        /// Returns the first row of a form record as a flat list of column-name and value pairs.
        /// Type 0 reads the main table keyed by UserTableID. Type 1 reads the table named with a
        /// "_DETAIL" suffix, keyed by UserDetailTableID. For example, tablename ORDERS with type 1
        /// and Id 7 reads ORDERS_DETAIL with " UserDetailTableID = 7".
        /// </summary>
        public FormResponse GetUserFormDataList(FormsRequest request)
        {
            FormResponse model = new FormResponse
            {
                DataTable = Tools.GetDefaultDataTable()
            };
            string conn = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                var selectlist = new List<SelectListItemTellera>();
                // An empty table name returns an empty SelectItemList without querying. A null
                // name is not equal to "" and still goes on to the query.
                if (request.tablename != "")
                {
                    string join = " UserTableID = " + request.Id;
                    if (request.type == 1)
                    {
                        request.tablename = request.tablename + "_DETAIL";
                        join = " UserDetailTableID = " + request.Id;
                    }

                    #region Kullanıcı Formu Kaydını Getir
                    DataTable dt = Tools.GetDataTable(request.tablename, request.Id, join, request.UserId, conn);

                    // For a main record with at least one row, two columns are added and filled
                    // with user full names, looked up from the CreateUser and UpdateUser IDs of
                    // the first row. The ordinal 6 is set after CreateUserName has already been
                    // moved to ordinal 3, so it counts that inserted column.
                    if (request.type == 0 && dt.Rows.Count > 0)
                    {
                        var repuser = new Repository<OctopusClientUsers>(conn, ProviderType.SqlServer);

                        Dictionary<string, object> Parameters = new Dictionary<string, object>();
                        string where = "";
                        DataColumn createUserNameColumn = new DataColumn("CreateUserName", typeof(string));
                        dt.Columns.Add(createUserNameColumn);
                        dt.Columns["CreateUserName"].SetOrdinal(3);

                        where = "UserID = " + dt.Rows[0]["CreateUser"];
                        Parameters.Add("@UserID", dt.Rows[0]["CreateUser"]);
                        // GetById gets both a where string and the @UserID parameter. If no user
                        // comes back, reading UserFullName throws, and the whole call ends as an
                        // error response.
                        OctopusClientUsers user = repuser.GetById("", where, 0, true, Parameters).ResultT;
                        dt.Rows[0]["CreateUserName"] = user.UserFullName;

                        DataColumn updateUserNameColumn = new DataColumn("UpdateUserName", typeof(string));
                        dt.Columns.Add(updateUserNameColumn);
                        dt.Columns["UpdateUserName"].SetOrdinal(6);
                        Parameters.Clear();
                        where = "UserID = " + dt.Rows[0]["UpdateUser"];
                        Parameters.Add("@UserID", dt.Rows[0]["UpdateUser"]);
                        OctopusClientUsers user2 = repuser.GetById("", where, 0, true, Parameters).ResultT;
                        dt.Rows[0]["UpdateUserName"] = user2.UserFullName;

                    }

                    // Each column becomes one item: Text is the column name and Value is the first
                    // row's value as a string. With no rows, Value is "", and a DBNull value also
                    // turns into "". Byte-array columns are decoded as UTF-8 text, so stored text
                    // blobs come back readable.
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        string text = dt.Columns[i].ColumnName;
                        object value = dt.Rows.Count > 0 ? dt.Rows[0][i] : "";
                        if (dt.Columns[i].DataType == typeof(Byte[]) && value is byte[])
                        {
                            value = Encoding.UTF8.GetString((byte[])value);
                        }
                        var slist = new SelectListItemTellera
                        {
                            Text = text,
                            Value = value.ToString()
                        };
                        selectlist.Add(slist);
                    }
                    #endregion
                }
                model.SelectItemList = selectlist;


            }
            catch (Exception e)
            {
                model.AddError(e);
                Tools.LogYaz(e.Message, conn, request.UserId);
            }
            return model;
        }
        /// <summary>
        /// Returns the detail list built by Tools.GetUserFormDetailList. For mobile clients it also
        /// builds a column description list, sends the table as a JSON string in DataTableMobile
        /// and clears DataTable, so the mobile response carries only the JSON form.
        /// </summary>
        public FormResponse GetUserFormDetailList(FormsRequest request)
        {
            FormResponse model = new FormResponse
            {
                DataTable = Tools.GetDefaultDataTable()
            };

            string conn = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                model.DataTable = Tools.GetUserFormDetailList(request.tablename, request.query, request.OnlyCount, request.UserId, conn);
                if (request.LoginType == LoginType.ClientMobil)
                {
                    model.DataTableMobileColList = new List<GridColumnList>();
                    foreach (DataColumn dc in model.DataTable.Columns)
                    {
                        string colTitle = dc.ColumnName;

                        // A leading "|" is stripped from the column name but kept in the title.
                        // For example, a column named "|Photo Url" gives ColTitle "|Photo Url" and
                        // ColName "PhotoUrl".
                        if (dc.ColumnName.StartsWith("|"))
                        {
                            colTitle = dc.ColumnName;
                            dc.ColumnName = dc.ColumnName.Substring(1, dc.ColumnName.Length - 1);
                        }
                        string coltype = dc.DataType.Name;
                        // String columns whose mapping is Hidden are reported to the mobile client
                        // as type "Image". All other columns use the CLR type name, such as
                        // "Int32" or "String".
                        if (coltype == "String" && dc.ColumnMapping == MappingType.Hidden)
                        {
                            coltype = "Image";
                        }
                        model.DataTableMobileColList.Add(new GridColumnList { ColName = dc.ColumnName.Replace(" ", ""), ColTitle = colTitle, ColType = coltype });
                        // The column itself is renamed to its spaceless form so that the JSON keys
                        // produced below match the ColName values in DataTableMobileColList.
                        dc.ColumnName = dc.ColumnName.Replace(" ", "");
                    }

                    model.DataTableMobile = JsonConvert.SerializeObject(model.DataTable, new DataSetConverter());
                    model.DataTable = null;
                }
            }
            catch (Exception e)
            {
                model.AddError(e);
                Tools.LogYaz(e.Message, conn, request.UserId);
            }
            return model;
        }
        /// <summary>
        /// Deletes a main record, its detail rows, its attached file rows and its extra form data
        /// inside one transaction. On success Id holds the number of main rows deleted.
        /// </summary>
        public FormResponse RemoveDataNewForm(FormsRequest request)
        {
            FormResponse Model = new FormResponse { DataTable = Tools.GetDefaultDataTable() };
            string conn = Tools.GetConnectionString(request.Base, false);
            var rep = new Repository<OctopusItems>(conn, ProviderType.SqlServer);
            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                rep.dbprovider.ConTranOpen();
                // The detail IDs are read before the detail rows are deleted, because
                // Tools.RemoveExtraFormData needs them after those rows are gone. Moving this read
                // below the detail delete would pass it an empty table.
                DataTable detailformid = Tellera.Manager.Service.ModelService.ReportService.ReportResult("Select UserDetailTableID from " + DbTools.SqlName(request.tablename + "_DETAIL") + " WITH (NOLOCK) where MasterTableID = " + request.Id, false, "", conn, request.UserId, 0).ResultTable;


                string where = " where UserTableID = " + request.Id;
                string query = "Delete from " + DbTools.SqlName(request.tablename) + where;
                int resint = rep.Delete(query, false).ResultInt;
                // Deleting zero main rows counts as failure: an error naming the form is added and
                // everything is rolled back. The detail delete result is not checked, so a record
                // with no detail rows still succeeds.
                if (resint == 0)
                {
                    Model.AddError(request.formname + " Silme İşlemi Yapılırken Hata Oluştu.");
                    rep.dbprovider.ConTranRollBack();
                    return Model;
                }
                string wheredetail = " where MasterTableID = " + request.Id;
                string querydetail = "Delete from " + DbTools.SqlName(request.tablename + "_DETAIL") + wheredetail;
                rep.Delete(querydetail,false);

                // File rows are matched by project, record ID and form name. The form name is
                // passed as a parameter, and a null name becomes "".
                string queryfile = "Delete from OCTOPOD_FILES Where ProjectID = " + request.projectid + " and FormName = @FormName and  TableID = " + request.Id;
                rep.dbprovider.RunExecuteNonQuery(queryfile, false, new Dictionary<string, object> { { "@FormName", request.formname ?? "" } });

                var res = Tools.RemoveExtraFormData(request.projectid, request.formname, request.UserId, request.Id, detailformid, false, conn, rep);

                // RemoveExtraFormData signals failure with Id 0, and its messages are copied into
                // the response before the rollback.
                if (res.Id == 0)
                {
                    foreach (var item in res.MessageList)
                        Model.AddError(item.Message);
                    rep.dbprovider.ConTranRollBack();
                }
                else
                {
                    Model.Id = resint;
                    rep.dbprovider.ConTranCommit();
                }

            }
            catch (Exception ex)
            {
                rep.dbprovider.ConTranRollBack();
                Model.AddError(ex);
                Tools.LogYaz(ex.Message, conn, request.UserId);
            }
            return Model;
        }
        /// <summary>
        /// Finds the neighbouring record ID for previous and next navigation. Type 1 takes the
        /// smallest UserTableID above request.Id, and any other type takes the largest below it.
        /// isnull makes the result 0 when there is no neighbour. For example, with IDs 3, 5 and 9
        /// and Id 5, previous gives 3 and next gives 9; from Id 9, next gives 0.
        /// </summary>
        public FormResponse PreviousNextDocument(FormsRequest request)
        {
            FormResponse model = new FormResponse
            {
                DataTable = Tools.GetDefaultDataTable()
            };
            string conn = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                var rep = new Repository<OctopusItems>(conn, ProviderType.SqlServer);
                string newwhere = "";
                // An optional filter from request.query is joined with AND after its placeholders
                // are filled in. The form with a trailing "$" is replaced first so that no stray
                // "$" is left behind. For example, "CreateUser = $PActiveUser$" for user 12
                // becomes "CreateUser = 12".
                if (!String.IsNullOrEmpty(request.query))
                {
                    if (request.query.Contains("$PActiveUser"))
                    {
                        request.query = request.query.Replace("$PActiveUser$", request.UserId.ToString());
                        request.query = request.query.Replace("$PActiveUser", request.UserId.ToString());
                    }
                    if (request.query.Contains("$PEntDb"))
                    {
                        request.query = request.query.Replace("$PEntDb$", request.EntDb);
                        request.query = request.query.Replace("$PEntDb", request.EntDb);
                    }
                    newwhere = " AND " + request.query;
                }
                string query = "select isnull(MAX(UserTableID),0) from " + DbTools.SqlName(request.tablename) + " where UserTableID < " + request.Id + newwhere;
                if (request.type == 1)
                    query = "select isnull(MIN(UserTableID),0) from " + DbTools.SqlName(request.tablename) + " where UserTableID > " + request.Id + newwhere;

                model.Id = rep.GetByInt(query).ResultInt;
            }
            catch (Exception e)
            {
                model.AddError(e);
                Tools.LogYaz(e.Message, conn, request.UserId);
            }
            return model;
        }
        /// <summary>
        /// Returns the column names a query would produce, as rows with Text and Value both set to
        /// the name. It reads only the reader's schema, so no data rows are collected. $PEntDb
        /// placeholders are filled in first, and a null query throws and ends as an error response.
        /// </summary>
        public FormResponse GetQueryCollList(FormsRequest request)
        {
            FormResponse Model = new FormResponse { DataTable = Tools.GetDefaultDataTable() };
            string conn = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                SqlConnection Connection = new SqlConnection(conn);
                if (request.query.Contains("$PEntDb"))
                {
                    request.query = request.query.Replace("$PEntDb$", request.EntDb);
                    request.query = request.query.Replace("$PEntDb", request.EntDb);
                }
                // With SET FMTONLY ON, SQL Server returns only the result metadata and no rows.
                // The setting is turned off again at the end of the same batch.
                request.query = "SET FMTONLY ON; " + request.query + " SET FMTONLY OFF;";
                SqlCommand cmd = new SqlCommand(request.query, Connection);
                // A CommandTimeout of 0 lets the command wait without limit.
                cmd.CommandTimeout = 0;
                using (cmd)
                {
                    Connection.Open();
                    DataTable dt = new DataTable("OctopusTable");
                    SqlDataReader reader = cmd.ExecuteReader();

                    dt.Columns.Add("Text");
                    dt.Columns.Add("Value");

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        DataRow dr = dt.NewRow();

                        var columnName = reader.GetName(i);

                        dr["Text"] = columnName;
                        dr["Value"] = columnName;

                        dt.Rows.Add(dr);
                    }
                    reader.Close();
                    Connection.Close();

                    Model.DataTable = dt;
                }


            }
            catch (Exception e)
            {
                Model.AddError(e);
                Tools.LogYaz(e.Message, conn, request.UserId);
            }
            return Model;
        }
        /// <summary>
        /// Starts the workflow step whose FieldType equals request.proses, taken from the project's
        /// workflow list, by calling Tools.SaveFlow inside a transaction. Id is 1 when SaveFlow
        /// returns true and the transaction commits. When it returns false, the work is rolled
        /// back, Id is 0 and a generic error is added.
        /// </summary>
        public FormResponse StartWorkFlow(FormsRequest request)
        {
            FormResponse Model = new FormResponse { DataTable = Tools.GetDefaultDataTable() };
            string conn = Tools.GetConnectionString(request.Base, false);
            var rep = new Repository<OctopusWorkFlows>(conn, ProviderType.SqlServer);

            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                rep.dbprovider.ConTranOpen();
                OctopusProject project = Tools.GetProjectID(request.projectid, false, request.UserId, conn);

   
                // FirstOrDefault yields null when no workflow matches, and that null is passed on
                // to Tools.SaveFlow.
                OctopusWorkFlow workflow = project.Detail.WorkFlow.FirstOrDefault(p => p.FieldType.Equals(request.proses));

                if (!Tools.SaveFlow(rep, workflow, request.UserId, project, request.formname, request.Id, "done", 1, request.query, request.type, request.EntDb, request.lang, conn, request.UserId, request.update, request.updatestate))
                {
                    rep.dbprovider.ConTranRollBack();
                    Model.AddError("Error occurred while starting process.");
                    Model.Id = 0;
                    return Model;
                }
                Model.Id = 1;
                rep.dbprovider.ConTranCommit();
            }
            catch (Exception ex)
            {
                rep.dbprovider.ConTranRollBack();
                Model.AddError(ex);
                Tools.LogYaz(ex.Message, conn, request.UserId);
            }
            return Model;
        }

        /// <summary>
        /// Thin wrapper that returns the table built by Tools.GetUserFormDataListDataTable for the
        /// given table, record ID and filter.
        /// </summary>
        public FormResponse GetUserFormDataListDataTable(FormsRequest request)
        {
            FormResponse model = new FormResponse
            {
                DataTable = Tools.GetDefaultDataTable()
            };
            string conn = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                model.DataTable = Tools.GetUserFormDataListDataTable(request.tablename, request.Id, request.query, request.UserId, conn);
            }
            catch (Exception e)
            {
                model.AddError(e);
                Tools.LogYaz(e.Message, conn, request.UserId);
            }
            return model;
        }
        /// <summary>
        /// Runs request.query as given through rep.Save inside a transaction. A result of 0 is
        /// treated as failure and rolled back. Any other value is committed and returned as Id.
        /// </summary>
        public FormResponse SaveAndUpdateDataQuery(FormsRequest request)
        {

            FormResponse Model = new FormResponse { DataTable = Tools.GetDefaultDataTable() };
            string conn = Tools.GetConnectionString(request.Base, false);
            var rep = new Repository<OctopusItems>(conn, ProviderType.SqlServer);

            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                rep.dbprovider.ConTranOpen();

                var resupdate = rep.Save(request.query, false).ResultInt;

                if (resupdate == 0)
                {
                    rep.dbprovider.ConTranRollBack();
                    Model.AddError("Kayıt İşlemi Yapılırken Hata Oluştu.");
                    return Model;
                }
                rep.dbprovider.ConTranCommit();
                Model.Id = resupdate;

            }
            catch (Exception ex)
            {
                Model.AddError(ex);
                rep.dbprovider.ConTranRollBack();
                Tools.LogYaz(ex.Message, conn, request.UserId);
            }
            return Model;
        }
        /// <summary>
        /// Lists the metadata of files attached to one record (FileID, FormName, TableID, FileName
        /// and FileType), selected by project, form name and record ID. A null form name is sent as
        /// "".
        /// </summary>
        public FormResponse GetUserFormFileList(FormsRequest request)
        {
            FormResponse model = new FormResponse
            {
                DataTable = Tools.GetDefaultDataTable()
            };
            string conn = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                var rep = new Repository<UploadFileList>(conn, ProviderType.SqlServer);
                string query = "select FileID,FormName,TableID,FileName,FileType from OCTOPOD_FILES WITH (NOLOCK) Where ProjectID = " + request.projectid + " and FormName = @FormName and  TableID = " + request.Id;
                Dictionary<string, object> parameters = new Dictionary<string, object> { { "@FormName", request.formname ?? "" } };
                model.UploadFileLists = rep.GetAll(query, "", "", "", parameters).ResultList;
            }
            catch (Exception e)
            {
                model.AddError(e);
                Tools.LogYaz(e.Message, conn, request.UserId);
            }
            return model;
        }
        /// <summary>
        /// Loads a single file row by its FileID into UploadFileList.
        /// </summary>
        public FormResponse GetFileID(FormsRequest request)
        {

            FormResponse Model = new FormResponse { DataTable = Tools.GetDefaultDataTable() };
            string conn = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                var rep = new Repository<UploadFileList>(conn, ProviderType.SqlServer);
                Model.UploadFileList = rep.GetById("", "FileID =" + request.Id, 0, true).ResultT;
            }
            catch (Exception ex)
            {
                Model.AddError(ex);
                Tools.LogYaz(ex.Message, conn, request.UserId);
            }
            return Model;
        }
        /// <summary>
        /// Deletes a file row by its FileID. Item is set to the ID only when at least one row was
        /// removed, so an unset Item tells the caller that nothing matched.
        /// </summary>
        public FormResponse RemoveFileID(FormsRequest request)
        {

            FormResponse Model = new FormResponse { DataTable = Tools.GetDefaultDataTable() };
            string conn = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                var rep = new Repository<UploadFileList>(conn, ProviderType.SqlServer);
                string query = "Delete from OCTOPOD_FILES Where FileID = " + request.Id;

                if (rep.Delete(query, true).ResultInt > 0) Model.Item = request.Id;
            }
            catch (Exception ex)
            {
                Model.AddError(ex);
                Tools.LogYaz(ex.Message, conn, request.UserId);
            }
            return Model;
        }
        /// <summary>
        /// Runs the static Update routine and returns its result as Id: 1 when both archives were
        /// processed and 0 otherwise. Unlike the other operations, it does not call SetContextUser
        /// or WriteLog.
        /// </summary>
        public FormResponse UpdateOctopod(FormsRequest request)
        {
            FormResponse model = new FormResponse
            {
                DataTable = Tools.GetDefaultDataTable()
            };
            string conn = Tools.GetConnectionString(request.Base, false);

            try
            {
                model.Id = Update(conn, request.UserId);
            }
            catch (Exception ex)
            {
                model.AddError(ex);
                Tools.LogYaz(ex.Message, conn, request.UserId);
            }
            return model;
        }
        /// <summary>
        /// Downloads each named archive from the host in the ManagerService setting under its
        /// /Update/ path into the application base directory, then extracts it. client.rar goes to
        /// the ClientPath setting and service.rar goes to the ServicePath setting, with full entry
        /// paths kept and existing files overwritten. The archives are handled in order, so a
        /// failure on the second one leaves the first already extracted. Any failure is logged and
        /// returns 0.
        /// </summary>
        public static int Update(string connection, int userid)
        {
            try
            {
                string Files = "client.rar;service.rar";
                string[] fs = Files.Split(';');
                foreach (var item in fs)
                {
                    string service = ConfigurationManager.AppSettings["ManagerService"] ?? "localhost:8085";

                    service = "http://" + service + "/Update/";
                    string fileName = item;
                    string url = null;
                    var Client = new WebClient();
                    url = service + fileName;
                    try
                    {
                        // The download target is rebuilt a few lines below from the same base
                        // directory and item name, so the file opened for extraction is the one
                        // just downloaded.
                        fileName = AppDomain.CurrentDomain.BaseDirectory + "\\" + fileName;
                        Client.DownloadFile(url, fileName);
                    }
                    catch (WebException e)
                    {
                        Tools.LogYaz(e.Message, connection, userid);
                        // A failed download returns 0 at once, and the remaining archive is not
                        // attempted.
                        return 0;
                    }
                    string appRoot = AppDomain.CurrentDomain.BaseDirectory;
                    string path = appRoot + "\\" + item;


                    using (Stream stream = File.OpenRead(path))
                    using (IReader reader = ReaderFactory.Open(stream))
                    {
                        // SharpCompress detects the archive format from the stream and walks its
                        // entries forward only. Directory entries are skipped, because extracting
                        // with full paths creates the folders anyway.
                        while (reader.MoveToNextEntry())
                        {
                            if (!reader.Entry.IsDirectory)
                            {
                                string up = item == "client.rar" ? ConfigurationManager.AppSettings["ClientPath"] : ConfigurationManager.AppSettings["ServicePath"];
                                reader.WriteEntryToDirectory(up, new ExtractionOptions { ExtractFullPath = true, Overwrite = true });
                            }
                        }
                    }
                }
                return 1;
            }
            catch (Exception e)
            {
                Tools.LogYaz(e.Message, connection, userid);
                return 0;
            }
        }


        /// <summary>
        /// Finds the UserTableID of the row in request.tablename that links an extra form back to a
        /// main record. The FormTypeIDs of the main and extra forms are looked up by name within
        /// the project. The action chosen by actionid names two fields, which are mapped through
        /// the extra form's items to their column names (FieldUserName). The first row whose ID
        /// column equals request.Id, whose type column equals the main type and whose FormTypeID
        /// equals the extra type is returned. A missing action or item throws and ends as an error
        /// response.
        /// </summary>
        public FormResponse GetExtraFormRecorID(FormsRequest request)
        {
            FormResponse model = new FormResponse
            {
                DataTable = Tools.GetDefaultDataTable()
            };
            string conn = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                var rep = new Repository<UploadFileList>(conn, ProviderType.SqlServer);
                OctopusProject project = Tools.GetProjectID(request.projectid, false, request.UserId, conn);

                int formtypemain = rep.GetByInt("select FormTypeID from OCTOPOD_FORM_TYPES WITH (NOLOCK) where ProjectID = " + request.projectid + " and FormName = @FormName", true, new Dictionary<string, object> { { "@FormName", request.formname ?? "" } }).ResultInt;
                int formtypeextra = rep.GetByInt("select FormTypeID from OCTOPOD_FORM_TYPES WITH (NOLOCK) where ProjectID = " + request.projectid + " and FormName = @FormName", true, new Dictionary<string, object> { { "@FormName", request.extraformname ?? "" } }).ResultInt;
                OctopusActions action = project.Detail.Actions.FirstOrDefault(p => p.ActionID.Equals(request.actionid));
                string idfield = project.Detail.Items.FirstOrDefault(p => p.FormID.Equals(request.extraformname) && p.FieldName.Equals(action.ActionExtraIDField)).FieldUserName;
                string formtypefield = project.Detail.Items.FirstOrDefault(p => p.FormID.Equals(request.extraformname) && p.FieldName.Equals(action.ActionExtraFormTypeField)).FieldUserName;
                string mainidfrom = "Select top 1 UserTableID from " + DbTools.SqlName(request.tablename) + " WITH (NOLOCK) where " + idfield + " = " + request.Id + " and " + formtypefield + " = " + formtypemain + " and FormTypeID="+formtypeextra;
                model.Id = rep.GetByInt(mainidfrom).ResultInt;

            }
            catch (Exception e)
            {
                model.AddError(e);
                Tools.LogYaz(e.Message, conn, request.UserId);
            }
            return model;
        }

        /// <summary>
        /// Lists the file names, without paths or subfolders, in the project's ReportFiles folder
        /// under the ClientPath setting. If that folder does not exist, the list is empty.
        /// </summary>
        public FormResponse GetProjectReportFileList(FormsRequest request)
        {
            FormResponse Model = new FormResponse { DataTable = Tools.GetDefaultDataTable() };
            string conn = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                Model.SelectItemList = new List<SelectListItemTellera>();
                string path = ConfigurationManager.AppSettings["ClientPath"];
                string path2 = path + "\\Uploads\\ReportFiles\\" + request.projectid;



                if (Directory.Exists(path2))
                {
                    string[] filePaths = Directory.GetFiles(path2);

                    foreach (var itemfilePath in filePaths)
                    {
                        var file = new FileInfo(itemfilePath);
                        Model.SelectItemList.Add(new SelectListItemTellera { Text = file.Name });
                    }
                }
            }
            catch (Exception ex)
            {
                Model.AddError(ex);
                Tools.LogYaz(ex.Message, conn, request.UserId);
            }

            return Model;
        }
        /// <summary>
        /// Lists the .dll files found in each immediate subfolder of Addition, giving the name as
        /// Text and the full path as Value. Files directly in Addition and in deeper folders are
        /// not included. The extension check is case-sensitive, so ".DLL" files are skipped.
        /// </summary>
        public FormResponse GetDllList(FormsRequest request)
        {
            FormResponse Model = new FormResponse { DataTable = Tools.GetDefaultDataTable() };
            string conn = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                Model.SelectItemList = new List<SelectListItemTellera>();
                string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Addition");



                if (Directory.Exists(path))
                {
                    string[] folderPaths = Directory.GetDirectories(path);

                    foreach (var folderPath in folderPaths)
                    {
                        var filePaths = Directory.GetFiles(folderPath);
                        foreach (var filePath in filePaths)
                        {
                            var file = new FileInfo(filePath);
                            if (file.Extension == ".dll")
                            {
                                Model.SelectItemList.Add(new SelectListItemTellera { Text = file.Name, Value = file.FullName });
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Model.AddError(e);
                Tools.LogYaz(e.Message, conn, request.UserId);
            }

            return Model;
        }

        /// <summary>
        /// Lists the public classes of the assembly whose path comes in request.formname, after
        /// GetAdditionAssemblyPath has checked it. Type.IsPublic is false for nested types, so only
        /// top-level public classes appear. If any type fails to load, GetTypes throws and the
        /// whole call ends as an error response.
        /// </summary>
        public FormResponse GetDllClassList(FormsRequest request)
        {
            FormResponse Model = new FormResponse { DataTable = Tools.GetDefaultDataTable() };
            string conn = Tools.GetConnectionString(request.Base, false);
            try
            {

                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                Model.SelectItemList = new List<SelectListItemTellera>();
                var assembly = Assembly.LoadFrom(GetAdditionAssemblyPath(request.formname));

                foreach (Type type in assembly.GetTypes())
                {
                    if (type.IsClass == true && type.IsPublic == true)
                    {
                        Model.SelectItemList.Add(new SelectListItemTellera { Text = type.Name, Value = type.FullName });
                    }
                }
            }
            catch (Exception e)
            {
                Model.AddError(e);
                Tools.LogYaz(e.Message, conn, request.UserId);
            }

            return Model;
        }
        /// <summary>
        /// Lists the public static methods of the type whose full name comes in request.tablename,
        /// inside the checked assembly in request.formname. Overloads show up as repeated names. An
        /// unknown type name gives null and ends as an error response.
        /// </summary>
        public FormResponse GetDllClassMethodList(FormsRequest request)
        {
            FormResponse Model = new FormResponse { DataTable = Tools.GetDefaultDataTable() };
            string conn = Tools.GetConnectionString(request.Base, false);
            try
            {

                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                Model.SelectItemList = new List<SelectListItemTellera>();
                var assembly = Assembly.LoadFrom(GetAdditionAssemblyPath(request.formname));
                Type type = assembly.GetType(request.tablename);
                foreach (MethodInfo method in type.GetMethods())
                {
                    if (method.IsPublic == true && method.IsStatic == true)
                    {
                        Model.SelectItemList.Add(new SelectListItemTellera { Text = method.Name, Value = method.Name });
                    }
                }
            }
            catch (Exception e)
            {
                Model.AddError(e);
                Tools.LogYaz(e.Message, conn, request.UserId);
            }

            return Model;
        }
        /// <summary>
        /// Invokes the method named by request.proses on the type in request.tablename, passing
        /// request.parameters as the only argument. Static methods run without an instance.
        /// Otherwise the type is created through its parameterless constructor. The method must
        /// return a Dictionary&lt;string, object&gt; with an "Error" entry and, when Error is
        /// empty, a "List" entry holding a List&lt;Dictionary&lt;string, object&gt;&gt;, which
        /// becomes Parameters.
        /// </summary>
        public FormResponse GetDllClassMethodRun(FormsRequest request)
        {
            FormResponse Model = new FormResponse { DataTable = Tools.GetDefaultDataTable() };
            string conn = Tools.GetConnectionString(request.Base, false);
            try
            {

                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                Model.SelectItemList = new List<SelectListItemTellera>();
                var assembly = Assembly.LoadFrom(GetAdditionAssemblyPath(request.formname));
                Type type = assembly.GetType(request.tablename);
                 // GetMethod by name alone throws AmbiguousMatchException when the type has
                 // overloads with that name.
                 MethodInfo method = type.GetMethod(request.proses);

                object[] parametersArray = new object[] { request.parameters };
                

                try
                {
                    object obj = method.IsStatic ? null : Activator.CreateInstance(type);
                    // A return value of any other type becomes null through the as cast. The index
                    // below then throws, and the inner catch records it like any other invocation
                    // failure.
                    var result = method.Invoke(obj, parametersArray) as Dictionary<string, object>;

                    if (!String.IsNullOrEmpty(result["Error"].ToString()))
                        Model.AddError(result["Error"].ToString());
                    else
                        Model.Parameters = (List<Dictionary<string, object>>)result["List"];
                }
                catch (Exception e)
                {
                    Model.AddError(e);
                    Tools.LogYaz(e.Message, conn, request.UserId);
                }
            }
            catch (Exception e)
            {
                Model.AddError(e);
                Tools.LogYaz(e.Message, conn, request.UserId);
            }

            return Model;
        }
        /// <summary>
        /// Turns the given path into an absolute one and throws unless it lies under the Addition
        /// folder of the application base directory, comparing without regard to case. The trailing
        /// separator added to root keeps a sibling folder such as Addition2 from passing the prefix
        /// test. Relative input is resolved against the process's current directory, and ".."
        /// segments are collapsed before the check.
        /// </summary>
        private static string GetAdditionAssemblyPath(string file)
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Addition"));
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(file);
            if (!fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Assembly path is outside the Addition folder.");
            return fullPath;
        }
        /// <summary>
        /// Runs the integration for one saved record. UserTableID and FormTypeID are read from
        /// formdata, the form type is loaded by a parameterized query, and Tools.IntegrationSave is
        /// called inside a transaction. If either key is missing from formdata, the lookup throws
        /// before the transaction is opened. A form type ID of 0 or less skips the integration and
        /// still commits.
        /// </summary>
        public FormResponse RunIntegration(FormsRequest request)
        {
            FormResponse Model = new FormResponse { DataTable = Tools.GetDefaultDataTable() };
            string conn = Tools.GetConnectionString(request.Base, false);

            var rep = new Repository<OctopusItems>(conn, ProviderType.SqlServer);

            try
            {
                SetContextUser(request, conn);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, conn, request.CustomerID, request.UserId);
                string masterid = request.formdata["UserTableID"];
                string formtypeid = request.formdata["FormTypeID"];
                rep.dbprovider.ConTranOpen();
                var repformtypes = new Repository<OctopusFormTypes>(conn, ProviderType.SqlServer);
                Dictionary<string, object> parameters = new Dictionary<string, object> { { "@FormTypeID", formtypeid ?? "" } };
                // Here the full query goes in the first argument and the where argument is empty,
                // the reverse of the other GetById calls in this class.
                OctopusFormTypes formtype = repformtypes.GetById("select * from OCTOPOD_FORM_TYPES WITH (NOLOCK) where FormTypeID = @FormTypeID", "",1,true, parameters).ResultT;
                if (formtype.FormTypeID > 0)
                {
                    int projectid = formtype.ProjectID ?? 0;
                    OctopusProject project = Tools.GetProjectID(projectid, false, request.UserId, conn);

                    // The form is matched by its Name against the form type's FormName. If no form
                    // matches, FirstOrDefault gives null, and reading TableName then throws and
                    // rolls back.
                    OctopusForms projectform = project.Detail.Forms.FirstOrDefault(p => p.Name.Equals(formtype.FormName));

                    var resultint = Tools.IntegrationSave(project, projectform.TableName, projectform.Name, masterid, request.UserId, rep, conn, projectform.FormReportQuery,request.EntDb,request.lang);

                    if (resultint.HasError)
                    {
                        Model.AddError(resultint.Error);
                        rep.dbprovider.ConTranRollBack();
                        return Model;
                    }
                }
                rep.dbprovider.ConTranCommit();
            }
            catch (Exception ex)
            {
                Model.AddError(ex);
                Tools.LogYaz(ex.Message, conn, request.UserId);
                rep.dbprovider.ConTranRollBack();
            }

            return Model;
        }
    }
}
