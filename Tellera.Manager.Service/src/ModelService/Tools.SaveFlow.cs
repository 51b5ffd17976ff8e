/*
 * Records a workflow step for a form record and walks the designer's workflow graph from that
 * step, saving one OctopusWorkFlows row for each node it reaches. SaveFlow saves the row for the
 * node it is given, then switches on the node's FieldType. Most types look up the first connection
 * whose Source is the node's name and call SaveFlow again for the target node, passing the new
 * row's ResultInt as flowid. Some types first evaluate conditions, run an integration or send
 * mail. The "a23" and "a24" types save one "adduser" row per recipient and stop there until they
 * are called again with another state. Any failure deep in the recursion returns false all the way
 * up, and thrown exceptions are logged through LogYaz.
 */
using TELLERA.Repository.Classes;
using Tellera.Manager.Service.Models.Designer;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace Tellera.Manager.Service.ModelService
{
    public partial class Tools
    {
        /// <summary>
        /// Returns true when the node's row and every row reached from it were saved, and false as
        /// soon as any save, integration or nested call fails. Rows saved before a failure are not
        /// removed here. The state argument selects the branch for "a7", "a23" and "a24": null
        /// means a first visit, "done" lets "a7" continue, and "adduser" marks a per-recipient row
        /// that must not continue the flow. Every nested call passes flowstate 1, except the
        /// "adduser" calls, which pass 0.
        /// </summary>
        public static bool SaveFlow(Repository<OctopusWorkFlows> rpt, OctopusWorkFlow firstflow, int userid, OctopusProject project, string formname, int masterid, string state, int flowstate, string description, int flowid, string entdb, string lang, string connection, int useridlog, bool update = false, int updatestate = 0, string taskformname = "", string andor = "")
        {
            // Any exception from data loading, user-ID parsing (Convert.ToInt32 on a non-numeric
            // value) or a missing form is caught at the bottom of the method, logged with userid,
            // and turned into false.
            try
            {
                // Holds the target node of the outgoing connection. It is shared by every branch
                // of the switch and stays null when the node has no connection or the connection's
                // Target names no node.
                OctopusWorkFlow flow = null;
                if (update)
                {
                    // In update mode nothing new is inserted and no graph walk happens here.
                    // UpdateFlow receives updatestate in place of flowstate and flowid, and it
                    // ignores state, taskformname and andor.
                    return UpdateFlow(rpt, firstflow.FieldType, userid, project, formname, masterid, updatestate, description, flowid, entdb, lang, connection, useridlog);
                }
                else
                {
                    // For "a23" and "a24" on a first visit (state null), the node's own row is
                    // forced to state 0 whatever flowstate the caller passed. The "adduser" and
                    // continuation calls keep their given flowstate.
                    if ((firstflow.FieldType == "a23" || firstflow.FieldType == "a24") && state == null) flowstate = 0;
                    // The same timestamp is used for both start and end, so a freshly inserted row
                    // has no duration.
                    var flowdate = DateTime.Now;
                    var octFlow = new OctopusWorkFlows
                    {
                        FlowDateTime = flowdate,
                        FlowEndDateTime = flowdate,
                        FlowUserID = userid,
                        FlowProjectID = project.ProjectID,
                        FlowState = flowstate,
                        FlowFormName = formname,
                        FlowDocumentID = masterid,
                        FlowProses = firstflow.FieldType,
                        FlowItemName = firstflow.FieldName,
                        FlowDescription = description,
                        FlowTaskFormName = taskformname,
                        FlowItemText = firstflow.FieldText,
                        FlowItemAndor = andor
                    };
                    // The saved row's ResultInt acts as its identity from here on. A value of 0 is
                    // treated as a failed insert, and no further nodes are visited.
                    var flid = rpt.Save(octFlow, false, true, "");
                    if (flid.ResultInt == 0) return false;
                    // This can be null when the project has no form with this name. Branches that
                    // read form.TableName then throw, and the outer catch returns false.
                    var form = project.Detail.Forms.FirstOrDefault(w => w.Name == formname);
                    OctopusWorkFlowConnection flowcon;
                    // app.post child -> app.post child * eğer app post gerekli ise
                    // app.post child -> app.get child onay işlemi verilmiş ise
                    // app.get child * normal veri kayıt olayı
                    switch (firstflow.FieldType)
                    {
                        // Follows the connection with the same userid, and passes the incoming
                        // state through unchanged.
                        case "a1":
                            // app.post child -> app.get child onay işlemi verilmiş ise
                            flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(w => w.Source == firstflow.FieldName);
                            if (flowcon != null) flow = project.Detail.WorkFlow.FirstOrDefault(w => w.FieldName == flowcon.Target);

                            if (flow != null)
                                if (!SaveFlow(rpt, flow, userid, project, formname, masterid, state, 1, "", flid.ResultInt, entdb,
                                    lang, connection, useridlog))
                                    return false;

                            break;
                        case "a7":
                            // An "a7" node only continues when called with state "done". Otherwise
                            // its row is saved and the walk stops at this node.
                            if (state == "done")
                            {
                                flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(w => w.Source == firstflow.FieldName);
                                if (flowcon != null) flow = project.Detail.WorkFlow.FirstOrDefault(w => w.FieldName == flowcon.Target);

                                if (flow != null)
                                    if (!SaveFlow(rpt, flow, 0, project, formname, masterid, null, 1, "", flid.ResultInt, entdb,
                                        lang, connection, useridlog))
                                        return false;
                            }

                            break;
                        // Evaluates the node's Detail conditions against the current record. Each
                        // group of details sharing an ItemID becomes one condition, and the first
                        // group that evaluates to 1 sends the flow on and ends the method.
                        case "a4":
                            // app.post child * eğer app post gerekli ise
                            // app.post child -> app.get child onay işlemi verilmiş ise

                            var formdata = GetUserFormDataListDataTable(form.TableName, masterid, "", userid,
                                connection);
                            // formdata holds the record's main row and detaildata its detail rows.
                            // FormServices.GetFlowQueryTable and GetFlowQueryText read their
                            // values the same way in the later branches.
                            var detaildata = GetUserFormDetailList(form.TableName, masterid.ToString(), false, userid, connection);
                            // formdan gelen posttaki verileri alıyoruz

                            var grdet = firstflow.Detail.GroupBy(g => g.ItemID);

                            foreach (var d in grdet)
                            {
                                // Builds a C#-like snippet, for example a value of 5 with
                                // condition ">" and criterion "3" gives "if ( 5 > 3  ) return 1;
                                // else return 0;". Several details in a group are chained through
                                // their ItemAndor text.
                                var flowcondition = "if ( ";
                                foreach (var f in firstflow.Detail.Where(w => w.ItemID == d.Key))
                                {
                                    var item = project.Detail.Items.FirstOrDefault(w =>
                                        w.FieldName == f.ItemID && w.FormID == formname);

                                    var detval = FormServices.GetFlowTableValue(project, formdata, detaildata, f, item, entdb,
                                        connection, useridlog);

                                    if (item != null)
                                    {
                                        // FieldType 4 values become the literals true/false.
                                        // FieldType 2 values are escaped and wrapped in single
                                        // quotes so that they form a string literal.
                                        if (item.FieldType == 4) detval = detval == "True" ? "true" : "false";
                                        else if (item.FieldType == 2) detval = "'" + EscapeConditionText(detval) + "'";
                                    }

                                    flowcondition = flowcondition + detval + " " + f.ItemCondition + " " + f.ItemCriter + " " +
                                                    f.ItemAndor + " ";
                                    if (item != null)
                                    {
                                        if (item.FieldType == 2)
                                            flowcondition = Regex.Replace(flowcondition, "'", "\"");
                                    }
                                }

                                flowcondition += ") ";
                                flowcondition +=
                                    " return 1;";
                                flowcondition +=
                                    " else return 0;";

                                // GetIfStateValueFlow evaluates the snippet. Only a result of
                                // exactly 1 counts as a match.
                                if (GetIfStateValueFlow(flowcondition) == 1)
                                {
                                    flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(w => w.Source == firstflow.FieldName);
                                    if (flowcon != null) flow = project.Detail.WorkFlow.FirstOrDefault(w => w.FieldName == flowcon.Target);
                                    if (flow != null)
                                        if (!SaveFlow(rpt, flow, 0, project, formname, masterid, null, 1, "", flid.ResultInt,
                                            entdb, lang, connection, useridlog))
                                            return false;
                                    // A match returns at once, so later ItemID groups are never
                                    // evaluated.
                                    return true;
                                }
                            }
                            // eğer hiç bir true olmaz ise default flowya yönlenecek

                            flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(w => w.Source == firstflow.FieldName);
                            // When no group matched, this runs the same lookup as the match
                            // branch, so it follows the same first connection, and the result is
                            // the same target node.
                            if (flowcon != null) flow = project.Detail.WorkFlow.FirstOrDefault(w => w.FieldName == flowcon.Target);

                            if (flow != null)
                                if (!SaveFlow(rpt, flow, 0, project, formname, masterid, null, 1, "", flid.ResultInt,
                                    entdb, lang, connection, useridlog))
                                    return false;
                            break;
                        case "a13":
                            // Passes user 0, so the next node's row carries no user.
                            flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(w => w.Source == firstflow.FieldName);
                            if (flowcon != null) flow = project.Detail.WorkFlow.FirstOrDefault(w => w.FieldName == flowcon.Target);
                            if (flow != null)
                                if (!SaveFlow(rpt, flow, 0, project, formname, masterid, null, 1, "", flid.ResultInt,
                                    entdb, lang, connection, useridlog))
                                    return false;
                            break;
                        case "a23":
                            // First visit: resolves the mail texts, saves one "adduser" row per
                            // recipient and sends a single mail to all of them. The connected node
                            // is used only to find recipients and is not itself saved here.
                            if (state == null)
                            {
                                // şart döngüsü ve task gönderimi ve var ise devam akışı
                                var flowemails = "";
                                flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(w => w.Source == firstflow.FieldName);
                                if (flowcon != null) flow = project.Detail.WorkFlow.FirstOrDefault(w => w.FieldName == flowcon.Target);
                                // The main row is read as useridlog, while the detail rows are
                                // read as userid.
                                var formdata23 = GetUserFormDataListDataTable(form.TableName, masterid, "",
                                    useridlog, connection);
                                var detaildata23 = GetUserFormDetailList(form.TableName, masterid.ToString(), false, userid,
                                    connection);
                                var smail = HttpUtility.HtmlDecode(firstflow.FieldEmail);
                                // Keeps the unresolved FieldQuery text, because the lines below
                                // overwrite FieldQuery. The later check for "select" and "return"
                                // looks at this saved text.
                                var bodyquery = firstflow.FieldQuery;
                                var bodytables = new List<DataTable> { formdata23, detaildata23 };
                                try
                                {
                                    // Query texts 1–3 go into FieldQuery, FieldQuery2 and
                                    // FieldQuery3, and index 4 resolves the decoded FieldEmail.
                                    // These writes change the firstflow object itself, so the
                                    // "adduser" calls below receive the resolved texts.
                                    firstflow.FieldQuery = FormServices.GetFlowQueryText(formdata23, detaildata23, firstflow, entdb, connection, useridlog, 1);
                                    firstflow.FieldQuery2 = FormServices.GetFlowQueryText(formdata23, detaildata23, firstflow, entdb, connection, useridlog, 2);
                                    firstflow.FieldQuery3 = FormServices.GetFlowQueryText(formdata23, detaildata23, firstflow, entdb, connection, useridlog, 3);
                                    smail = FormServices.GetFlowQueryText(formdata23, detaildata23, firstflow, entdb, connection, useridlog, 4, smail);
                                    // Collects every "a5" node in the project. The columns of
                                    // their query results act as $P placeholders in the texts
                                    // resolved above.
                                    var smailflows = project.Detail.WorkFlow.Where(w => w.FieldType.Equals("a5"));

                                    // The "a5" queries run only if the body, subject or mail text
                                    // is non-empty. FieldQuery2 alone does not trigger them.
                                    if (!string.IsNullOrEmpty(firstflow.FieldQuery) ||
                                        !string.IsNullOrEmpty(firstflow.FieldQuery3) || !string.IsNullOrEmpty(smail))
                                    {
                                        foreach (var smailflow in smailflows)
                                        {
                                            var smailTable = FormServices.GetFlowQueryTable(formdata23, detaildata23, smailflow, entdb, connection, userid);
                                            // Each "a5" result is also kept in bodytables, which
                                            // supplies parameter values when the mail body is run
                                            // as a query further down.
                                            bodytables.Add(smailTable);
                                            if (smailTable.Rows.Count > 0)
                                                foreach (var cols in smailTable.Columns)
                                                {
                                                    var col = (DataColumn)cols;
                                                    if (!string.IsNullOrEmpty(firstflow.FieldQuery))
                                                    {
                                                        // The form with a trailing "$" is replaced first so
                                                        // the dollar sign goes with the token: for column
                                                        // Total = 42, "Sum $PTotal$" gives "Sum 42".
                                                        // Reversing the two calls would leave "Sum 42$".
                                                        // Only the first row of each table is used.
                                                        firstflow.FieldQuery = firstflow.FieldQuery.Replace("$P" + col.ColumnName + "$", smailTable.Rows[0][col.ColumnName].ToString());
                                                        firstflow.FieldQuery = firstflow.FieldQuery.Replace("$P" + col.ColumnName, smailTable.Rows[0][col.ColumnName].ToString());
                                                    }
                                                    if (!string.IsNullOrEmpty(firstflow.FieldQuery2))
                                                    {
                                                        firstflow.FieldQuery2 = firstflow.FieldQuery2.Replace("$P" + col.ColumnName + "$", smailTable.Rows[0][col.ColumnName].ToString());
                                                        firstflow.FieldQuery2 = firstflow.FieldQuery2.Replace("$P" + col.ColumnName, smailTable.Rows[0][col.ColumnName].ToString());
                                                    }
                                                    if (!string.IsNullOrEmpty(firstflow.FieldQuery3))
                                                    {
                                                        firstflow.FieldQuery3 = firstflow.FieldQuery3.Replace("$P" + col.ColumnName + "$", smailTable.Rows[0][col.ColumnName].ToString());
                                                        firstflow.FieldQuery3 = firstflow.FieldQuery3.Replace("$P" + col.ColumnName, smailTable.Rows[0][col.ColumnName].ToString());
                                                    }
                                                    if (!string.IsNullOrEmpty(smail))
                                                    {
                                                        smail = smail.Replace("$P" + col.ColumnName + "$", smailTable.Rows[0][col.ColumnName].ToString());
                                                        smail = smail.Replace("$P" + col.ColumnName, smailTable.Rows[0][col.ColumnName].ToString());
                                                    }
                                                }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Failures while resolving texts are logged here and end the
                                    // call before any recipient row is saved.
                                    LogYaz(ex.Message, connection, userid);
                                    return false;
                                }

                                // With a connected "a13" node, recipients come from its query:
                                // column 0 holds a user ID and an optional column 1 holds that
                                // row's and/or text. The starting and/or is "&&" when the node's
                                // FieldFontSize is 0 and "||" otherwise.
                                if (flow != null && flow.FieldType == "a13")
                                {
                                    var fupduser = FormServices.GetFlowQueryTable(formdata23, detaildata23, flow, entdb, connection, useridlog);
                                    var ands = flow.FieldFontSize == 0 ? "&&" : "||";
                                    foreach (var row in fupduser.Rows)
                                    {
                                        var dr = (DataRow)row;
                                        var revuser = GetUserID(Convert.ToInt32(dr[0].ToString()), connection);
                                        if (revuser.UserID > 0)
                                        {
                                            if (fupduser.Columns.Count > 1)
                                            {
                                                // Once set from a row, the value carries over to
                                                // later rows.
                                                ands = dr[1].ToString();
                                            }
                                            // Saves a row for the same "a23" node with state
                                            // "adduser", state 0, this user and FieldQuery2 as its
                                            // description. The nested call hits the "adduser" case
                                            // and does nothing further.
                                            if (!SaveFlow(rpt, firstflow, revuser.UserID, project, formname, masterid, "adduser", 0,
                                                firstflow.FieldQuery2, flid.ResultInt, entdb, lang, connection, useridlog, false, 0, "",
                                                ands))
                                                return false;
                                            // Builds a semicolon-separated list and skips an
                                            // address already contained in it. IDs that resolve to
                                            // UserID 0 or less are skipped entirely.
                                            if (!flowemails.Contains(revuser.UserEmail)) flowemails = flowemails + revuser.UserEmail + ";";
                                        }
                                    }
                                }
                                else
                                {
                                    // Without an "a13" target, each Detail's ItemValue lists
                                    // comma-separated user IDs. Users of the first detail get
                                    // "&&", and each later detail's users get the previous
                                    // detail's ItemAndor: with "3, 7" marked "||" followed by "9",
                                    // users 3 and 7 get "&&" and user 9 gets "||".
                                    var and = "&&";
                                    foreach (var det in firstflow.Detail)
                                    {
                                        var entries = det.ItemValue.Split(',');
                                        foreach (var entry in entries)
                                        {
                                            var revuser = GetUserID(Convert.ToInt32(entry.Trim()), connection);
                                            if (revuser.UserID > 0)
                                            {
                                                if (!SaveFlow(rpt, firstflow, revuser.UserID, project, formname, masterid, "adduser", 0,
                                                    firstflow.FieldQuery2, flid.ResultInt, entdb, lang, connection,
                                                    useridlog, false, 0, "", and))
                                                    return false;
                                                if (!flowemails.Contains(revuser.UserEmail)) flowemails = flowemails + revuser.UserEmail + ";";
                                            }
                                        }
                                        and = det.ItemAndor;
                                    }
                                }

                                // Mail goes out only when at least one recipient was saved.
                                if (flowemails != "")
                                {
                                    var bodycontent = firstflow.FieldQuery;
                                    if (!string.IsNullOrEmpty(bodycontent))
                                    {
                                        // When the original body text contains "select" in any
                                        // case, it is run as a query against the record, and its
                                        // result becomes the mail body.
                                        if (bodyquery.ToLower().Contains("select"))
                                        {
                                            var ds = new DataSet("filedataset");
                                            ds.Tables.Add(formdata23);
                                            // The detail table is renamed before being added,
                                            // which gives it a fixed name within the DataSet
                                            // passed to MailService.SetStringDataQuery.
                                            detaildata23.TableName = "OctopodTableDetail";
                                            ds.Tables.Add(detaildata23);
                                            // The query as written, with the record's values as parameters (a 'return' query keeps the text put in).
                                            var bodyparams = bodyquery.Contains("return") ? null : new Dictionary<string, object>();
                                            if (bodyparams != null)
                                            {
                                                // The raw query text is reused instead of the
                                                // resolved FieldQuery. The active-user tokens are
                                                // replaced with the same "$" first, then bare order,
                                                // and then each column of the first row of every
                                                // non-empty table in bodytables is applied through
                                                // ReportService.SetQueryValue into bodyparams.
                                                bodycontent = bodyquery.Replace("$PActiveUser$", useridlog.ToString()).Replace("$PActiveUser", useridlog.ToString());
                                                foreach (var t in bodytables.Where(t => t.Rows.Count > 0))
                                                    foreach (DataColumn c in t.Columns)
                                                        bodycontent = ReportService.SetQueryValue(bodycontent, c.ColumnName, t.Rows[0][c].ToString(), bodyparams);
                                            }
                                            bodycontent = MailService.SetStringDataQuery(bodycontent, ds, userid, entdb, connection, lang);
                                            // bodyparams is null for a "return" query, so that
                                            // query runs without parameters.
                                            var scontent = GetDataTableData(bodycontent, entdb, userid, connection, bodyparams);
                                            // The body becomes the last non-empty value in the
                                            // first column. For rows "", "A", "" the body is "A",
                                            // and when every value is empty the resolved
                                            // FieldQuery text stays as the body.
                                            for (var e = 0; e < scontent.Rows.Count; e++)
                                            {
                                                if (!string.IsNullOrEmpty(scontent.Rows[e][0].ToString()))
                                                {
                                                    bodycontent = scontent.Rows[e][0].ToString();
                                                }
                                            }
                                        }
                                    }

                                    // FieldQuery3, resolved above, is the subject; a fixed default
                                    // subject is used when it is empty.
                                    var subject = string.IsNullOrEmpty(firstflow.FieldQuery3)
                                        ? "Octopod Onay İsteği"
                                        : firstflow.FieldQuery3;

                                    var atch = new List<System.Net.Mail.Attachment>();
                                    // FieldVisible both enables attachments here and is passed to
                                    // MailService.MailGonderYeni.
                                    if (firstflow.FieldVisible)
                                    {
                                        // Single quotes in the form name are doubled inside the
                                        // literal. ProjectID and masterid are numbers written
                                        // straight into the text.
                                        var dsfilesql = "select FileName,FileContent from OCTOPOD_FILES WITH (NOLOCK)" +
                                                        " where ProjectID = " +
                                                        project.ProjectID + " and FormName = '" + (formname ?? "").Replace("'", "''") +
                                                        "' and TableID = " + masterid;
                                        var files = ReportService.ReportResult(dsfilesql, false, entdb, connection,
                                            userid, 1).ResultTable;
                                        for (var i = 0; i < files.Rows.Count; i++)
                                        {
                                            var row = files.Rows[i];
                                            // Column 0 is the file name and column 1 the stored
                                            // bytes. Each file is wrapped in its own MemoryStream
                                            // for the attachment.
                                            var bytes = (byte[])row[1];
                                            var attach = new System.Net.Mail.Attachment(new MemoryStream(bytes), row[0].ToString());
                                            atch.Add(attach);
                                        }
                                    }


                                    // One mail goes to every collected address, with the semicolon
                                    // list as the recipient string.
                                    MailService.MailGonderYeni(subject, smail, flowemails, project, formname,
                                        masterid,
                                        firstflow.FieldVisible, bodycontent, firstflow.FieldTypeOption, entdb, connection,
                                        useridlog, true, 0, firstflow.LinkText, atch);
                                }
                            }
                            else if (state != "adduser")
                            {
                                // add user her add user için -> geldiği devam akışı
                                flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(w => w.Source == firstflow.FieldName);
                                // A non-null state other than "adduser" means this node is being
                                // continued, so the flow moves on to its connected node with the
                                // same userid.
                                if (flowcon != null)
                                    flow = project.Detail.WorkFlow.FirstOrDefault(w => w.FieldName == flowcon.Target);

                                if (flow != null)
                                    if (!SaveFlow(rpt, flow, userid, project, formname, masterid, null, 1, "",
                                        flid.ResultInt,
                                        entdb, lang, connection, useridlog))
                                        return false;
                            }

                            break;
                        case "a11":
                            // Runs the form's integration for this record as useridlog. An error
                            // stops the walk and returns false, and no connected node is saved.
                            var ires1 = IntegrationSave(project, form.TableName, form.Name, masterid.ToString(), useridlog,
                                null, connection, form.FormReportQuery, entdb, lang);
                            if (!ires1.HasError)
                            {
                                flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(w => w.Source == firstflow.FieldName);
                                if (flowcon != null)
                                    flow = project.Detail.WorkFlow.FirstOrDefault(w => w.FieldName == flowcon.Target);

                                if (flow != null)
                                    if (!SaveFlow(rpt, flow, 0, project, formname, masterid, null, 1, "", flid.ResultInt,
                                        entdb, lang, connection, useridlog))
                                        return false;
                            }
                            else return false;
                            break;
                        case "a17":
                            // The mail is sent before the connected node is looked up, so it goes
                            // out even if that lookup or the nested save fails.
                            FormServices.SendEmail(firstflow, project, formname, masterid, entdb, connection, useridlog);
                            flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(w => w.Source == firstflow.FieldName);
                            if (flowcon != null)
                                flow = project.Detail.WorkFlow.FirstOrDefault(w => w.FieldName == flowcon.Target);

                            if (flow != null)
                                if (!SaveFlow(rpt, flow, 0, project, formname, masterid, null, 1, "", flid.ResultInt,
                                    entdb, lang, connection, useridlog))
                                    return false;
                            break;
                        case "a15":
                            flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(w => w.Source == firstflow.FieldName);
                            if (flowcon != null)
                                flow = project.Detail.WorkFlow.FirstOrDefault(w => w.FieldName == flowcon.Target);

                            // Like "a1", this passes the current userid on to the next node, but
                            // with state null.
                            if (flow != null)
                                if (!SaveFlow(rpt, flow, userid, project, formname, masterid, null, 1, "", flid.ResultInt,
                                    entdb, lang, connection, useridlog))
                                    return false;
                            break;
                        case "a24":
                            // Follows the same pattern as "a23" with these differences:
                            // FieldQuery2 is not resolved, the "a5" tables are not kept for a
                            // query body, "adduser" rows carry FieldQuery as their description,
                            // and a task form name is set.
                            if (state == null)
                            {
                                // şart döngüsü ve task gönderimi ve var ise devam akışı
                                var flowemails = "";
                                flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(w => w.Source == firstflow.FieldName);
                                if (flowcon != null) flow = project.Detail.WorkFlow.FirstOrDefault(w => w.FieldName == flowcon.Target);
                                var smail = HttpUtility.HtmlDecode(firstflow.FieldEmail);
                                var mformdata = GetUserFormDataListDataTable(form.TableName, masterid, "",
                                    useridlog, connection);
                                var mdetaildata = GetUserFormDetailList(form.TableName, masterid.ToString(), false, useridlog,
                                    connection);
                                var smailflows = project.Detail.WorkFlow.Where(w => w.FieldType.Equals("a5"));
                                // The recipient query is run before the connected node's type is
                                // checked. Its rows are read only when that node is "a13".
                                var fupduser = FormServices.GetFlowQueryTable(mformdata, mdetaildata, flow, entdb, connection,
                                    useridlog);
                                firstflow.FieldQuery = FormServices.GetFlowQueryText(mformdata, mdetaildata, firstflow, entdb, connection, useridlog, 1);
                                firstflow.FieldQuery3 = FormServices.GetFlowQueryText(mformdata, mdetaildata, firstflow, entdb, connection, useridlog, 3);
                                smail = FormServices.GetFlowQueryText(mformdata, mdetaildata, firstflow, entdb, connection, useridlog, 4, smail);

                                if (!string.IsNullOrEmpty(firstflow.FieldQuery) ||
                                    !string.IsNullOrEmpty(firstflow.FieldQuery3) || !string.IsNullOrEmpty(smail))
                                {
                                    foreach (var smailflow in smailflows)
                                    {
                                        var smailTable = FormServices.GetFlowQueryTable(mformdata, mdetaildata, smailflow, entdb, connection, userid);
                                        if (smailTable.Rows.Count > 0)
                                            foreach (var cols in smailTable.Columns)
                                            {
                                                var col = (DataColumn)cols;
                                                if (!string.IsNullOrEmpty(firstflow.FieldQuery))
                                                {
                                                    firstflow.FieldQuery = firstflow.FieldQuery.Replace("$P" + col.ColumnName + "$", smailTable.Rows[0][col.ColumnName].ToString());
                                                    firstflow.FieldQuery = firstflow.FieldQuery.Replace("$P" + col.ColumnName, smailTable.Rows[0][col.ColumnName].ToString());
                                                }

                                                if (!string.IsNullOrEmpty(firstflow.FieldQuery3))
                                                {
                                                    firstflow.FieldQuery3 = firstflow.FieldQuery3.Replace("$P" + col.ColumnName + "$", smailTable.Rows[0][col.ColumnName].ToString());
                                                    firstflow.FieldQuery3 = firstflow.FieldQuery3.Replace("$P" + col.ColumnName, smailTable.Rows[0][col.ColumnName].ToString());
                                                }

                                                if (!string.IsNullOrEmpty(smail))
                                                {
                                                    smail = smail.Replace("$P" + col.ColumnName + "$", smailTable.Rows[0][col.ColumnName].ToString());
                                                    smail = smail.Replace("$P" + col.ColumnName, smailTable.Rows[0][col.ColumnName].ToString());
                                                }
                                            }
                                    }
                                }

                                if (flow != null && flow.FieldType == "a13")
                                {
                                    var ands = flow.FieldFontSize == 0 ? "&&" : "||";
                                    foreach (var row in fupduser.Rows)
                                    {
                                        var dr = (DataRow)row;
                                        var revuser = GetUserID(Convert.ToInt32(dr[0].ToString()), connection);
                                        if (revuser.UserID > 0)
                                        {
                                            if (fupduser.Columns.Count > 1)
                                            {
                                                ands = dr[1].ToString();
                                            }
                                            // The task form name is the current form when
                                            // FieldVisible is set, otherwise FieldTypeOption.
                                            if (!SaveFlow(rpt, firstflow, revuser.UserID, project, formname, masterid, "adduser", 0,
                                                firstflow.FieldQuery, flid.ResultInt, entdb, lang, connection, useridlog, false, 0,
                                                firstflow.FieldVisible ? formname : firstflow.FieldTypeOption, ands))
                                                return false;
                                            if (!flowemails.Contains(revuser.UserEmail)) flowemails = flowemails + revuser.UserEmail + ";";
                                        }
                                    }
                                }
                                else
                                {
                                    var and = "&&";
                                    foreach (var det in firstflow.Detail)
                                    {
                                        var entries = det.ItemValue.Split(',');
                                        foreach (var entry in entries)
                                        {
                                            var revuser = GetUserID(Convert.ToInt32(entry.Trim()), connection);
                                            if (revuser.UserID > 0)
                                            {
                                                if (!SaveFlow(rpt, firstflow, revuser.UserID, project, formname, masterid, "adduser", 0,
                                                    firstflow.FieldQuery, flid.ResultInt, entdb, lang, connection,
                                                    useridlog, false, 0, firstflow.FieldVisible ? formname : firstflow.FieldTypeOption, and))
                                                    return false;
                                                if (!flowemails.Contains(revuser.UserEmail)) flowemails = flowemails + revuser.UserEmail + ";";
                                            }
                                        }
                                        and = det.ItemAndor;
                                    }
                                }
                                // When the resolved mail text is empty, the resolved FieldQuery is
                                // used as the text instead.
                                if (string.IsNullOrEmpty(smail)) smail = firstflow.FieldQuery;

                                // Mail is sent only if recipients exist and TaskFormMail is set.
                                // FieldFormat is the body, and this node's new row ID is passed
                                // along.
                                if (flowemails != "" && firstflow.TaskFormMail)
                                    MailService.MailGonderYeni(firstflow.FieldQuery3, smail, flowemails, project,
                                        firstflow.FieldTypeOption, masterid, firstflow.FieldVisible,
                                        firstflow.FieldFormat, firstflow.FieldTypeOption, entdb, connection, useridlog,
                                        true, flid.ResultInt, "", null);


                            }
                            else if (state != "adduser")
                            {
                                // add user her add user için -> geldiği devam akışı
                                flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(w => w.Source == firstflow.FieldName);
                                if (flowcon != null)
                                    flow = project.Detail.WorkFlow.FirstOrDefault(w => w.FieldName == flowcon.Target);

                                // The continuation passes FieldTypeOption as the next row's task
                                // form name.
                                if (flow != null)
                                    if (!SaveFlow(rpt, flow, userid, project, formname, masterid, null, 1, "",
                                        flid.ResultInt,
                                        entdb, lang, connection, useridlog, false, 0, firstflow.FieldTypeOption))
                                        return false;
                            }

                            break;
                        case "a26":
                            // smail flowları tobla
                            var fdata26 = GetUserFormDataListDataTable(form.TableName, masterid, "",
                                useridlog, connection);
                            var detaildata26 = GetUserFormDetailList(form.TableName, masterid.ToString(), false, useridlog,
                                    connection);
                            var smailflows26 = project.Detail.WorkFlow.Where(w => w.FieldType.Equals("a5"));
                            // Only FieldQuery receives "a5" values here, and only when it is
                            // non-empty before this step.
                            if (!string.IsNullOrEmpty(firstflow.FieldQuery))
                            {
                                foreach (var smailflow in smailflows26)
                                {
                                    var smailTable = FormServices.GetFlowQueryTable(fdata26, detaildata26, smailflow, entdb, connection,
                                        userid);
                                    if (smailTable.Rows.Count > 0)
                                        foreach (var cols in smailTable.Columns)
                                        {
                                            var col = (DataColumn)cols;
                                            if (!string.IsNullOrEmpty(firstflow.FieldQuery))
                                            {
                                                firstflow.FieldQuery = firstflow.FieldQuery.Replace("$P" + col.ColumnName + "$", smailTable.Rows[0][col.ColumnName].ToString());
                                                firstflow.FieldQuery = firstflow.FieldQuery.Replace("$P" + col.ColumnName, smailTable.Rows[0][col.ColumnName].ToString());
                                            }

                                        }
                                }
                            }
                            // Runs this node's own query against the record, using the resolved
                            // FieldQuery.
                            var fupduser26 = FormServices.GetFlowQueryTable(fdata26, detaildata26, firstflow, entdb, connection,
                                useridlog);

                            flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(w => w.Source == firstflow.FieldName);
                            if (flowcon != null)
                                flow = project.Detail.WorkFlow.FirstOrDefault(w => w.FieldName == flowcon.Target);

                            // Continues with user 0 regardless of the query result.
                            if (flow != null)
                                if (!SaveFlow(rpt, flow, 0, project, formname, masterid, null, 1, "", flid.ResultInt,
                                    entdb, lang, connection, useridlog))
                                    return false;
                            break;
                    }
                    // A FieldType with no case saves only its own row and stops the walk with
                    // success.
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including one from a nested call, is logged with userid and
                // turned into false.
                LogYaz(ex.Message, connection, userid);
                return false;
            }
        }

        private static string EscapeConditionText(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("'", "\\u0027");
        }
    }
}
