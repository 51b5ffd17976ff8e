/*
 * A timer-driven job that on each tick runs mail and query assistants, then sends reminders for
 * pending workflow steps. RunAssistant works either on the configured connection or, when StartJob
 * is "2", on each customer database whose version is at least 118. The reminder pass picks
 * unassigned pending a23/a24 rows whose delay has passed. Each one gets a reminder mail through
 * InfoSendEmail, or, once its reminder count is used up, extra users added through
 * InfoAddCustomUser. Start must be called to set the interval and the con connection;
 * AssistantList holds each assistant's last run time across ticks.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Mail;
using System.Timers;
using System.Web;
using Tellera.Manager.Service.Models.Designer;
using TELLERA.Repository.Classes;
using TELLERA.Repository.DbMapping;
using OpenPop.Mime.Header;
using OpenPop.Pop3;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;

namespace Tellera.Manager.Service.ModelService
{
    /// <summary>
    /// Holds no database state of its own; every repository is created per call from a connection
    /// string, and the only cross-tick state is the con field and AssistantList.
    /// </summary>
    public class Job
    {
        /// <summary>
        /// Set by Start and used by the reminder pass, CheckInfoTable, InfoSendEmail and
        /// InfoAddCustomUser; the assistant methods instead receive their connection as a
        /// parameter.
        /// </summary>
        private string con;
        /// <summary>
        /// System.Timers.Timer with AutoReset left at its default, so once enabled it keeps raising
        /// Elapsed every interval.
        /// </summary>
        private Timer myTimer = new Timer();
        /// <summary>
        /// Maps AssistantID to the time it last ran; keyed by ID only, whichever connection the
        /// assistant came from, kept in memory for the life of this object and never pruned.
        /// </summary>
        private Dictionary<int, DateTime> AssistantList = new Dictionary<int, DateTime>();

        public Job()
        {
            // The handler is attached once here rather than in Start, so calling Start again only
            // changes the interval and connection and adds no second handler.
            myTimer.Elapsed += OnTimedEvent;
        }

        public void Start(int minutes,string connection)
        {
            // Minutes to milliseconds, e.g. 5 gives 300000; a value of 0 or less makes Interval
            // throw ArgumentException because the timer needs a positive interval.
            myTimer.Interval = 60000 * minutes;
            myTimer.Enabled = true;
            // The first Elapsed comes a full interval after enabling (at least 60 seconds for
            // minutes of 1 or more), so con is already set when the handler first reads it.
            con = connection;
        }

        private void OnTimedEvent(object source, ElapsedEventArgs e)
        {
            // A missing StartJob setting counts as "0"; only the exact value "2" selects the
            // per-customer mode, and any other value runs the assistants on con alone.
            var startjob = ConfigurationManager.AppSettings["StartJob"] ?? "0";
            if (startjob == "2")
            {
                var octopodmaincon = ConfigurationManager.AppSettings["connection"];
                var rptOctopusCustomers = new Repository<OctopusCustomers>(octopodmaincon);
                // Only customers with CustomerConnectType 0 are visited in the per-customer mode.
                var customers = rptOctopusCustomers.GetAll("", "CustomerConnectType = 0", "", "", null).ResultList;
                foreach (var customer in customers)
                {
                    double customerVersion = string.IsNullOrEmpty(customer.CustomerVersion) ? 0 : Convert.ToDouble(customer.CustomerVersion);
                    if (customerVersion < 118)
                    {
                        continue; //Sirkete ait Assistant özelliği versiyonu sağlamıyorsa çalıştırılmaz.
                    }
                    // Each qualifying customer gets its own connection string, and its assistants
                    // share the one AssistantList with every other customer.
                    var customercon = GetCustomerConnectionString(customer);
                    RunAssistant(customercon);
                }
            }
            else
            {
                RunAssistant(con);
            }
            // Creates the information table if needed before the reminder pass reads and counts
            // rows in it.
            CheckInfoTable(con);
            var rpt = new Repository<OctopusWorkFlows>(con);
            // The candidates are pending rows (FlowState = 0) with no user assigned (FlowUserID =
            // 0) whose document has no 'a25' or 'Add Custom User' row.
            var sql = "FlowProses in ('a23','a24') and FlowUserID = 0 and FlowState = 0 and (select COUNT(*) from OCTOPOD_WORK_FLOWS FL WITH (NOLOCK) where (FlowProses = 'a25' or FlowItemText = 'Add Custom User') and FL.FlowProjectID = FS.FlowProjectID and FL.FlowFormName = FS.FlowFormName and FL.FlowDocumentID = FS.FlowDocumentID) = 0";
            // The "FS" argument is the alias that the subquery's FS.FlowProjectID, FS.FlowFormName
            // and FS.FlowDocumentID refer to.
            var workflows = rpt.GetAll("", sql, "", "FS", null).ResultList;
            // Grouping gives one key per project; the inner loop then takes that project's rows
            // from the full list.
            var grlist = workflows.GroupBy(g => g.FlowProjectID);
            foreach (var p in grlist)
            {
                foreach (var l in workflows.Where(w => w.FlowProjectID.Equals(p.Key)))
                {
                    // The project is loaded for each row, since a reminder fills its step's texts in
                    // place; the workflow steps are matched by FlowItemName.
                    var project = Tools.GetProjectID(p.Key, false, 0, con);
                    // The step definition is matched by FieldName; a row whose item is no longer
                    // in the project's workflow is skipped.
                    var flow = project.Detail.WorkFlow.FirstOrDefault(f => f.FieldName.Equals(l.FlowItemName));
                    if (flow == null) continue;
                    // FieldFontSize serves as the reminder delay in minutes, and zero or less
                    // turns reminders off for that step.
                    if (flow.FieldFontSize <= 0) continue;
                    var minute = flow.FieldFontSize;
                    var repinfo = new Repository<OctopodInformation>(con);
                    // Takes the newest information row (highest InfoID) recorded for this workflow
                    // row; the next check treats InfoID above 0 as a row that exists.
                    var inf = repinfo.GetById("", "InfoProsesID=" + l.FlowID + " and InfoProsesType = 0 order by InfoID desc", 1).ResultT;
                    var infdate = l.FlowDateTime;
                    if (inf.InfoID > 0) infdate = inf.InfoDateTime;
                    // Due time is the last reminder's time, or the row's own time before any
                    // reminder, plus the delay. Example: row at 09:00, delay 60, no reminder gives
                    // 10:00; after a reminder at 10:05 the next is due at 11:05.
                    infdate = infdate.AddMinutes(minute);
                    if (DateTime.Now < infdate)
                    {
                        continue;
                    }
                    // Counts every reminder row written for this workflow row so far.
                    var sendcount = rpt.GetByInt("Select count(*) from OCTOPOD_INFORMATION WITH (NOLOCK) where InfoProsesID=" + l.FlowID + " and InfoProsesType = 0").ResultInt;
                    // FieldTextAlign caps the number of reminders: with 3, reminders go out at
                    // counts 0, 1 and 2, and at count 3 the step switches to adding users from the
                    // step's query.
                    if (flow.FieldTextAlign>sendcount) InfoSendEmail(project, flow, l);
                        else InfoAddCustomUser(project, flow, l,rpt);
                }
            }

        }

        /// <summary>
        /// Checks for and creates the table mapped from OctopodInformation under the name
        /// "TELLERA_OCTOPOD" on the given connection; it is static and called once per tick.
        /// </summary>
        public static void CheckInfoTable(string connection)
        {
            var info = new OctopodInformation();
            if (!DbTools.TableControl(info.GetType(), "TELLERA_OCTOPOD", connection))
                DbTools.TableCreate(info.GetType(), "TELLERA_OCTOPOD", "",connection);
        }

        /// <summary>
        /// Collects the users already assigned to pending a23/a24 rows of the same document and
        /// mails them one reminder built from the step's templates. It then records an information
        /// row, which sets the next due time and counts toward the reminder cap. The form named by
        /// the row must exist in the project, since its table name is read without a null check.
        /// </summary>
        public void InfoSendEmail(OctopusProject project, OctopusWorkFlow flow, OctopusWorkFlows l)
        {
            var rptwork = new Repository<OctopusWorkFlows>(con);
            var emails = "";
            var form = project.Detail.Forms.FirstOrDefault(p => p.Name.Equals(l.FlowFormName));
            var dtable = Tools.GetUserFormDataListDataTable(form.TableName, l.FlowDocumentID, "", 0, con);
            var detailtable = Tools.GetUserFormDetailList(form.TableName, l.FlowDocumentID.ToString(), false, 0, con);
            // The stored mail template is HTML-encoded, so it is decoded before placeholders are
            // filled into it.
            var emailbody=HttpUtility.HtmlDecode(flow.FieldEmail);

            // Any failure while filling templates is swallowed, so the mail still goes out with
            // whatever subject, body and link text was filled before the error.
            try
            {
                // FieldQuery2, FieldQuery3 and the body are filled by GetFlowQueryText with
                // selectors 2, 3 and 4; FieldQuery3 later becomes the subject. These writes change
                // the shared step object, which is why the caller reloads the project per row.
                flow.FieldQuery2 = FormServices.GetFlowQueryText(dtable, detailtable, flow, project.IntegrationDbName, con, 0, 2, "");
                flow.FieldQuery3 = FormServices.GetFlowQueryText(dtable, detailtable, flow, project.IntegrationDbName, con, 0, 3, "");
                emailbody = FormServices.GetFlowQueryText(dtable, detailtable, flow, project.IntegrationDbName, con, 0, 4, emailbody);
                // Every a5 step contributes its query's first result row as extra $P placeholders
                // for the link, subject and body.
                var workitems = project.Detail.WorkFlow.Where(w => w.FieldType.Equals("a5"));
                if (!string.IsNullOrEmpty(flow.FieldQuery) || !string.IsNullOrEmpty(flow.FieldQuery3) || !string.IsNullOrEmpty(emailbody)) //Mail Konu Parametre Kontrol
                {
                    foreach (var wi in workitems)
                    {
                        var workitemsdt = FormServices.GetFlowQueryTable(dtable, detailtable, wi, project.IntegrationDbName, con);
                        if (workitemsdt.Rows.Count > 0)
                        {
                            foreach (DataColumn myColumn in workitemsdt.Columns)
                            {
                                if (!string.IsNullOrEmpty(flow.FieldQuery))
                                {
                                    // "$PName$" is replaced before bare "$PName" so the closing
                                    // dollar is consumed. Example: with Total = 5, "$PTotal$"
                                    // becomes "5"; in the other order it would become "5$".
                                    flow.FieldQuery = flow.FieldQuery.Replace("$P" + myColumn.ColumnName + "$", workitemsdt.Rows[0][myColumn.ColumnName].ToString());
                                    flow.FieldQuery = flow.FieldQuery.Replace("$P" + myColumn.ColumnName, workitemsdt.Rows[0][myColumn.ColumnName].ToString());
                                }
                                if (!string.IsNullOrEmpty(flow.FieldQuery3))
                                {
                                    flow.FieldQuery3 = flow.FieldQuery3.Replace("$P" + myColumn.ColumnName + "$", workitemsdt.Rows[0][myColumn.ColumnName].ToString());
                                    flow.FieldQuery3 = flow.FieldQuery3.Replace("$P" + myColumn.ColumnName, workitemsdt.Rows[0][myColumn.ColumnName].ToString());
                                }
                                if (!string.IsNullOrEmpty(emailbody))
                                {
                                    emailbody = emailbody.Replace("$P" + myColumn.ColumnName + "$", workitemsdt.Rows[0][myColumn.ColumnName].ToString());
                                    emailbody = emailbody.Replace("$P" + myColumn.ColumnName, workitemsdt.Rows[0][myColumn.ColumnName].ToString());
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Mail Gönderimi bozulmasın
            }
            // Recipients are users on pending a23/a24 rows of this document that already have a
            // user; documents with any a25 row are left out. The project and form go in as
            // parameters, the document ID as a number.
            var flowconsub =
                "FlowProses in ('a23','a24') and FlowUserID > 0 and FlowState = 0 and FlowDocumentID = " + l.FlowDocumentID +
                " and FlowProjectID = @FlowProjectID and FlowFormName = @FlowFormName" +
                " and (select COUNT(*) from OCTOPOD_WORK_FLOWS FL WITH (NOLOCK) where FlowProses = 'a25' and FL.FlowProjectID = FS.FlowProjectID and FL.FlowFormName = FS.FlowFormName and FL.FlowDocumentID = FS.FlowDocumentID ) = 0";
            var flows = rptwork.GetAll("", flowconsub, "", "FS", new Dictionary<string, object> { { "@FlowProjectID", l.FlowProjectID }, { "@FlowFormName", l.FlowFormName } }).ResultList;
            foreach (var fl in flows)
            {
                var user = Tools.GetUserID(fl.FlowUserID, con);
                // Rows whose user lookup returns no valid UserID are skipped, and an address
                // already in the list is not added twice.
                if (user.UserID <= 0) continue;
                {
                    if (!emails.Contains(user.UserEmail)) emails += user.UserEmail + ";";
                }
            }
            // With no recipients nothing is sent and no information row is saved, so the same row
            // is tried again on the next tick.
            if (emails == "") return;
            // FieldQuery holds the link; plain text is used as it is, while text containing
            // "select" in any case is run as a query against the form data.
            var url = flow.FieldQuery;
            if (!string.IsNullOrEmpty(url))
            {
                if (flow.FieldQuery.ToLower().Contains("select"))
                {
                    var datax = new DataSet("filedataset");
                    datax.Tables.Add(dtable);
                    // The detail table is renamed before it joins the data set with the main form
                    // table, and the set is what SetStringDataQuery fills placeholders from.
                    detailtable.TableName = "OctopodTableDetail";
                    datax.Tables.Add(detailtable);
                    var urlparams = new Dictionary<string, object>();
                    url = MailService.SetStringDataQuery(url, datax, 0, project.IntegrationDbName, con, "", null, null, 0, urlparams);
                    var urlTable = Tools.GetDataTableData(url, project.IntegrationDbName, 0, con, urlparams);
                    // The last non-empty first-column value wins; e.g. rows "", "u1", "u2" give
                    // "u2". If every row is empty, url keeps the filled query text.
                    for (var i = 0; i < urlTable.Rows.Count; i++)
                    {
                        if (string.IsNullOrEmpty(urlTable.Rows[i][0].ToString())) continue;
                        url = urlTable.Rows[i][0].ToString();
                    }
                }
            }
            // With no subject template the fixed default subject is used.
            var subject = string.IsNullOrEmpty(flow.FieldQuery3) ? "Octopod Onay İsteği" : flow.FieldQuery3;
            MailService.MailGonderYeni(subject, emailbody, emails, project, l.FlowFormName, l.FlowDocumentID, flow.FieldVisible, url, flow.FieldTypeOption, project.IntegrationDbName, con, 0,true,0,flow.LinkText);
            var octinfo = new OctopodInformation()
            {
                InfoDateTime = DateTime.Now,
                InfoProsesID = l.FlowID,
                InfoProsesType = 0
            };
            // Saved only after a send; its time is the base for the next reminder and its count is
            // compared with FieldTextAlign.
            rptwork.Save(octinfo,true,true);
        }

        /// <summary>
        /// Runs the step's FieldFormat query, whose first column holds user IDs, and saves an
        /// "adduser" flow for each valid user. It then mails the users whose flow was saved.
        /// Nothing happens when FieldFormat is empty, and unlike InfoSendEmail no information row
        /// is written.
        /// </summary>
        public void InfoAddCustomUser(OctopusProject project, OctopusWorkFlow flow, OctopusWorkFlows l, Repository<OctopusWorkFlows> rpt)
        {
            var query = flow.FieldFormat;
            if (string.IsNullOrEmpty(query)) return;
            var form = project.Detail.Forms.FirstOrDefault(p => p.Name.Equals(l.FlowFormName));
            var dtable = Tools.GetUserFormDataListDataTable(form.TableName, l.FlowDocumentID, "", 0, con);
            var detailtable = Tools.GetUserFormDetailList(form.TableName, l.FlowDocumentID.ToString(), false, 0, con);
            var queryparams = new Dictionary<string, object>();
            // The query's placeholders are filled from the form data with no step object, and
            // their values are collected in queryparams for the report call.
            var querytext = FormServices.GetFlowQueryText(dtable, detailtable, null, project.IntegrationDbName,
                con, 0, 4, query, queryparams);
            var qdtable = ReportService.ReportResult(querytext, false, project.IntegrationDbName, con, 0, 1, queryparams).ResultTable;
            var emails = "";
            // The transaction is opened on the repository passed in from OnTimedEvent, so every
            // SaveFlow below, which receives that same repository, runs inside it.
            rpt.dbprovider.ConTranOpen();
            // This is the same text the candidate query in OnTimedEvent looks for in FlowItemText
            // when it leaves documents out.
            flow.FieldText = "Add Custom User";
            foreach (DataRow r in qdtable.Rows)
            {
                // The first column must convert to an integer; a non-numeric value throws out of
                // this method before the commit.
                var user = Tools.GetUserID(Convert.ToInt32(r[0].ToString()), con);
                if (user.UserID <= 0) continue;
                {
                    // A failed SaveFlow only leaves that user out of the mail; the loop goes on
                    // and the commit still runs.
                    if (Tools.SaveFlow(rpt, flow, user.UserID, project, l.FlowFormName, l.FlowDocumentID, "adduser", 0, "", l.FlowID,
                        project.IntegrationDbName, "", con, 0))
                    {
                        if (!emails.Contains(user.UserEmail)) emails += user.UserEmail + ";";
                    }
                    else continue;
                }
            }
            rpt.dbprovider.ConTranCommit();
            // Template filling repeats the same steps as InfoSendEmail, including swallowing
            // errors so the mail is still sent.
            var emailbody = HttpUtility.HtmlDecode(flow.FieldEmail);
            try
            {
                flow.FieldQuery2 = FormServices.GetFlowQueryText(dtable, detailtable, flow, project.IntegrationDbName, con, 0, 2, "");
                flow.FieldQuery3 = FormServices.GetFlowQueryText(dtable, detailtable, flow, project.IntegrationDbName, con, 0, 3, "");
                emailbody = FormServices.GetFlowQueryText(dtable, detailtable, flow, project.IntegrationDbName, con, 0, 4, emailbody);
                var workitems = project.Detail.WorkFlow.Where(w => w.FieldType.Equals("a5"));
                if (!string.IsNullOrEmpty(flow.FieldQuery) || !string.IsNullOrEmpty(flow.FieldQuery3) || !string.IsNullOrEmpty(emailbody)) //Mail Konu Parametre Kontrol
                {
                    foreach (var wi in workitems)
                    {
                        var workitemsdt = FormServices.GetFlowQueryTable(dtable, detailtable, wi, project.IntegrationDbName, con);
                        if (workitemsdt.Rows.Count > 0)
                        {
                            foreach (DataColumn myColumn in workitemsdt.Columns)
                            {
                                if (!string.IsNullOrEmpty(flow.FieldQuery))
                                {
                                    flow.FieldQuery = flow.FieldQuery.Replace("$P" + myColumn.ColumnName + "$", workitemsdt.Rows[0][myColumn.ColumnName].ToString());
                                    flow.FieldQuery = flow.FieldQuery.Replace("$P" + myColumn.ColumnName, workitemsdt.Rows[0][myColumn.ColumnName].ToString());
                                }
                                if (!string.IsNullOrEmpty(flow.FieldQuery3))
                                {
                                    flow.FieldQuery3 = flow.FieldQuery3.Replace("$P" + myColumn.ColumnName + "$", workitemsdt.Rows[0][myColumn.ColumnName].ToString());
                                    flow.FieldQuery3 = flow.FieldQuery3.Replace("$P" + myColumn.ColumnName, workitemsdt.Rows[0][myColumn.ColumnName].ToString());
                                }
                                if (!string.IsNullOrEmpty(emailbody))
                                {
                                    emailbody = emailbody.Replace("$P" + myColumn.ColumnName + "$", workitemsdt.Rows[0][myColumn.ColumnName].ToString());
                                    emailbody = emailbody.Replace("$P" + myColumn.ColumnName, workitemsdt.Rows[0][myColumn.ColumnName].ToString());
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //Mail Gönderimi bozulmasın
            }
            // A mail goes out only if at least one user's flow was saved.
            if (emails != "")
            {
                var url = flow.FieldQuery;
                if (!string.IsNullOrEmpty(url))
                {
                    if (flow.FieldQuery.ToLower().Contains("select"))
                    {
                        var datax = new DataSet("filedataset");
                        datax.Tables.Add(dtable);
                        detailtable.TableName = "OctopodTableDetail";
                        datax.Tables.Add(detailtable);
                        var urlparams = new Dictionary<string, object>();
                        url = MailService.SetStringDataQuery(url, datax, 0, project.IntegrationDbName, con, "", null, null, 0, urlparams);
                        var urlTable = Tools.GetDataTableData(url, project.IntegrationDbName, 0, con, urlparams);
                        for (var i = 0; i < urlTable.Rows.Count; i++)
                        {
                            if (string.IsNullOrEmpty(urlTable.Rows[i][0].ToString())) continue;
                            url = urlTable.Rows[i][0].ToString();
                        }
                    }
                }
                var subject = string.IsNullOrEmpty(flow.FieldQuery3) ? "Octopod Onay İsteği" : flow.FieldQuery3;
                MailService.MailGonderYeni(subject, emailbody, emails, project, l.FlowFormName, l.FlowDocumentID, flow.FieldVisible, url, flow.FieldTypeOption, project.IntegrationDbName, con, 0, true, 0, flow.LinkText);
            }
        }

        /// <summary>
        /// Loads assistants with State 1 whose StartDate and EndDate span now, limits each one to
        /// its WorkingInterval, and checks its optional WorkingCondition query. It then dispatches
        /// by AssistantType: 0 reads a mailbox, 1 mails one message per query row, 2 runs a query.
        /// Any other type does nothing, but its run time is still recorded.
        /// </summary>
        public void RunAssistant(string connection)
        {
            var rptAssistant = new Repository<OctopodAssistant>(connection);
            // The time is formatted as "yyyyMMdd HH:mm:ss" text and compared by SQL against the
            // date columns.
            var condition = "State = 1 and StartDate <= '" + DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + "' and EndDate >= '" + DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + "'";
            var assistants = rptAssistant.GetAll("", condition, "", "", null).ResultList;
            foreach (var assist in assistants)
            {
                if (AssistantList.ContainsKey(assist.AssistantID))
                {
                    var lasttime = AssistantList[assist.AssistantID];
                    // The first time an assistant is seen, its time is stored and it runs at once.
                    // After that it is skipped while the stored time plus WorkingInterval minutes
                    // is still ahead; for example, stored 10:00 with interval 30 skips until
                    // 10:30, when it runs and its time is stored again.
                    if (lasttime.AddMinutes(assist.WorkingInterval) > DateTime.Now)
                    {
                        continue;
                    }
                    // The time is stored before WorkingCondition is checked, so an assistant whose
                    // condition blocks it still waits a full interval before the next check.
                    AssistantList[assist.AssistantID] = DateTime.Now;
                }
                else
                {
                    AssistantList.Add(assist.AssistantID, DateTime.Now);
                }

                if (!string.IsNullOrEmpty(assist.WorkingCondition))
                {
                    var dtcheck = ReportService.ReportResult(assist.WorkingCondition, false, "", connection).ResultTable;
                    // Only a first cell of exactly "0" blocks the run; an empty result or any
                    // other value lets it run.
                    if (dtcheck.Rows.Count > 0 && dtcheck.Rows[0][0].ToString() == "0")
                    {
                        continue;
                    }
                }

                if (assist.AssistantType == 0) AssistantMailListening(assist, connection);
                else if (assist.AssistantType == 1)
                {
                    // For type 1 each row of SqlQuery2 produces one mail, with every template
                    // filled from that row's index in the data set.
                    var dt = ReportService.ReportResult(assist.SqlQuery2, false, "", connection).ResultTable;
                    var dSet = new DataSet("new");
                    var projectid = 0;
                    var formname = "";
                    var tableid = 0;
                    if (dt.Rows.Count > 0)
                    {
                        dSet.Tables.Add(dt);
                        for (var i = 0; i < dt.Rows.Count; i++)
                        {
                            // ProjectID, FormName and UserTableID are optional columns; without
                            // them the values stay 0 and "", and the mail log step is skipped for
                            // a ProjectID of 0.
                            if (dt.Columns.Contains("ProjectID")) projectid = Convert.ToInt32(dt.Rows[i]["ProjectID"]);
                            if (dt.Columns.Contains("FormName")) formname = dt.Rows[i]["FormName"].ToString();
                            if (dt.Columns.Contains("UserTableID")) tableid = Convert.ToInt32(dt.Rows[i]["UserTableID"]);
                            var subject = MailService.SetStringDataQuery(assist.MailSubject, dSet, 0, "", connection, "", null, null, i);
                            var mailto = MailService.SetStringDataQuery(assist.MailTo, dSet, 0, "", connection, "", null, null, i);
                            var mailcc = MailService.SetStringDataQuery(assist.MailCc, dSet, 0, "", connection, "", null, null, i);
                            var mailbcc = MailService.SetStringDataQuery(assist.MailBcc, dSet, 0, "", connection, "", null, null, i);
                            var mailcontent = MailService.SetStringDataQuery(assist.MailContent, dSet, 0, "", connection, "", null, null, i);
                            // No assistant is passed, so a failure here is only logged and no
                            // error mail is sent.
                            AssistantSendMail(null, subject, mailto, mailcc, mailbcc, mailcontent, "", dSet, connection, projectid, formname, tableid, i);
                        }
                    }

                }
                else if (assist.AssistantType == 2) AssistantRunQuery(assist, connection);
            }
        }

        /// <summary>
        /// Reads every message in the assistant's POP3 mailbox, from the highest index down. Each
        /// message becomes a new row in the assistant's form table, with its attachments, and
        /// optionally starts a flow and runs form actions. A stored message is marked for deletion,
        /// and POP3 applies the deletions when the session ends with Disconnect.
        /// </summary>
        public void AssistantMailListening(OctopodAssistant assistant, string connection)
        {
            var rptform = new Repository<OctopusWorkFlows>(connection);
            try
            {
                using (var client = new Pop3Client())
                {
                    client.Connect(assistant.MailHost, assistant.MailPort, assistant.MailSsl);
                    client.Authenticate(assistant.MailAddress, assistant.MailPassword);
                    var messageCount = client.GetMessageCount();
                    for (var i = messageCount; i >= 1; i--)
                    {
                        var message = client.GetMessage(i);
                        if (message == null) continue;
                        // Delivery-failure messages from a mailer daemon, in either of these two
                        // spellings, are deleted without being stored.
                        if (message.Headers.From.Address.Contains("MAILER-DAEMON") || message.Headers.From.Address.Contains("Mailer-Daemon"))
                        {
                            client.DeleteMessage(i);
                            continue;
                        }
                        
                        var subject = message.Headers.Subject;
                        var tos = "";
                        var ccs = "";
                        var bccs = "";
                        var mailfrom = message.Headers.From.Address;
                        var htmldata = MailGetHtml(message);
                        foreach (RfcMailAddress to in message.Headers.To)
                        {
                            tos = tos + to.Address + ";";
                        }
                        // The trailing separator is removed, e.g. "a@x;b@y;" becomes "a@x;b@y";
                        // the Cc and Bcc lists are built the same way.
                        if (!string.IsNullOrEmpty(tos)) tos = tos.Remove(tos.Length - 1, 1);
                        foreach (RfcMailAddress cc in message.Headers.Cc)
                        {
                            ccs = ccs + cc.Address + ";";
                        }
                        if (!string.IsNullOrEmpty(ccs)) ccs = ccs.Remove(ccs.Length - 1, 1);
                        foreach (RfcMailAddress bcc in message.Headers.Bcc)
                        {
                            bccs = bccs + bcc.Address + ";";
                        }
                        if (!string.IsNullOrEmpty(bccs)) bccs = bccs.Remove(bccs.Length - 1, 1);


                        // The project is loaded again for every message.
                        var project = Tools.GetProjectID(assistant.ProjectID, false, 0, connection);

                        var form = project.Detail.Forms.FirstOrDefault(p => p.Name.Equals(assistant.FormName));
                        // One transaction covers the insert, the attachment rows and the start
                        // flow for a single message. The rollback below undoes all of them
                        // together. It is opened only once the form is found.
                        if (form != null)
                        {
                            rptform.dbprovider.ConTranOpen();
                            // The form type ID is looked up by project and form name and stored on
                            // the form object, which the insert, the attachment rows and the form
                            // actions all read.
                            form.FormFormType = rptform.GetByInt("select FormTypeID from OCTOPOD_FORM_TYPES WITH (NOLOCK) where ProjectID = " + project.ProjectID + " and FormName = '" + form.Name + "'", false).ResultInt;
                            // The assistant's MailSubject, MailFrom, MailTo, MailCc, MailBcc and
                            // MailContent hold column names of the form table, not values. Each
                            // non-empty name adds a column here and a value in the same order
                            // below. Example: subject column "Subj" and empty others gives
                            // (...,FormTypeID,Subj) VALUES (...,'type','text').
                            var query = "INSERT INTO " + form.TableName + "(CreateDate,CreateUser,UpdateDate,UpdateUser,IntegrationID,ProjectID,FormTypeID,";
                            if (!string.IsNullOrEmpty(assistant.MailSubject)) query = query + assistant.MailSubject + ",";
                            if (!string.IsNullOrEmpty(assistant.MailFrom)) query = query + assistant.MailFrom + ",";
                            if (!string.IsNullOrEmpty(assistant.MailTo)) query = query + assistant.MailTo + ",";
                            if (!string.IsNullOrEmpty(assistant.MailCc)) query = query + assistant.MailCc + ",";
                            if (!string.IsNullOrEmpty(assistant.MailBcc)) query = query + assistant.MailBcc + ",";
                            if (!string.IsNullOrEmpty(assistant.MailContent)) query = query + assistant.MailContent + ",";
                            query = query.Remove(query.Length - 1, 1);
                            query = query + ") VALUES (";
                            query = query + "'" + DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + "',";
                            // CreateUser and UpdateUser are set to 1 and IntegrationID to 0 for
                            // every stored message.
                            query = query + "'1',";
                            query = query + "'" + DateTime.Now.ToString("yyyyMMdd HH:mm:ss") + "',";
                            query = query + "'1',";
                            query = query + "'0',";
                            query = query + "'" + project.ProjectID + "',";
                            query = query + "'" + form.FormFormType + "',";
                            // Each value goes through SqlText, which doubles single quotes; the
                            // content column gets the HTML body from MailGetHtml, not the raw
                            // message.
                            if (!string.IsNullOrEmpty(assistant.MailSubject)) query = query + "'" + SqlText(subject) + "',";
                            if (!string.IsNullOrEmpty(assistant.MailFrom)) query = query + "'" + SqlText(mailfrom) + "',";
                            if (!string.IsNullOrEmpty(assistant.MailTo)) query = query + "'" + SqlText(tos) + "',";
                            if (!string.IsNullOrEmpty(assistant.MailCc)) query = query + "'" + SqlText(ccs) + "',";
                            if (!string.IsNullOrEmpty(assistant.MailBcc)) query = query + "'" + SqlText(bccs) + "',";
                            if (!string.IsNullOrEmpty(assistant.MailContent)) query = query + "'" + SqlText(htmldata) + "',";
                            // SELECT SCOPE_IDENTITY() is appended so that Save's ResultInt gives
                            // the new row's ID, which serves below as the record ID.
                            query = query.Remove(query.Length - 1, 1) + ") SELECT SCOPE_IDENTITY()";
                            var result = rptform.Save(query, false);
                            if (!result.HasError)
                            {
                                // A single-part message passes its whole part to AssistantAddFile;
                                // a multipart one passes only the direct children marked as
                                // attachments.
                                if (message.MessagePart.MessageParts == null)
                                {
                                    if (message.MessagePart != null) AssistantAddFile(assistant, message.MessagePart, project, form, result.ResultInt,rptform);
                                }
                                else
                                {
                                    foreach (var m in message.MessagePart.MessageParts)
                                    {
                                        if (m.IsAttachment)
                                        {
                                            AssistantAddFile(assistant, m, project, form, result.ResultInt,rptform);
                                        }
                                    }
                                }

                                OctopusWorkFlow startflow = null;
                                if (project.Detail.WorkFlow != null)
                                {
                                    // A flow starts only if the project has an a6 step for this
                                    // form with FieldOnlyForm set; the first a1 step is then saved
                                    // for user 1 with "done".
                                    startflow = project.Detail.WorkFlow.FirstOrDefault(p => p.FieldType.Equals("a6") && p.FieldTypeOption.Equals(form.Name) && p.FieldOnlyForm.Equals(true));
                                }
                                if (startflow != null)
                                {
                                    var workflow = project.Detail.WorkFlow.FirstOrDefault(p => p.FieldType.Equals("a1"));
                                    // If starting the flow fails, everything for this message is
                                    // rolled back. The method then returns, so this and the
                                    // remaining messages wait for the next run.
                                    if (!Tools.SaveFlow(rptform, workflow, 1, project, form.Name, result.ResultInt, "done", 1,
                                        "", 0, project.IntegrationDbName, "", connection, 1))
                                    {
                                        Tools.LogYazJob("Error occurred while starting process.",connection);
                                        rptform.dbprovider.ConTranRollBack();
                                        return;
                                    }
                                }
                                // The commit comes after the start flow, so a record is never kept
                                // without its flow start. The message is marked for deletion only
                                // after the commit; one whose save failed stays in the mailbox and
                                // is read again on the next run.
                                rptform.dbprovider.ConTranCommit();
                                client.DeleteMessage(i);
                                // The dictionary mirrors the inserted columns except the content
                                // column, and RunFormActions uses it to fill action queries and
                                // conditions.
                                if (assistant.SaveAfterRunAction)
                                {
                                    // The keys are the column names configured on the assistant;
                                    // an empty name is left out, as in the insert above. Two equal
                                    // names make Add throw; that is caught below and reported by
                                    // mail.
                                    var dic = new Dictionary<string, string>
                                    {
                                       {"CreateDate",DateTime.Now.ToString()},
                                        {"CreateUser","1"},
                                        {"UpdateDate",DateTime.Now.ToString()},
                                         {"UpdateUser","1"},
                                        {"IntegrationID","0"},
                                        {"ProjectID",project.ProjectID.ToString()},
                                        {"FormTypeID",form.FormFormType.ToString()}
                                    };
                                    if (!string.IsNullOrEmpty(assistant.MailSubject)) dic.Add(assistant.MailSubject, subject);
                                    if (!string.IsNullOrEmpty(assistant.MailFrom)) dic.Add(assistant.MailFrom, mailfrom);
                                    if (!string.IsNullOrEmpty(assistant.MailTo)) dic.Add(assistant.MailTo, tos);
                                    if (!string.IsNullOrEmpty(assistant.MailCc)) dic.Add(assistant.MailCc, ccs);
                                    if (!string.IsNullOrEmpty(assistant.MailBcc)) dic.Add(assistant.MailBcc, bccs);
                                    RunFormActions(assistant, project, form, result.ResultInt.ToString(), dic, connection);
                                }
                            }
                            else
                            {
                                // A failed insert undoes the transaction and is logged; the
                                // message stays in the mailbox for the next run.
                                rptform.dbprovider.ConTranRollBack();
                                Tools.LogYazJob(result.Error, connection);
                            }
                        }
                    }
                    client.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed connect or login, rolls back the open work and
                // mails the error to ErrorEmail. The error is also logged, and the remaining
                // messages are left for the next run.
                rptform.dbprovider.ConTranRollBack();
                var errorContent = GetErrorContent(assistant, ex.Message);
                AssistantSendMail(assistant, "Octopod Assistant Error", assistant.ErrorEmail, "", "", errorContent, "", null, connection);
                Tools.LogYazJob(ex.Message, connection);
            }
        }

        /// <summary>
        /// Sends one HTML mail through the SMTP settings in app settings. The body is a template
        /// file with data placeholders filled for rowindex and $POctopodContent$ replaced by
        /// content, or content alone when the file is missing. When projectid is above 0 a success
        /// log is added unless one already exists for recordid.
        /// </summary>
        private void AssistantSendMail(OctopodAssistant assistant, string subject, string to, string cc, string bcc, string content, string htmlfile, DataSet data, string connection, int projectid = 0, string formname = "", int recordid = 0, int rowindex = 0)

        {
            try
            {
                var smtpClient = new SmtpClient();
                var mailMessage = new MailMessage();
                var smtpServer = ConfigurationManager.AppSettings["MailHost"];
                var eMailAddress = ConfigurationManager.AppSettings["Mail"];
                var ePassword = ConfigurationManager.AppSettings["MailPasWord"];
                // SSL defaults to "0" and the port to 587; a non-numeric port throws and is
                // handled by the catch below.
                var sslTls = ConfigurationManager.AppSettings["MailSsl"] ?? "0";
                var mailport = ConfigurationManager.AppSettings["MailPort"] ?? "587";
                var dispname = ConfigurationManager.AppSettings["MailDisplayName"] ?? "";
                var username = ConfigurationManager.AppSettings["MailUserName"] ?? "";
                // Without a separate MailUserName the sender address is also the login name.
                if (string.IsNullOrEmpty(username)) username = eMailAddress;
                smtpClient.Host = smtpServer;
                smtpClient.Port = Convert.ToInt32(mailport);
                smtpClient.EnableSsl = false;
                smtpClient.UseDefaultCredentials = false;
                if (sslTls == "1") smtpClient.EnableSsl = true;
                smtpClient.Credentials = new NetworkCredential(username, ePassword);
                mailMessage.From = new MailAddress(eMailAddress, dispname);
                mailMessage.IsBodyHtml = true;
                mailMessage.Subject = subject;
                var path = ConfigurationManager.AppSettings["ClientPath"];
                var url = path + "\\Uploads\\Email\\octopod.html";
                // htmlfile picks another template in the same Uploads\Email folder; an empty name
                // keeps the default.
                if (!string.IsNullOrEmpty(htmlfile)) url = path + "\\Uploads\\Email\\" + htmlfile;
                if (File.Exists(url))
                {
                    using (var sr = File.OpenText(url))
                    {
                        var s = sr.ReadToEnd();
                        // Data placeholders are filled with the "tr-TR" culture before the content
                        // is put in, so any placeholders inside content itself are not filled.
                        s= MailService.SetStringDataQuery(s, data, 0, "", connection,"tr-TR", null, null, rowindex);
                        s = s.Replace("$POctopodContent$", content);
                        mailMessage.Body = s;
                    }
                }
                else
                {
                    mailMessage.Body = content;
                }
                // Each list is split on ';' and empty pieces are dropped, so trailing or doubled
                // separators are harmless.
                foreach (var t in to.Split(';'))
                {
                    if (string.IsNullOrEmpty(t)) continue;
                    mailMessage.To.Add(t);
                }
                foreach (var t in cc.Split(';'))
                {
                    if (string.IsNullOrEmpty(t)) continue;
                    mailMessage.CC.Add(t);
                }
                foreach (var t in bcc.Split(';'))
                {
                    if (string.IsNullOrEmpty(t)) continue;
                    mailMessage.Bcc.Add(t);
                }
                // With no To address nothing is sent, yet the log step below still runs when
                // projectid is above 0.
                if (mailMessage.To.Count != 0) smtpClient.Send(mailMessage);
                if (projectid > 0)
                {
                    var logs = new List<OctopusMailLogs>();
                    var middlelog = MailService.GetMailLogs(projectid, formname, recordid, connection, 1);
                    var middlelogitem = middlelog.FirstOrDefault(p => p.DetailID.Equals(recordid) && p.Result.Equals(true));
                    // An existing successful log for this record stops a second entry; SaveLog is
                    // then called with an empty list.
                    if (middlelogitem == null)
                    {
                        logs.Add(new OctopusMailLogs() { CreateDate = DateTime.Now, MasterID = recordid, DetailID = recordid, Result = true, Error = "", FormName = formname, ProjectID = projectid, Mails = to });
                    }
                    MailService.SaveLog(logs, connection, 1);
                }
            }
            catch (Exception ex)
            {
                // The error-subject check stops an error mail that itself fails from recursing;
                // with no assistant, as for type 1 mails, the failure is only logged.
                if (assistant != null && subject != "Octopod Assistant Error")
                {
                    var errorContent = GetErrorContent(assistant, ex.Message);
                    AssistantSendMail(assistant, "Octopod Assistant Error", assistant.ErrorEmail, "", "", errorContent, "", null, connection);
                }
                Tools.LogYazJob(ex.Message, connection);
            }
        }

        /// <summary>
        /// Runs SqlQuery3 and discards its result; only an exception thrown by ReportResult is
        /// mailed and logged.
        /// </summary>
        private void AssistantRunQuery(OctopodAssistant assistant, string connection)
        {
            try
            {
                ReportService.ReportResult(assistant.SqlQuery3, false, "", connection);
            }
            catch (Exception ex)
            {
                var errorContent = GetErrorContent(assistant, ex.Message);
                AssistantSendMail(assistant, "Octopod Assistant Error", assistant.ErrorEmail, "", "", errorContent, "", null, connection);
                Tools.LogYazJob(ex.Message, connection);
            }
        }

        /// <summary>
        /// Returns the HTML-encoded body of the message's first HTML part, with inline cid: images
        /// pointed at URLs under ClientHost. Those URLs carry a [#OCTOPODID#] marker that
        /// AssistantAddFile replaces once the record ID is known. Any failure returns "": no HTML
        /// part, a missing "&lt;body" or "&lt;/body&gt;", or a cid value not in double quotes.
        /// </summary>
        private static string MailGetHtml(OpenPop.Mime.Message mail)
        {
            try
            {
                var htmlPart = mail.FindFirstHtmlVersion();
                var html = htmlPart.GetBodyAsText();    
                var splitter = new[] { "<img", "src=" };
                // Splitting on "<img" and "src=" makes a piece that follows src= start with the
                // opening quote of the attribute value.
                var elements = html.Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                var url = ConfigurationManager.AppSettings["ClientHost"];
                foreach (var element in elements)
                {
                    if (element.Contains("cid:"))
                    {
                        // Example: "\"cid:logo.png@part1\">..." drops the quote, cuts at the next
                        // double quote to give "cid:logo.png@part1", and splitting on ':' and '@'
                        // yields "logo.png" as the second piece.
                        var unquoted = element.Substring(1, element.Length - 1);
                        var index = unquoted.IndexOf("\"", StringComparison.Ordinal);
                        var cidReference = unquoted.Substring(0, index);
                        var keys = new[] { ":", "@" };
                        var ekeys = cidReference.Split(keys, StringSplitOptions.RemoveEmptyEntries);
                        var imgname = ekeys[1];
                        var imagepath = url + "/Uploads/MailService/[#OCTOPODID#]/" + imgname;
                        // Every occurrence of the cid reference is replaced by ClientHost +
                        // "/Uploads/MailService/[#OCTOPODID#]/logo.png".
                        html = html.Replace(cidReference, imagepath);
                    }
                }


                var bodyStart =  html.IndexOf("<body");
                var bodyEnd = html.IndexOf("</body>");
                var bodyLength = bodyEnd - bodyStart;
                // The slice starts at "<body" and stops before "</body>", so the opening body tag
                // is kept and the closing one is dropped.
                var body = html.Substring(bodyStart, bodyLength);
                return WebUtility.HtmlEncode(body);
            }
            catch (Exception)
            {
                return "";
            }
        }
   

        /// <summary>
        /// Builds ClientPath\Uploads\MailService\customerid\projectid\formname\id and creates any
        /// missing folders; AssistantAddFile's URL path uses the same segments, so saved images
        /// match the links written into the body.
        /// </summary>
        public static string GetPathFile(int customerid, int projectid, string formname, int id)
        {
            var path = ConfigurationManager.AppSettings["ClientPath"];
            var octopodpath = path + "\\Uploads\\MailService\\" + customerid + "\\" + projectid + "\\" + formname + "\\" + id;
            if (!Directory.Exists(octopodpath)) Directory.CreateDirectory(octopodpath);
            return octopodpath;
        }


        /// <summary>
        /// Three plain-text lines joined with Environment.NewLine: assistant ID, assistant name and
        /// the error message.
        /// </summary>
        public static string GetErrorContent(OctopodAssistant assistant, string error)
        {
            var content = "Assistan ID   :" + assistant.AssistantID + Environment.NewLine;
            content += "Assistan Name :" + assistant.AssistantName + Environment.NewLine;
            content += "Error Message :" + error + Environment.NewLine;
            return content;
        }


        #region AssistantRunActions

        /// <summary>
        /// Runs the project's actions with Action "7" or "13" that belong to this form and have
        /// ActionState 0, each gated by ActionRunControl against formdata. ActionType "40" saves
        /// the record through the integration, "13" sends its mail once per record, and other types
        /// are ignored. An exception stops the remaining actions and is mailed and logged.
        /// </summary>
        private void RunFormActions(OctopodAssistant assistant, OctopusProject proje, OctopusForms form, string recordid, Dictionary<string, string> formdata, string connection)
        {
            try
            {
                var actions = proje.Detail.Actions.Where(p =>
                    (p.Action.Equals("7") || p.Action.Equals("13")) && p.FormID.Equals(form.Name) && p.ActionState.Equals(0));
                foreach (var action in actions)
                {
                    if (!Tools.ActionRunControl(proje.ProjectID, form.Name, action.ActionConditionalRun, formdata, 1,
                        proje.IntegrationDbName, connection)) continue;

                    switch (action.ActionType)
                    {
                        case "40":
                            var result = false;
                            // An empty ActionQuery lets the integration save run unconditionally.
                            if (string.IsNullOrEmpty(action.ActionQuery))
                            {
                                result = true;
                            }
                            else
                            {
                                var queryparams = new Dictionary<string, object>();
                                var query = MailService.SetStringDataQuery(action.ActionQuery, new DataSet("new"), 1,
                                    proje.IntegrationDbName, connection,"", formdata, null, 0, queryparams);
                                var dt = ReportService.GetQueryDataDataTable(0, "", query, null, false, 1,
                                    proje.IntegrationDbName, connection, queryparams);
                                if (dt.ResultTable.Rows.Count > 0)
                                {
                                    // The save runs when the first cell is anything but "0"; an
                                    // empty result blocks it.
                                    if (dt.ResultTable.Rows[0][0].ToString() != "0") result = true;
                                }
                            }

                            if (result)
                            {
                                var rec = Tools.IntegrationSave(proje, form.TableName, form.Name, recordid, 1, null,
                                    connection, form.FormReportQuery, proje.IntegrationDbName, "");
                                // A failed integration save is only logged, and later actions
                                // still run.
                                if (rec.HasError)
                                {
                                    Tools.LogYazJob(rec.Error, connection);
                                }
                            }
                            break;
                        case "13":
                            
                                var logs = new List<OctopusMailLogs>();
                                var middlelog = MailService.GetMailLogs(proje.ProjectID, form.Name, Convert.ToInt32(recordid), connection, 1);
                                // A successful log for this record stops the mail from being sent
                                // twice; otherwise the send result, success or not, is logged.
                                var middlelogitem = middlelog.FirstOrDefault(p => p.DetailID.Equals(Convert.ToInt32(recordid)) && p.Result.Equals(true));
                                if (middlelogitem == null)
                                {
                                    var mailResult = MailService.SendEmail(action.ActionID, Convert.ToInt32(recordid), proje.ProjectID,
                                                form.Name, null, "", 1, proje.IntegrationDbName, "", formdata, connection,
                                                Convert.ToInt32(recordid), false, "", action.ActionOpeningSave);
                                    logs.Add(new OctopusMailLogs() { CreateDate = DateTime.Now, MasterID = Convert.ToInt32(recordid), DetailID = Convert.ToInt32(recordid), Result = mailResult.Result, Error = mailResult.Error, FormName = form.Name, ProjectID = proje.ProjectID, Mails = mailResult.Value.ToString() });
                                }
                                MailService.SaveLog(logs, connection, 1);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                var errorContent = GetErrorContent(assistant, ex.Message);
                AssistantSendMail(assistant, "Octopod Assistant Error", assistant.ErrorEmail, "", "", errorContent, "", null, connection);
                Tools.LogYazJob(ex.Message, connection);
            }
        }
        
        #endregion

        /// <summary>
        /// Derives a customer connection string from the main connection's server, the database
        /// "TELLERA_OCTOPOD_" plus CustomerConnectUrl, e.g. "42" gives TELLERA_OCTOPOD_42. It uses
        /// the ReportBuilder credentials when they are set, otherwise the customer's own. An empty
        /// CustomerConnectUrl, or a main connection string that cannot be parsed, returns the main
        /// connection unchanged.
        /// </summary>
        private string GetCustomerConnectionString(OctopusCustomers customer)
        {
            var connStr = ConfigurationManager.AppSettings["connection"];
            var cname = ConfigurationManager.AppSettings["ReportBuilderName"] ?? "";
            var cpsw = ConfigurationManager.AppSettings["ReportBuilderPsw"] ?? "";
            try
            {
                if (!string.IsNullOrEmpty(customer.CustomerConnectUrl))
                {
                    var dbfirm = new SqlConnectionStringBuilder(connStr);
                    var cdb = "TELLERA_OCTOPOD_" + customer.CustomerConnectUrl;
                    var uid = cname != "" ? cname : customer.CustomerSqlUserName;
                    var pwd = cpsw != "" ? cpsw : customer.CustomerSqlUserPsw;
                    // pooling=false makes each connection on this string open its own physical
                    // connection.
                    connStr = "data source=" + dbfirm.DataSource + ";database=" + cdb + ";uid=" + uid + ";password=" + pwd + ";Connect Timeout=100000;pooling=false";
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return connStr;
        }



        /// <summary>
        /// Stores one message part as an upload row through the caller's repository, so it belongs
        /// to the caller's open transaction. It then writes the file to disk and replaces
        /// [#OCTOPODID#] in the record's content column with the record's folder path. Disk errors
        /// are ignored, so a record can have the upload row without the file.
        /// </summary>
        private void AssistantAddFile(OctopodAssistant assistant, OpenPop.Mime.MessagePart m, OctopusProject project, OctopusForms form, int recordid,Repository<OctopusWorkFlows> rpt)
        {
            var file = new UploadFileList()
            {
                FormName = form.Name,
                ProjectID = project.ProjectID,
                TableID = recordid,
                FormTypeID = form.FormFormType,
                FileContent = m.Body,
                FileName = m.FileName,
                FileType = m.ContentType.Name
            };
            rpt.Save(file,false);
            try
            {
                // form.FormID goes into the customerid slot, and the path below uses it in the
                // same place.
                var dir = GetPathFile(form.FormID, project.ProjectID, form.Name, recordid);
                var fi = new FileInfo(Path.Combine(dir, m.FileName));
                var basedir = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                // The file is written only when its full path stays inside dir; a FileName that
                // resolves elsewhere, e.g. through ".." segments, is not written.
                if (fi.FullName.StartsWith(basedir, StringComparison.OrdinalIgnoreCase)) m.Save(fi);
            }
            catch (Exception)
            {
            }

            // The path matches the folders under Uploads/MailService; the update runs once per
            // attachment, and after the first call the marker is gone, so later calls change
            // nothing.
            var path = form.FormID + "/" + project.ProjectID + "/" + form.Name + "/" + recordid;
            rpt.Update("update " + form.TableName + " set " + assistant.MailContent + " = REPLACE(" + assistant.MailContent + ",'[#OCTOPODID#]','" + path + "') where UserTableID =" + recordid, false);

        }

        /// <summary>
        /// Null becomes "" and each single quote is doubled, e.g. "O'Neil" becomes "O''Neil", so
        /// the value can sit inside a quoted SQL literal.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

    }

}
