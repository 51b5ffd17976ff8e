/*
 * Saves one submitted form record and its dependent rows into the project's extra table, inside
 * the transaction carried by the repository `rpt`. SaveForm first resolves the form, its field
 * items and its form type. It then checks that the target table exists and that the record has not
 * changed since it was loaded. Next it writes the master row, either through a generated query or
 * through SaveFormMasterGrid, and then writes detail grid rows, deletions, uploaded and copied
 * files, integration saves and conditional mail actions. Finally it saves any linked extra forms
 * by calling itself, and most failures add an error and roll back `rpt.dbprovider`.
 */
using TELLERA.Repository.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Tellera.Manager.Service.Messages.Response;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Models;
using Tellera.Manager.Service.Base;
using System.Collections;
using Tellera.Manager.Service.Models.Designer;
using System.Web.Script.Serialization;
using static TELLERA.Repository.Classes.DbProvider;
using Tellera.Manager.Service.Models.Document;

namespace Tellera.Manager.Service.ModelService
{
    public partial class Tools
    {
        /// <summary>
        /// Returns a FormResponse whose Id is the saved master UserTableID, or 0 on failure with
        /// errors in its message list. `rpt` is shared with every nested save and with the
        /// recursive calls, so all writes go through one database provider. `saveuserid` is passed
        /// separately from forminfo.UserID and is used for detail column filtering and mail logs.
        /// </summary>
        public static FormResponse SaveForm(ExtraFormData forminfo, IList<ExtraFormData> extraFormData, TELLERA.Repository.Classes.Repository<OctopusItems> rpt, int saveuserid)
        {
            FormResponse returndata = new FormResponse();
            // The response always carries a default data table, even when the save fails early.
            returndata.DataTable = GetDefaultDataTable();
            try
            {
                // Loads the project definition, which supplies the form list, field items, grid
                // columns and actions used throughout the method.
                OctopusProject project = GetProjectID(forminfo.ExtraProjectID, true, forminfo.UserID, forminfo.Connection);
                // Only this form's items take part in the save, and field types 23, 29 and 50 are
                // excluded from both the generated query and the later field lookups.
                List<OctopusItems> items = project.Detail.Items.Where(p => p.FormID == forminfo.ExtraFormName && p.FieldType != 23 && p.FieldType != 29 && p.FieldType != 50).ToList();                

                // The form is matched by exact name; the next line reads its DisplayName and
                // FormFormType, so a missing form makes it throw into the outer catch.
                OctopusForms form = project.Detail.Forms.FirstOrDefault(p => p.Name.Equals(forminfo.ExtraFormName));
                // The form type ID is read by project and form name, with single quotes doubled
                // inside the name literal; it is later stamped on attachments and passed to the
                // query builders.
                form.FormFormType = rpt.GetByInt("select FormTypeID from OCTOPOD_FORM_TYPES WITH (NOLOCK) where ProjectID = " + project.ProjectID + " and FormName = '" + form.Name.Replace("'", "''") + "'", false).ResultInt;
                // `ids` ends up holding the master record ID as a string. It stays "0" when the
                // form has no items, which makes the returned Id 0.
                var ids = "0";
                // `saveid` keeps the incoming UserTableID, so "0" later means the record was newly
                // created.
                var saveid = "0";

                var serializer = new JavaScriptSerializer();
                dynamic datarows = null;
                // Set when the client sent a UserTableID, meaning an existing master row is being
                // edited.
                bool isEditRow = false;
                // Holds the detail grid rows as JSON text; it is rewritten after saving so each
                // row carries its assigned detail ID.
                string griddata = "";



                if (items.Any())
                {

                    string userTableId;

                    // SQL Server's OBJECT_ID returns NULL for an unknown object name, so the query
                    // yields 0 when the extra table is missing and 1 when it exists.
                    int tableExists = rpt.GetByInt("select case when OBJECT_ID(N'" + (forminfo.ExtraTableName ?? "").Replace("'", "''") + "') is null then 0 else 1 end", false).ResultInt;
                    if (tableExists != 1)
                    {
                        returndata.AddError(form.DisplayName + " Formu Kayıt Edilirken Hata Oluştu.");
                        rpt.dbprovider.ConTranRollBack();
                        return returndata;
                    }

                    // An empty UserTableID means insert and becomes "0"; any other value switches
                    // to edit mode.
                    userTableId = forminfo.FormData["UserTableID"];
                    // ProjectID is forced into the form data so the query builders see the project
                    // being saved into rather than a client-supplied value.
                    forminfo.FormData["ProjectID"] = forminfo.ExtraProjectID.ToString();
                    if (String.IsNullOrEmpty(userTableId))
                        userTableId = "0";
                    else
                        isEditRow = true;

                    // Falls back to a blank item when the form has no master-detail field, so
                    // reading GridMaster never dereferences null.
                    var gridMasterField = items.FirstOrDefault(p => p.FieldType.Equals((int)FormItemType.MasterDetail)) ?? new OctopusItems();
                    bool gridMaster = gridMasterField.GridMaster;

                    griddata = forminfo.FormData["griddata"];

                    int id = 0;

                    // The concurrency check runs only for edits of a plain master row; grid-master
                    // saves skip it.
                    if (Convert.ToInt32(userTableId) > 0 && !gridMaster)
                    {
                        var updatedate = rpt.GetByString("Select UpdateDate from " + forminfo.ExtraTableName + " WITH (NOLOCK) where UserTableID = " + Convert.ToInt32(userTableId), false).ResultStr;
                        var javaupdatedate = forminfo.FormData["UpdateDate"];

                        // A blank client UpdateDate is replaced with the current time, so the
                        // check then passes only if the stored date equals now to the second.
                        if (javaupdatedate == "")
                            javaupdatedate = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");

                        // Both dates are compared after formatting to second precision, e.g.
                        // 05.03.2024 10:15:30 on each side matches even if the stored value has
                        // milliseconds; any difference aborts the save and rolls back.
                        if (Convert.ToDateTime(updatedate).ToString("dd.MM.yyyy HH:mm:ss") != Convert.ToDateTime(javaupdatedate).ToString("dd.MM.yyyy HH:mm:ss"))
                        {
                            returndata.AddError("Bu Kayıt Başka Kullanıcı Tarafından Değiştirilmiştir.");
                            rpt.dbprovider.ConTranRollBack();
                            return returndata;
                        }
                    }

                    if (!gridMaster)
                    {
                        DateTime savedate = DateTime.Now;
                        // The generated insert or update receives the same `savedate` that is
                        // returned to the client as SaveDateTime, in the format the concurrency
                        // check above compares.
                        Result<int> saveresult = rpt.Save(DatabaseService.GetNewFormQuery(items, forminfo.FormData, forminfo.ExtraTableName, forminfo.UserID, false, Convert.ToInt32(userTableId), forminfo.ExtraProjectID, form.FormFormType, forminfo.Connection, forminfo.lang, savedate));

                        if (saveresult.HasError)
                        {
                            returndata.AddError(saveresult.Error);
                            return returndata;
                        }
                        else
                        {
                            id = saveresult.ResultInt;
                            returndata.SaveDateTime = savedate.ToString("dd.MM.yyyy HH:mm:ss");
                            // For an insert the new key from the save becomes the master ID, e.g.
                            // userTableId "0" and ResultInt 57 give ids "57"; for an edit the
                            // incoming ID is kept.
                            ids = userTableId == "0" ? saveresult.ResultInt.ToString() : userTableId;
                        }                            
                    }

                    else
                    {
                        DateTime savedate = DateTime.Now;
                        // The grid-master path saves the master and its grid rows together,
                        // including deleted rows, and hands back rewritten grid data for later
                        // steps.
                        MasterSaveReturn result = SaveFormMasterGrid(project, forminfo.FormData, forminfo.ExtraTableName, forminfo.UserID, forminfo.ExtraProjectID, form.FormFormType, forminfo.Connection, forminfo.lang, forminfo.EntDb, griddata, forminfo.ExtraFormName, forminfo.ExtraDeleteRows, rpt, savedate);

                        if (result.HasError)
                        {
                            returndata.AddError(result.Error);
                            return returndata;
                        }
                        else
                        {
                            id = result.ID;
                            griddata = result.griddata;
                            returndata.SaveDateTime = savedate.ToString("dd.MM.yyyy HH:mm:ss");
                            ids = userTableId == "0" ? id.ToString() : userTableId;
                        }
                    }

                    // A zero ID after an apparently successful save is still treated as a failed
                    // save.
                    if (id == 0)
                    {
                        returndata.AddError(form.DisplayName + " Formu Kayıt Edilirken Hata Oluştu.");
                        rpt.dbprovider.ConTranRollBack();
                        return returndata;
                    }

                    saveid = userTableId;


                    // The length test skips an empty JSON array "[]" (length 2) as well as empty
                    // text; grid-master forms already saved their rows above.
                    if (griddata.Length > 2 && !gridMaster)
                    {

                        datarows = serializer.Deserialize<dynamic>(griddata);
                        // `rowdata` is forminfo.FormData itself, so each row's values are merged
                        // into the master form data. Keys from earlier rows remain for later rows
                        // unless overwritten, and the final values are what later action checks
                        // see.
                        var rowdata = forminfo.FormData;
                        var count = 0;
                        foreach (var d in datarows)
                        {
                            // Each row starts as a new detail insert unless it carries its own
                            // UserDetailTableID.
                            userTableId = "0";

                            foreach (var dd in d)
                            {
                                var key = dd.Key;
                                var val = dd.Value == null ? "" : dd.Value.ToString();

                                if (key == "UserDetailTableID")
                                {
                                    // An empty detail ID becomes null before it is used as the
                                    // row's userTableId.
                                    val = string.IsNullOrEmpty(val) ? null : val;
                                    userTableId = val;
                                }
                                if (!rowdata.ContainsKey(key))
                                {
                                    rowdata.Add(key, val);
                                }
                                else
                                    rowdata[key] = val;
                            }

                            OctopusItems detailitem = items.FirstOrDefault(p => p.FieldType.Equals((int)FormItemType.MasterDetail));
                            // Only the grid columns of the master-detail field are written. The
                            // AssignUser column is dropped when the project ID is 1 and
                            // `saveuserid` is not 1, and kept in every other case. `count` is the
                            // row's position among rows saved so far.
                            var query = DatabaseService.GetNewFormQueryDetail(project.Detail.GridColList.Where(p => p.FieldID == detailitem.FieldName && (p.ColumnName != "AssignUser" || project.ProjectID != 1 || saveuserid == 1)), rowdata, forminfo.ExtraTableName, Convert.ToInt32(userTableId), Convert.ToInt32(ids), count, forminfo.Connection, forminfo.lang, saveuserid, forminfo.EntDb, userTableId);

                            // A row for which no query is built is skipped and does not raise
                            // `count`.
                            if (string.IsNullOrEmpty(query))
                                continue;

                            Result<int> transresult = rpt.Save(query);
                            if (transresult.HasError)
                            {
                                returndata.AddError(transresult.Error);
                                rpt.dbprovider.ConTranRollBack();
                                return returndata;
                            }
                            // New detail keys are written back into the grid row, either when the
                            // master is new or when the row had no detail ID, so the re-serialized
                            // grid data carries them.
                            if (!isEditRow || Convert.ToInt32(userTableId) == 0)
                                d["UserDetailTableID"] = transresult.ResultInt.ToString();
                            count++;
                        }

                        // The updated rows replace `griddata`; mail actions and extra forms read
                        // detail IDs from it.
                        griddata = serializer.Serialize(datarows);

                        // When no detail row was saved, the first unconditional action on the form
                        // whose type is neither "2" nor "3" blocks the save, and its
                        // ActionListHeader becomes the error.
                        if (count == 0)
                        {
                            OctopusActions newformaction = project.Detail.Actions.FirstOrDefault(p => p.FormID == form.Name && string.IsNullOrEmpty(p.ActionConditionalRun.Trim()) && p.ActionType != "2" && p.ActionType != "3");

                            if (newformaction != null)
                            {
                                returndata.AddError(newformaction.ActionListHeader);
                                rpt.dbprovider.ConTranRollBack();
                                return returndata;
                            }
                        }
                    }

                    else
                    {
                        // The same blocking check runs when there is no grid data and also for
                        // every grid-master form, because both cases take this branch.
                        OctopusActions newformaction = project.Detail.Actions.FirstOrDefault(p => p.FormID == form.Name && string.IsNullOrEmpty(p.ActionConditionalRun.Trim()) && p.ActionType != "2" && p.ActionType != "3");
                        if (newformaction != null)
                        {
                            returndata.AddError(newformaction.ActionListHeader);
                            rpt.dbprovider.ConTranRollBack();
                            return returndata;
                        }
                    }

                    if (!gridMaster)
                        if (!String.IsNullOrEmpty(forminfo.ExtraDeleteRows))
                        {
                            // ExtraDeleteRows is a comma-separated list of detail IDs; empty
                            // entries such as the middle of "4,,9" are skipped.
                            var deleteids = forminfo.ExtraDeleteRows.Split(',');
                            foreach (var deleteid in deleteids)
                            {
                                if (String.IsNullOrEmpty(deleteid))
                                    continue;

                                var query = DatabaseService.GetNewFormRemoveDetailQuery(forminfo.ExtraTableName, Convert.ToInt32(deleteid));

                                // The delete query for the row is built first. RemoveExtraFormData
                                // then runs, and if it returns Id 0 its messages become errors and
                                // the whole save rolls back before the delete query executes.
                                var result = RemoveExtraFormData(forminfo.ExtraProjectID, forminfo.ExtraFormName, forminfo.UserID, Convert.ToInt32(deleteid), new DataTable(), true, forminfo.Connection, rpt);

                                if (result.Id == 0)
                                {
                                    foreach (var responseMm in result.MessageList)
                                        returndata.AddError(responseMm.Message); 

                                    rpt.dbprovider.ConTranRollBack();
                                    return returndata;
                                }


                                Result<int> transresult = rpt.Save(query);
                                if (transresult.HasError)
                                {
                                    returndata.AddError(transresult.Error);
                                    rpt.dbprovider.ConTranRollBack();
                                    return returndata;
                                }
                            }

                        }



                    if (forminfo.FormUploadFile != null)
                    {
                        int fileFormTypeId = form.FormFormType;
                        string fileForm = forminfo.ExtraFormName;

                        // When the form has a field of type 13 that names an edit form, uploaded
                        // files are attached under that form's name and form type instead of this
                        // form's.
                        var fileField = items.FirstOrDefault(p => p.FieldType.Equals(13));
                        if (fileField != null)
                        {
                            if (!string.IsNullOrEmpty(fileField.FieldEditFormName))
                            {
                                fileForm = fileField.FieldEditFormName;
                                fileFormTypeId = rpt.GetByInt("select FormTypeID from OCTOPOD_FORM_TYPES WITH (NOLOCK) where ProjectID = " + project.ProjectID + " and FormName = '" + fileField.FieldEditFormName.Replace("'", "''") + "'", false).ResultInt;
                            }
                        }

                        foreach (var uploadFileList in forminfo.FormUploadFile)
                        {
                            uploadFileList.FormName = fileForm;
                            uploadFileList.ProjectID = forminfo.ExtraProjectID;
                            // Every uploaded file is tied to the saved master ID, whether it was
                            // inserted or edited.
                            uploadFileList.TableID = Convert.ToInt32(ids);
                            uploadFileList.FormTypeID = fileFormTypeId;

                            rpt.Save(uploadFileList, false, true);

                        }
                    }




                    // Any exception while copying files is caught and ignored, so the save
                    // continues without the copies.
                    try
                    {
                        if (!string.IsNullOrEmpty(forminfo.FormData["filecopyid"]))
                        {
                            var copyfileid = forminfo.FormData["filecopyid"];
                            if (copyfileid != "0")
                            {
                                // Each ID in `filecopyid` is converted to an integer before it is
                                // placed in the IN list, e.g. "3,5" stays "3,5". A non-numeric
                                // entry throws and lands in the empty catch.
                                var copyfileids = string.Join(",", copyfileid.Split(',').Select(x => Convert.ToInt32(x)));
                                var uploadRepository = new Repository<UploadFileList>(forminfo.Connection, ProviderType.MsSqlProvider);
                                // The copied file rows are read through a separate repository on
                                // the form's connection, but they are saved back through `rpt`.
                                var copyfileList = uploadRepository.GetAll("", "FileID in (" + copyfileids + ")", "", "", null).ResultList;
                                foreach (var uploadFileList in copyfileList)
                                {
                                        // Each copied file is re-pointed at this form's type,
                                        // project and master ID.
                                        uploadFileList.FormTypeID = form.FormFormType;
                                        uploadFileList.ProjectID = forminfo.ExtraProjectID;
                                        uploadFileList.TableID = Convert.ToInt32(ids);
                                        rpt.Save(uploadFileList, false, true);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }



                    // The form-level integration runs only when the master record was newly
                    // created in this call.
                    if (form.FormIntegration && saveid == "0")
                    {
                        Result<int> resultIntegration = IntegrationSave(project, forminfo.ExtraTableName, forminfo.ExtraFormName, ids, forminfo.UserID, rpt, forminfo.Connection, form.FormReportQuery, forminfo.EntDb, forminfo.lang);
                        if (resultIntegration.HasError)
                        {
                            returndata.AddError(resultIntegration.Error);
                            rpt.dbprovider.ConTranRollBack();
                            return returndata;
                        }
                    }

                    // Only actions that have a run condition are considered here. Types "40" and
                    // "22" do work, and other types fall through the switch unchanged.
                    var actions = project.Detail.Actions.Where(p => p.FormID == form.Name && !string.IsNullOrEmpty(p.ActionConditionalRun.Trim()));
                    foreach (var action in actions)
                    {                        
                        var idkey = "UserDetailTableID";

                        switch (action.ActionType)
                        {
                            case "40":

                                // Inside the switch, `continue` skips to the next action when the
                                // condition check fails.
                                if (!ActionRunControl(project.ProjectID, forminfo.ExtraFormName, action.ActionConditionalRun, forminfo.FormData, forminfo.UserID, forminfo.EntDb, forminfo.Connection))
                                    continue;

                                bool allowquery = false;

                                if (String.IsNullOrEmpty(action.ActionQuery))
                                    allowquery = true;
                                else
                                {
                                    var queryparams = new Dictionary<string, object>();
                                    // The action query is filled in from the form data and items,
                                    // together with a parameter dictionary passed along to
                                    // execution.
                                    string query = MailService.SetStringDataQuery(action.ActionQuery, new DataSet("new"), forminfo.UserID, forminfo.EntDb, forminfo.Connection, forminfo.lang, forminfo.FormData, items, 0, queryparams);
                                    var trueresult = ReportService.GetQueryDataDataTable(0, "", query, null, false, forminfo.UserID, forminfo.EntDb, forminfo.Connection, queryparams);
                                    if (trueresult.ResultTable.Rows.Count > 0)
                                    {
                                        // The integration runs when the action has no query, or
                                        // when the first cell of the first result row is anything
                                        // other than "0"; an empty result blocks it.
                                        if (trueresult.ResultTable.Rows[0][0].ToString() != "0")
                                            allowquery = true;
                                    }
                                }

                                if (allowquery)
                                {
                                    Result<int> resultIntegration = IntegrationSave(project, forminfo.ExtraTableName, forminfo.ExtraFormName, ids, forminfo.UserID, rpt, forminfo.Connection, form.FormReportQuery, forminfo.EntDb, forminfo.lang);
                                    if (resultIntegration.HasError)
                                    {
                                        returndata.AddError(resultIntegration.Error);
                                        rpt.dbprovider.ConTranRollBack();
                                        return returndata;
                                    }
                                }
                                break;

                            case "22":

                                if (!ActionRunControl(project.ProjectID, forminfo.ExtraFormName, action.ActionConditionalRun, forminfo.FormData, forminfo.UserID, forminfo.EntDb, forminfo.Connection))
                                    continue;

                                // For grid-master forms the grid rows are keyed by UserTableID,
                                // otherwise by UserDetailTableID.
                                if (gridMaster)
                                    idkey = "UserTableID";

                                var emailData = new List<OctopusMailLogs>();

                                var itemids = new List<string>();

                                if (griddata.Length > 2)
                                {
                                    datarows = serializer.Deserialize<dynamic>(griddata);
                                    // The existing mail logs for this master ID are loaded so that
                                    // rows already mailed are not mailed again.
                                    IList<OctopusMailLogs> logDatas = MailService.GetMailLogs(project.ProjectID, forminfo.ExtraFormName, Convert.ToInt32(ids), forminfo.Connection, saveuserid);
                                    foreach (var d in datarows)
                                    {
                                        var allowSend = true;

                                        var rowData = "";
                                        var rowDatas = new Dictionary<string, string>();

                                        foreach (var dd in d)
                                        {                                          
                                            var key = dd.Key;
                                            var val = dd.Value == null ? "" : dd.Value.ToString();
                                            rowDatas.Add(key, val);
                                            if (key == idkey)
                                            {
                                                // Rows without a saved ID are never mailed.
                                                if (val == "")
                                                {
                                                    allowSend = false;
                                                    break;
                                                }
                                            }
                                            if (!string.IsNullOrEmpty(action.ActionCondition))
                                            {
                                                // With ActionCondition set, rows are grouped by that
                                                // column. Only the first row with each distinct
                                                // value is mailed, and the value goes in as
                                                // groupdata: values A, A, B send mail for the first
                                                // and third rows.
                                                if (key == action.ActionCondition)
                                                {
                                                    if (itemids.Contains(val))
                                                    {
                                                        allowSend = false;
                                                        break;
                                                    }

                                                    rowData = val;
                                                    itemids.Add(val);
                                                }
                                            }
                                        }


                                        if (allowSend)
                                        {
                                            // A row is mailed only if no log exists for its detail
                                            // ID under this master ID.
                                            var checkMail = logDatas.FirstOrDefault(p => p.DetailID == Convert.ToInt32(d[idkey]) && p.MasterID == Convert.ToInt32(ids));
                                            if (checkMail == null)
                                            {
                                                // The whole row is sent as JSON, and `detail` is
                                                // true exactly when the form is not grid-master.
                                                var mailResult = MailService.SendEmail(action.ActionID, Convert.ToInt32(d[idkey].ToString()), project.ProjectID, forminfo.ExtraFormName, serializer.Serialize(d), "", forminfo.UserID, forminfo.EntDb, forminfo.lang, null, forminfo.Connection, masterid: Convert.ToInt32(ids), detail: !gridMaster, groupdata: rowData, cc: action.ActionOpeningSave);

                                                emailData.Add(new OctopusMailLogs {
                                                                CreateDate = DateTime.Now,
                                                                MasterID = Convert.ToInt32(ids),
                                                                DetailID = Convert.ToInt32(d[idkey].ToString()),
                                                                Result = mailResult.Result,
                                                                Error = mailResult.Error,
                                                                FormName = forminfo.ExtraFormName,
                                                                ProjectID = forminfo.ExtraProjectID,
                                                                Mails = mailResult.Value.ToString()
                                                });                                                
                                            }
                                        }
                                    }

                                    // The logs for all mails sent by this action are saved in one
                                    // call after the row loop.
                                    MailService.SaveLog(emailData, forminfo.Connection, saveuserid);
                                }
                                break;
                        }

                    }
                }

                // `ids` becomes the response ID here; earlier error returns leave Id at its
                // default.
                returndata.Id = Convert.ToInt32(ids);


                if (Convert.ToInt32(ids) > 0 && extraFormData != null)
                {
                    // The grid rows are parsed once so each extra form can look up its own row by
                    // DetailIndex.
                    datarows = serializer.Deserialize<dynamic>(griddata);
                    // Only active extra forms are saved, and each one inherits the connection,
                    // database, user, language and client host of the current save.
                    foreach (var formData in extraFormData.Where(p => p.ExtraIsActive))
                    {
                        formData.ClientHost = forminfo.ClientHost;
                        formData.Connection = forminfo.Connection;
                        formData.EntDb = forminfo.EntDb;
                        formData.UserID = forminfo.UserID;
                        formData.lang = forminfo.lang;
                        var oa = project.Detail.Actions.FirstOrDefault(p => p.ActionID.Equals(formData.ActionID));
                        if (oa != null)
                        {
                            // The linked action decides the extra form's key value: with
                            // ActionExtraType 0 it gets the master ID, and otherwise it gets the
                            // UserDetailTableID of the grid row at DetailIndex.
                            if (!string.IsNullOrEmpty(oa.ActionExtraIDField))
                                formData.FormData[oa.ActionExtraIDField] = (oa.ActionExtraType != 0) ? datarows[formData.DetailIndex]["UserDetailTableID"].ToString() : returndata.Id.ToString();
                            if (!string.IsNullOrEmpty(oa.ActionExtraFormTypeField))
                                formData.FormData[oa.ActionExtraFormTypeField] = form.FormFormType.ToString();

                            // The recursive call passes null extra forms, so nesting stops at one
                            // level. It uses the same repository and transaction.
                            var extraResult = SaveForm(formData, null, rpt, saveuserid);
                            if (extraResult.Id == 0)
                            {
                                foreach (var responseMm in extraResult.MessageList)
                                    returndata.AddError(responseMm.Message);

                                // The first failing extra form copies its messages, sets Id to 0
                                // and stops the remaining extra forms without rolling back here.
                                returndata.Id = 0;
                                break;
                            }

                        }
                    }

                }
            }

            catch (Exception ex)
            {
                // Any unexpected exception zeroes the ID, records the error, rolls back the
                // transaction and writes the message through LogYaz.
                returndata.Id = 0;
                returndata.AddError(ex);
                rpt.dbprovider.ConTranRollBack();
                LogYaz(ex.Message, forminfo.Connection, forminfo.UserID);
            }

            return returndata;
        }
    }
}
