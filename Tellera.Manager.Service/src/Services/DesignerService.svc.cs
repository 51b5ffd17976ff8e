/*
 * Exposes the designer operations as a WCF service. These operations save and load project
 * designs, list, count, copy and remove projects, read workflow history, send mail and manage mail
 * logs. Every public method builds a DesignerResponse and resolves a connection string, then calls
 * SetContextUser and WriteLog before doing its repository work. On an exception it adds the error
 * to the response and records it with Tools.LogYaz. SaveProject and SaveCustomerProject pack the
 * project's forms, items, actions, workflow and grid columns into one detail object, serialize it
 * with BinaryFormatter, compress it and store the bytes inside one transaction. SaveProject also
 * keeps dated backups, syncs form-type rows and, on request, builds tables and indexes.
 * GetProjectID and SendEmail read the stored design back through Tools.GetProjectID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Web.Script.Serialization;
using Tellera.Manager.Service.Base;
using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.Models.Document;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Messages.Response;
using Tellera.Manager.Service.ModelService;
using Tellera.Manager.Service.Models;
using System.Data;
using System.Configuration;
using System.Linq;
using TELLERA.Repository.Classes;
using static TELLERA.Repository.Classes.DbProvider;
using TELLERA.Repository.DbMapping;
using System.ServiceModel.Activation;
using Tellera.Manager.Service.Contracts;

namespace Tellera.Manager.Service.Services
{
   /// <summary>
   /// Allowed lets the service run whether or not the host has ASP.NET compatibility mode switched
   /// on.
   /// </summary>
   [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class DesignerService : BaseService, IDesignerService
    {
        /// <summary>
        /// Saves a designed project and returns its ProjectID in response.Id: the new identity on
        /// insert, the existing ID on update. All writes share one transaction, and each early
        /// return rolls it back before returning with an error.
        /// </summary>
        public DesignerResponse SaveProject(DesignerRequest request)
        {
            // The response starts with an empty project and empty arrays, so callers get non-null
            // collections even when an error is returned.
            var response = new DesignerResponse() { Project = new OctopusProject(), OctopusProjectLists = new OctopusProjectList[0], MailLogses = new OctopusMailLogs[0] };
            string connection = Tools.GetConnectionString(request.Base, false);
            var _repository = new Repository<OctopusProject>(connection, ProviderType.SqlServer);
            var project = request.Project;
            // Stays an empty object for new projects, so the old-index cleanup below sees a null
            // Detail and skips dropping indexes.
            var oldProject = new OctopusProject();


            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);

                // Opens the transaction used by the repository calls below; from here, every exit
                // path calls ConTranRollBack or ConTranCommit.
                _repository.dbprovider.ConTranOpen();

                OctopusProjectDetail detail = new OctopusProjectDetail();

                // When OnlyCount is false, the detail is rebuilt from the project's flat lists.
                // Otherwise, the client-supplied project.Detail is stored as it is.
                if (request.OnlyCount == false)
                {
                    // The lists are new and owned by detail, so the later RemoveAll on
                    // detail.GridColList leaves project.GridColList untouched. The element objects
                    // themselves are shared with project.
                    detail = new OctopusProjectDetail { WorkFlow = new List<OctopusWorkFlow>(), WorkFlowConnects = new List<OctopusWorkFlowConnection>(), Forms = new List<OctopusForms>(), Tabs = new List<OctopusTabs>(), Items = new List<OctopusItems>(), Actions = new List<OctopusActions>(), GridColList = new List<TemplateDetailList>(), FormAuthoritys = new List<OctopusFormAuthoritys>(), FormIndex = new List<OctopusFormIndex>(), IntegrationDbName = project.IntegrationDbName };
                    detail.Forms.AddRange(project.Forms);
                    detail.Tabs.AddRange(project.Tabs);
                    detail.Items.AddRange(project.Items);
                    detail.Actions.AddRange(project.Actions);
                    detail.WorkFlow.AddRange(project.WorkFlow);
                    detail.WorkFlowConnects.AddRange(project.WorkFlowConnects);
                    detail.FormAuthoritys.AddRange(project.FormAuthoritys);
                    detail.FormIndex.AddRange(project.FormIndex);

                    // Every form's FormID is overwritten with the caller's CustomerID. The form
                    // objects are shared, so project.Forms sees the same change.
                    foreach (var form in detail.Forms)
                    {
                        form.FormID = request.CustomerID;
                    }

                    // Existing project with no incoming grid columns: reuse the columns already
                    // stored for it. For example, project 5 sent with 0 columns while the stored
                    // copy has 3 gives a detail with those 3. Otherwise, take the incoming columns
                    // except those flagged Remove.
                    if (project.ProjectID > 0)
                    {
                        if (project.GridColList.Count == 0)
                        {
                            request.projectid = project.ProjectID;
                            // Loads the currently stored design only to read its grid columns; the
                            // rest of storedProject is not used.
                            var storedProject = Tools.GetProjectID(project.ProjectID, false, request.UserId, connection);
                            if (storedProject.Detail.GridColList.Count > 0)
                                detail.GridColList.AddRange(storedProject.Detail.GridColList);
                        }
                        else
                        {
                            detail.GridColList.AddRange(project.GridColList.Where(p => p.Remove.Equals(false)));
                        }
                    }
                    else
                    {
                        detail.GridColList.AddRange(project.GridColList.Where(p => p.Remove.Equals(false)));
                    }

                    // The cleanup runs only when columns came in with the request, so stored
                    // columns reused above are kept as they are. Columns whose FieldID matches no
                    // item's FieldName are dropped; for example, all columns with FieldID "Price"
                    // go when no item has FieldName "Price".
                    if (project.GridColList.Count > 0)
                    {
                        // GroupBy buffers the whole list into groups when the loop starts, so the
                        // RemoveAll calls inside the loop do not disturb the enumeration.
                        var collist = detail.GridColList.GroupBy(g => g.FieldID);
                        foreach (var fieldColumns in collist)
                        {
                            var field = detail.Items.FirstOrDefault(p => p.FieldName.Equals(fieldColumns.Key));
                            if (field == null)
                            {
                                detail.GridColList.RemoveAll(t => t.FieldID.Equals(fieldColumns.Key));
                            }
                        }
                    }
                }
                else
                {
                    // A null FormAuthoritys is replaced with an empty list before serializing, so
                    // the stored detail always carries that list.
                    if (project.Detail.FormAuthoritys == null) project.Detail.FormAuthoritys = new List<OctopusFormAuthoritys>();
                    detail = project.Detail;
                }

                // Simple assembly format writes assembly names without version details, so the
                // stored bytes can be read back by a later build of the same assembly.
                var bf = new BinaryFormatter { AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple };
                byte[] data;
                using (var ms = new MemoryStream())
                {
                    bf.Serialize(ms, detail);
                    data = ms.ToArray();
                }
                // The compressed serialized detail becomes ProjectData, the payload that
                // Tools.GetProjectID later turns back into Detail.
                var comdata = Tools.Compress(data);
                project.ProjectData = comdata;
                // Encoding.GetBytes throws on a null string, so a missing ProjectWorkFlowHtml ends
                // in the catch block and rolls the transaction back.
                project.ProjectWorkFlow = Encoding.UTF8.GetBytes(project.ProjectWorkFlowHtml);

                int result = 0;
                // ProjectID 0 marks a new project: insert it. Any other value updates the existing
                // row.
                if (project.ProjectID == 0)
                {
                    project.CreateDate = DateTime.Now;
                    project.UpdateDate = DateTime.Now;
                    project.CreateUser = request.UserId;
                    project.UpdateUser = request.UserId;
                    project.Versiyon = 0;
                    var res = _repository.Save(project);
                    if (res.HasError)
                    {
                        response.AddError(res.Error);
                        _repository.dbprovider.ConTranRollBack();
                        return response;
                    }
                    // ResultInt from Save is taken as the new row's ProjectID, and the statement
                    // below relies on that.
                    result = res.ResultInt;

                    if (result > 0)
                    {
                        // Makes ProjectNumber equal to the new ID. For example, an insert that
                        // returns 42 sets ProjectNumber 42 on row 42. The result of this update is
                        // not checked.
                        _repository.Update("UPDATE OCTOPOD_PROJECTS SET ProjectNumber = " + result + " where ProjectID = " + result);
                    }

                }
                else
                {
                    project.UpdateDate = DateTime.Now;
                    project.CreateUser = request.UserId;
                    project.UpdateUser = request.UserId;

                    // Loads the stored version before the Update below, so the backup and the
                    // later index drops reflect the design as it was before this save.
                    oldProject = Tools.GetProjectID(project.ProjectID, false, request.UserId, connection);
                    if (oldProject != null)
                    {
                        // The backup row copies the previous data, workflow and name, with
                        // ProjectIDOld pointing to the live project. The result of its Save is not
                        // checked.
                        var projectBck = new OctopusProjectBackup { ProjectIDOld = project.ProjectID, CreateDate = DateTime.Now, UpdateDate = DateTime.Now, CreateUser = request.UserId, UpdateUser = request.UserId, Versiyon = 0, ProjectData = oldProject.ProjectData, ProjectWorkFlow = oldProject.ProjectWorkFlow, ProjectName = oldProject.ProjectName };
                        _repository.Save(projectBck);
                    }
                    

                    var res = _repository.Update(project);
                    if (res.HasError)
                    {
                        response.AddError(res.Error);
                        _repository.dbprovider.ConTranRollBack();
                        return response;
                    }
                    result = res.ResultInt;
                    // Maps a successful update to the project's own ID so that result means the
                    // same in both branches. Zero affected rows leaves 0 and fails at the check
                    // below.
                    if (result > 0) result = project.ProjectID;

                    int total;
                    // Prunes backups only once a project has more than 20. A row is deleted only
                    // when it is at least 20 days old and outside the 20 highest backup IDs. With
                    // 25 backups, only the 5 oldest can go, and only if they are old enough, so
                    // the count can stay above 20.
                    total = _repository.GetByInt("select COUNT(*) from OCTOPOD_PROJECTS_BACKUP WITH (NOLOCK) where ProjectIDOld = " + project.ProjectID, false, null).ResultInt;
                    if (total > 20)
                    {
                        _repository.Delete("Delete from OCTOPOD_PROJECTS_BACKUP where ProjectIDOld = " + project.ProjectID + " and DATEDIFF(day,CreateDate,GETDATE())  >= 20 and  ProjectID Not In (select top 20 ProjectID from OCTOPOD_PROJECTS_BACKUP  where ProjectIDOld = " + project.ProjectID + " order by ProjectID desc)");
                    }
                }

                // A zero result from either branch is treated as a failed save: a fixed message is
                // added and the transaction rolled back.
                if (result == 0)
                {
                    response.AddError("Kayıt İşlemi Yapılırken Hata Oluştu.");
                    _repository.dbprovider.ConTranRollBack();
                    return response;
                }

                //Form Tipi Kaydediyoruz.
                foreach (var form in detail.Forms)
                {
                    // Looks up the form-type row for this project and form name; a ResultInt of 0
                    // is treated as no row.
                    var formtypeid = _repository.GetByInt("select FormTypeID from OCTOPOD_FORM_TYPES WITH (NOLOCK) where ProjectID = " + result + " and FormName = @FormName", false, new Dictionary<string, object> { { "@FormName", form.Name ?? string.Empty } }).ResultInt;
                    // The form's Help text is the type name when present, otherwise DisplayName.
                    var formtypename = string.IsNullOrEmpty(form.Help) ? form.DisplayName : form.Help;
                    // One form-type row per (ProjectID, FormName): insert when missing, otherwise
                    // refresh its type name and table name.
                    if (formtypeid == 0)
                    {
                        var atype = new OctopusFormTypes
                        {
                            CreateDate = DateTime.Now,
                            CustomerID = request.CustomerID,
                            ProjectID = result,
                            FormName = form.Name,
                            FormType = formtypename,
                            UpdateDate = DateTime.Now,
                            FormTableName = form.TableName
                        };
                        _repository.Save(atype);
                    }
                    else
                    {
                        _repository.Update("Update OCTOPOD_FORM_TYPES set FormType = @FormType , FormTableName = @FormTableName where FormTypeID = " + formtypeid, false, new Dictionary<string, object> { { "@FormType", formtypename ?? string.Empty }, { "@FormTableName", form.TableName ?? string.Empty } });
                    }
                }

                // SaveType 1 also applies the design to the database schema. This is done for each
                // visible form whose FormType is 0.
                if (project.SaveType == 1)
                {
                    foreach (var form in detail.Forms.Where(p => p.Visible && p.FormType.Equals(0)))
                    {
                        // The table gets only this form's items (item FormID holds the form name)
                        // plus the full grid column list. Any failure rolls back the whole save.
                        var res = DatabaseService.CreateAndUpdateTable(form.TableName, detail.Items.Where(p => p.FormID.Equals(form.Name)).ToList(), detail.GridColList, _repository, connection, request.UserId);
                        if (res.HasError)
                        {
                            response.AddError(res.Error);
                            _repository.dbprovider.ConTranRollBack();
                            return response;
                        }
                        //Delete Indexes
                        if (oldProject.Detail != null && oldProject.Detail.FormIndex != null)
                        {
                            var delindexes = oldProject.Detail.FormIndex.Where(p => p.IndexFormID.Equals(form.Name));

                            foreach (var delitem in delindexes)
                            {
                                // The IF EXISTS guard makes a drop of an index that is already
                                // gone a no-op. Names go through DbTools.SqlName, while the
                                // sys.indexes lookup receives them as parameters.
                                var dquery = "IF EXISTS(SELECT * FROM sys.indexes WHERE object_id = object_id(@TableName) AND NAME = @IndexID) DROP INDEX " + DbTools.SqlName(delitem.IndexID) + " ON " + DbTools.SqlName(form.TableName) + ";";
                                var dresult = _repository.Update(dquery, false, new Dictionary<string, object> { { "@TableName", form.TableName }, { "@IndexID", delitem.IndexID } });
                                if (dresult.HasError)
                                {
                                    response.AddError(dresult.Error);
                                    _repository.dbprovider.ConTranRollBack();
                                    return response;
                                }
                            }

                        }

                        //Insert Indexes
                        if (detail.FormIndex != null)
                        {
                            var createindexes = detail.FormIndex.Where(p => p.IndexFormID.Equals(form.Name));

                            // Only indexes with IndexState 0 are created; other states are left
                            // alone.
                            if (createindexes.Any())
                            {
                                foreach (var item in createindexes.Where(p => p.IndexState.Equals(0)))
                                {
                                    var dquery = "IF EXISTS(SELECT * FROM sys.indexes WHERE object_id = object_id(@TableName) AND NAME = @IndexID) DROP INDEX " + DbTools.SqlName(item.IndexID) + " ON " + DbTools.SqlName(form.TableName) + ";";
                                    // For IndexID "IX1", table "T", IndexColumns "Name, Code" and
                                    // IndexUnique true, this builds CREATE UNIQUE INDEX on T over
                                    // Name and Code, each passed through SqlName. Trim removes the
                                    // spaces after commas.
                                    var query = "CREATE " + (item.IndexUnique ? "UNIQUE" : "") + " INDEX " + DbTools.SqlName(item.IndexID) + " ON " + DbTools.SqlName(form.TableName) + " (" + string.Join(",", item.IndexColumns.Split(',').Select(c => DbTools.SqlName(c.Trim()))) + ")";
                                    // The drop and the create run as one batch, so saving again
                                    // with the same IndexID replaces the earlier definition
                                    // instead of failing on a duplicate name.
                                    query = dquery + " " + query;
                                    var cresult = _repository.Update(query, false, new Dictionary<string, object> { { "@TableName", form.TableName }, { "@IndexID", item.IndexID } });
                                    if (cresult.HasError)
                                    {
                                        response.AddError(cresult.Error);
                                        _repository.dbprovider.ConTranRollBack();
                                        return response;
                                    }
                                }
                            }

                        }

                    }
                }

                response.Id = result;

                // Commits only after the project row, backup, form types and any schema changes
                // have all succeeded.
                _repository.dbprovider.ConTranCommit();

            }
            catch (Exception ex)
            {
                // The catch also rolls back, so an exception anywhere after ConTranOpen leaves no
                // partial writes from this transaction.
                _repository.dbprovider.ConTranRollBack();
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Stores the design as a per-customer backup row instead of the project row. The row is
        /// keyed by CustomerID = request.recordid and ProjectIDOld = project.ProjectID, and
        /// response.Id returns that backup row's ID.
        /// </summary>
        public DesignerResponse SaveCustomerProject(DesignerRequest request)
        {
            var response = new DesignerResponse() { Project = new OctopusProject(), OctopusProjectLists = new OctopusProjectList[0], MailLogses = new OctopusMailLogs[0] };
            // Unlike the other methods, the connection comes from the "connection" app setting,
            // not from request.Base.
            string connection = System.Configuration.ConfigurationManager.AppSettings["connection"];
            var _repository = new Repository<OctopusCustomersProjectBackup>(connection, ProviderType.SqlServer);
            var project = request.Project;

            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);

                _repository.dbprovider.ConTranOpen();

                OctopusProjectDetail detail = new OctopusProjectDetail();

                if (request.OnlyCount == false)
                {
                    // FormIndex is neither created nor copied here, so this detail carries no
                    // index definitions.
                    detail = new OctopusProjectDetail { WorkFlow = new List<OctopusWorkFlow>(), WorkFlowConnects = new List<OctopusWorkFlowConnection>(), Forms = new List<OctopusForms>(), Tabs = new List<OctopusTabs>(), Items = new List<OctopusItems>(), Actions = new List<OctopusActions>(), GridColList = new List<TemplateDetailList>(), FormAuthoritys = new List<OctopusFormAuthoritys>(), IntegrationDbName = project.IntegrationDbName };
                    detail.Forms.AddRange(project.Forms);
                    detail.Tabs.AddRange(project.Tabs);
                    detail.Items.AddRange(project.Items);
                    detail.Actions.AddRange(project.Actions);
                    detail.WorkFlow.AddRange(project.WorkFlow);
                    detail.WorkFlowConnects.AddRange(project.WorkFlowConnects);
                    detail.FormAuthoritys.AddRange(project.FormAuthoritys);
                    foreach (var form in detail.Forms)
                    {
                         form.FormID = request.CustomerID;
                    }
                    if (project.ProjectID > 0)
                    {
                        if (project.GridColList.Count == 0)
                        {
                            request.projectid = project.ProjectID;
                             // The stored grid columns are read through the app-setting connection
                             // used by this method.
                             var storedProject = Tools.GetProjectID(project.ProjectID, false, request.UserId, connection);
                             if (storedProject.Detail.GridColList.Count > 0)
                                 detail.GridColList.AddRange(storedProject.Detail.GridColList);
                        }
                        else
                        {
                            detail.GridColList.AddRange(project.GridColList.Where(p => p.Remove.Equals(false)));
                        }
                    }
                    else
                    {
                        detail.GridColList.AddRange(project.GridColList.Where(p => p.Remove.Equals(false)));
                    }

                    if (project.GridColList.Count > 0)
                    {
                        var collist = detail.GridColList.GroupBy(g => g.FieldID);
                        foreach (var fieldColumns in collist)
                        {
                            var field = detail.Items.FirstOrDefault(p => p.FieldName.Equals(fieldColumns.Key));
                            if (field == null)
                            {
                                detail.GridColList.RemoveAll(t => t.FieldID.Equals(fieldColumns.Key));
                            }
                        }
                    }
                }
                else
                {
                    if (project.Detail.FormAuthoritys == null) project.Detail.FormAuthoritys = new List<OctopusFormAuthoritys>();
                    detail = project.Detail;
                }

                var bf = new BinaryFormatter { AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple };
                byte[] data;
                using (var ms = new MemoryStream())
                {
                    bf.Serialize(ms, detail);
                    data = ms.ToArray();
                }
                var comdata = Tools.Compress(data);

                // Finds the existing backup for this customer and project. When none exists, a
                // fresh object with ProjectID 0 makes the code below insert.
                var backup = _repository.GetById("", "CustomerID = " + request.recordid + " and ProjectIDOld = " + project.ProjectID, 0, false, null).ResultT;

                if (backup == null)
                {
                    backup = new OctopusCustomersProjectBackup();
                }

                backup.ProjectData = comdata;
                backup.ProjectWorkFlow = Encoding.UTF8.GetBytes(project.ProjectWorkFlowHtml);
                backup.ProjectID = backup.ProjectID;

                int result = 0;
                // The identifying fields (customer, source project, name, creation data) are set
                // only when the backup is first inserted. Later saves refresh the data, the
                // workflow and the audit fields.
                if (backup.ProjectID == 0)
                {
                    backup.CustomerID = request.recordid;
                    backup.ProjectIDOld = project.ProjectID;
                    backup.ProjectName = project.ProjectName;
                    backup.CreateDate = DateTime.Now;
                    backup.UpdateDate = DateTime.Now;
                    backup.CreateUser = request.UserId;
                    backup.UpdateUser = request.UserId;
                    var res = _repository.Save(backup);
                    if (res.HasError)
                    {
                        response.AddError(res.Error);
                        _repository.dbprovider.ConTranRollBack();
                        return response;
                    }
                    result = res.ResultInt;
                }
                else
                {
                    backup.UpdateDate = DateTime.Now;
                    backup.CreateUser = request.UserId;
                    backup.UpdateUser = request.UserId;
                    var res = _repository.Update(backup);
                    if (res.HasError)
                    {
                        response.AddError(res.Error);
                        _repository.dbprovider.ConTranRollBack();
                        return response;
                    }
                    result = res.ResultInt;
                    // As in SaveProject, a successful update reports the row's own ID, and zero
                    // affected rows fails at the check below.
                    if (result > 0) result = backup.ProjectID;
                }

                if (result == 0)
                {
                    response.AddError("Kayıt İşlemi Yapılırken Hata Oluştu.");
                    _repository.dbprovider.ConTranRollBack();
                    return response;
                }

                response.Id = result;

                _repository.dbprovider.ConTranCommit();
            }
            catch (Exception ex)
            {
                _repository.dbprovider.ConTranRollBack();
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Returns every project row in OctopusProjectLists without the design payload. The
        /// user-name columns come back as empty strings.
        /// </summary>
        public DesignerResponse GetProjectList(DesignerRequest request)
        {
            var response = new DesignerResponse();
            string connection = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);

                var _repository = new Repository<OctopusProjectList>(connection, ProviderType.SqlServer);
                var query = "select ProjectID,ProjectNumber,ProjectName,CreateDate,CreateUser,UpdateDate,UpdateUser,Active,'' as CreateUserName,'' as UpdateUserName from OCTOPOD_PROJECTS  WITH (NOLOCK)";
                response.OctopusProjectLists = _repository.GetAll(query).ResultList;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Returns the project's UpdateDate as a string in DataTableMobile.
        /// </summary>
        public DesignerResponse GetProjectUpdateDate(DesignerRequest request)
        {
            var response = new DesignerResponse();
            string connection = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);

                var _repository = new Repository<OctopusProjectList>(connection, ProviderType.SqlServer);
                var query = "select UpdateDate from OCTOPOD_PROJECTS WITH (NOLOCK) where ProjectID = " + request.projectid;
                response.DataTableMobile = _repository.GetByString(query, true, null).ResultStr;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Loads a project with its decoded Detail. When formname is given, it also fills per-form
        /// lists taken from that Detail.
        /// </summary>
        public DesignerResponse GetProjectID(DesignerRequest request)
        {
            var response = new DesignerResponse();
            string connection = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);

                var record = Tools.GetProjectID(request.projectid, request.OnlyCount, request.UserId, connection);

                if (!string.IsNullOrEmpty(request.formname))
                {
                    // Form stays null when no form has that name; the per-form lists are then
                    // empty.
                    record.Form = record.Detail.Forms.FirstOrDefault(p => p.Name.Equals(request.formname));
                    record.Items = new List<OctopusItems>();
                    record.Items.AddRange(record.Detail.Items.Where(p => p.FormID.Equals(request.formname)));
                    record.Actions = new List<OctopusActions>();
                    record.Actions.AddRange(record.Detail.Actions.Where(p => p.FormID.Equals(request.formname)));
                    record.Tabs = new List<OctopusTabs>();
                    record.Tabs.AddRange(record.Detail.Tabs.Where(p => p.FormID.Equals(request.formname)));
                    record.FormAuthoritys = new List<OctopusFormAuthoritys>();
                    record.FormAuthoritys.AddRange(record.Detail.FormAuthoritys.Where(p => p.FormID.Equals(request.formname)));
                    record.GridColList = new List<TemplateDetailList>();
                    // Grid columns match when FieldID contains the form name, not when it equals
                    // it, so form "Order" also picks up a FieldID such as "OrderLine_Qty".
                    record.GridColList.AddRange(record.Detail.GridColList.Where(p => p.FieldID.Contains(request.formname)));
                    record.FormIndex = new List<OctopusFormIndex>();
                    // Only FormIndex is null-guarded, because stored details may have been saved
                    // without it.
                    if (record.Detail.FormIndex != null) record.FormIndex.AddRange(record.Detail.FormIndex.Where(p => p.IndexFormID.Equals(request.formname)));
                }

                response.Project = record;
                // The raw compressed bytes are cleared from the response; callers get the decoded
                // Detail instead.
                response.Project.ProjectData = null;
                response.Project.ProjectWorkFlow = null;

                if (request.OpenForm)
                {
                    WriteLog("Open Form :" + request.projectid + "_" + request.formname, connection, request.CustomerID, request.UserId);
                }

                // Mobile clients get neither the workflow HTML nor the full Detail, only the
                // per-form lists filled above.
                if (request.LoginType == LoginType.ClientMobil)
                {
                    response.Project.ProjectWorkFlowHtml = null;
                    response.Project.Detail = null;
                }
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Counts all project rows and returns the number in response.Id.
        /// </summary>
        public DesignerResponse GetProjectCount(DesignerRequest request)
        {
            var response = new DesignerResponse();
            string connection = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);

                var _repository = new Repository<OctopusProject>(connection, ProviderType.SqlServer);
                response.Id = _repository.GetByInt("select COUNT(*) from OCTOPOD_PROJECTS WITH (NOLOCK)", true).ResultInt;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Deletes only the project row; its backups, form types and mail logs are not touched by
        /// this statement.
        /// </summary>
        public DesignerResponse RemoveProject(DesignerRequest request)
        {
            var response = new DesignerResponse();
            string connection = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);

                var _repository = new Repository<OctopusProject>(connection, ProviderType.SqlServer);
                response.Id = _repository.Delete("Delete From OCTOPOD_PROJECTS where ProjectID = " + request.projectid, true).ResultInt;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Copies a project row by clearing its ID and saving it again; response.Id receives the
        /// Save result.
        /// </summary>
        public DesignerResponse CopyProject(DesignerRequest request)
        {
            var response = new DesignerResponse();
            string connection = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);

                var _repository = new Repository<OctopusProject>(connection, ProviderType.SqlServer);
                var record = _repository.GetById("", "ProjectID = " + request.projectid, 0, true, null).ResultT;

                // Resetting ProjectID to 0 makes Save insert a new row. For example, project 7
                // "Sales" becomes a new row named "Sales_Copy". ProjectNumber is not reassigned
                // here, so the copy keeps the source's value.
                if (record.ProjectID > 0)
                {
                    record.ProjectName += "_Copy";
                    record.ProjectID = 0;
                }

                response.Id = _repository.Save(record, true).ResultInt;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Returns the workflow history of one document (projectid, formname, recordid) in FlowID
        /// order. Steps with no matching user get a fixed fallback name.
        /// </summary>
        public DesignerResponse GetWorkFlowActionList(DesignerRequest request)
        {
            var response = new DesignerResponse();
            string connection = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);

                var query = "select FlowID,FlowProses,FlowUserID,FlowDateTime,FlowEndDateTime,FlowState,FlowItemName,isnull(UserFullName,'Sistem') as UserName,FlowUserDescription,FlowItemText from OCTOPOD_WORK_FLOWS WITH (NOLOCK) LEFT OUTER JOIN OCTOPOD_CLIENT_USERS WITH (NOLOCK) on UserID = FlowUserID where FlowProjectID = " + request.projectid + " and FlowFormName = @FormName and FlowDocumentID = " + request.recordid + " order by FlowID";

                var _repository = new Repository<OctopusWorkFlowList>(connection, ProviderType.SqlServer);
                response.WorkFlowLists = _repository.GetAll(query, "", "", "", new Dictionary<string, object> { { "@FormName", request.formname ?? string.Empty } }).ResultList;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Sends the mail defined by the project action whose ActionID equals request.actionid and
        /// records one log entry per send. response.Id is 1 on success.
        /// </summary>
        public DesignerResponse SendEmail(DesignerRequest request)
        {
            var response = new DesignerResponse();
            string connection = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);

                var record = Tools.GetProjectID(request.projectid, false, request.UserId, connection);
                // A missing action leaves command null, and the next line's property access throws
                // into the catch block.
                var command = record.Detail.Actions.FirstOrDefault(p => p.ActionID.Equals(request.actionid));

                var maillogs = new List<OctopusMailLogs>();

                // With a second element name set and grid data present, one mail is sent per grid
                // row; otherwise a single mail is sent for request.Id.
                if (!string.IsNullOrEmpty(command.ActionFormElemName2) && request.griddata != null)
                {
                    var jsSerializer = new JavaScriptSerializer();
                    var jarray = jsSerializer.Deserialize<List<object>>(request.griddata);

                    for (int i = 0; i < jarray.Count; i++)
                    {
                        // JavaScriptSerializer returns each JSON object as a string-keyed
                        // dictionary, which is what this cast relies on; a non-object element
                        // throws into the catch block.
                        var jobject = (IEnumerable<KeyValuePair<string, object>>)jarray[i];
                        // Both IDs default to "0", so a row missing either key is skipped by the
                        // check below.
                        string usertableid = "0";
                        string formtypeid = "0";

                        foreach (KeyValuePair<string, object> kvp in jobject)
                        {
                            if (kvp.Key == "FormTypeID") formtypeid = kvp.Value.ToString();
                            if (kvp.Key == "UserTableID") usertableid = kvp.Value.ToString();
                        }

                        // Convert.ToInt32 throws on non-numeric text, which ends the whole call in
                        // the catch block.
                        if (Convert.ToInt32(usertableid) > 0 && Convert.ToInt32(formtypeid) > 0)
                        {
                            var _repfrmtype = new Repository<OctopusFormTypes>(connection, ProviderType.SqlServer);
                            var frmrecord = _repfrmtype.GetById("", "FormTypeID = " + Convert.ToInt32(formtypeid), 0, true, null).ResultT;
                            if (frmrecord.FormTypeID > 0)
                            {
                                // The row's UserTableID becomes the record ID and the form type's
                                // FormName the form; grid data is not passed on for a per-row
                                // send.
                                var mresponse = MailService.SendEmail(request.actionid, Convert.ToInt32(usertableid), request.projectid, frmrecord.FormName, null, request.ClientHost, request.UserId, request.EntDb, request.lang, request.formdata, connection, 0, false, "", command.ActionOpeningSave);
                                maillogs.Add(new OctopusMailLogs { CreateDate = DateTime.Now, MasterID = Convert.ToInt32(usertableid), DetailID = 0, Result = mresponse.Result, Error = mresponse.Error, FormName = request.formname, ProjectID = request.projectid, Mails = mresponse.Value.ToString() });
                                // The first failed row ends the call before SaveLog runs, so none
                                // of the entries collected in this loop are written.
                                if (!string.IsNullOrEmpty(mresponse.Error))
                                {
                                    response.AddError(mresponse.Error);
                                    return response;
                                }
                            }
                        }
                    }
                    MailService.SaveLog(maillogs, connection, request.UserId);
                }
                else
                {
                    // In the single-send path, the log is saved before the error check, so failed
                    // sends are logged too.
                    var mresponse = MailService.SendEmail(request.actionid, request.Id, request.projectid, request.formname, request.griddata, request.ClientHost, request.UserId, request.EntDb, request.lang, request.formdata, connection, 0, false, "", command.ActionOpeningSave);
                    maillogs.Add(new OctopusMailLogs { CreateDate = DateTime.Now, MasterID = request.Id, DetailID = 0, Result = mresponse.Result, Error = mresponse.Error, FormName = request.formname, ProjectID = request.projectid, Mails = mresponse.Value.ToString() });
                    MailService.SaveLog(maillogs, connection, request.UserId);

                    if (!string.IsNullOrEmpty(mresponse.Error))
                    {
                        response.AddError(mresponse.Error);
                        return response;
                    }
                }

                response.Id = 1; //Mail Gönderildi Masaj olarak kullanıyor..
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Returns the mail logs for one project, form and master record (request.Id).
        /// </summary>
        public DesignerResponse GetMailLogs(DesignerRequest request)
        {
            var response = new DesignerResponse();
            string connection = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);

                var _repository = new Repository<OctopusMailLogs>(connection, ProviderType.SqlServer);
                response.MailLogses = _repository.GetAll("", "ProjectID = " + request.projectid + " and FormName = @FormName and MasterID = " + request.Id, "", "", new Dictionary<string, object> { { "@FormName", request.formname ?? string.Empty } }).ResultList;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        public DesignerResponse DeleteMailLog(DesignerRequest request)
        {
            var response = new DesignerResponse();
            string connection = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);

                var _repository = new Repository<OctopusMailLogs>(connection, ProviderType.SqlServer);
                int parsedId;
                // Keeps only the comma-separated entries that parse as integers. For example, "3,
                // x,7" becomes "3,7". If nothing parses, the IN list is empty and the statement
                // fails, which surfaces through the catch block.
                var safeIds = string.Join(",", (request.ids ?? string.Empty).Split(',').Select(i => i.Trim()).Where(i => int.TryParse(i, out parsedId)));
                response.Id = _repository.Delete("Delete OCTOPOD_MAIL_LOGS where LID in (" + safeIds + ")", true).ResultInt;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Restores a design from a backup. The backup row with ProjectID = request.projectid
        /// supplies the data and workflow, and the live project with ProjectID = request.Id
        /// receives them.
        /// </summary>
        public DesignerResponse ChangeProject(DesignerRequest request)
        {
            var response = new DesignerResponse();
            string connection = Tools.GetConnectionString(request.Base, false);
            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);

                var _repository = new Repository<OctopusMailLogs>(connection, ProviderType.SqlServer);
                var query = "update OCTOPOD_PROJECTS set ProjectData = (select top 1 ProjectData from OCTOPOD_PROJECTS_BACKUP BP WITH (NOLOCK) where BP.ProjectID = " + request.projectid + ") , ProjectWorkFlow = (select top 1 ProjectWorkFlow from OCTOPOD_PROJECTS_BACKUP BP WITH (NOLOCK) where BP.ProjectID = " + request.projectid + ")  where ProjectID = " + request.Id;
                response.Id = _repository.Save(query, true).ResultInt;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// request.formname carries the project number here; the matching ProjectID is returned in
        /// response.Id.
        /// </summary>
        public DesignerResponse GetProjectIDofNumber(DesignerRequest request)
        {
            var response = new DesignerResponse();
            string connection = Tools.GetConnectionString(request.Base, false);

            try
            {
                SetContextUser(request, connection);
                WriteLog(GetType().Name + "." + MethodBase.GetCurrentMethod().Name, connection, request.CustomerID, request.UserId);
                var _repository = new Repository<OctopusProject>(connection, ProviderType.SqlServer);
                response.Id = _repository.GetByInt("select ProjectID from OCTOPOD_PROJECTS WITH (NOLOCK) where ProjectNumber = @ProjectNumber", true, new Dictionary<string, object> { { "@ProjectNumber", request.formname ?? string.Empty } }).ResultInt;
            }
            catch (Exception ex)
            {
                response.AddError(ex);
                Tools.LogYaz(ex.Message, connection, request.UserId);
            }

            return response;
        }

        /// <summary>
        /// Resolves serialized type names by rewriting an older namespace prefix to this service's
        /// namespace in both the type and the assembly name. Type.GetType then looks up the result
        /// and returns null when nothing matches.
        /// </summary>
        private sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                typeName = typeName.Replace("Tellera.Octopus", "Tellera.Manager.Service");
                assemblyName = assemblyName.Replace("Tellera.Octopus", "Tellera.Manager.Service");
                return Type.GetType(string.Format("{0}, {1}", typeName, assemblyName));
            }
        }
    }
}
