/*
 * Builds and sends workflow notification emails for one form record, and resolves workflow query
 * texts against that record's data. SendEmail gathers recipients, fills "$P" placeholders in the
 * body and subject, and can add a detail count and file attachments before handing everything to
 * MailService.MailGonderYeni. The placeholder values come from the record's master row, its first
 * detail row and the first row of each "a5" workflow query. GetFlowQueryTable and GetFlowQueryText
 * substitute in the same order: form columns first, then $PEntDb and $PActiveUser, then
 * Tools.GetIfStateValue for texts containing "return". Each method catches exceptions, logs the
 * message through Tools.LogYaz and returns a fallback value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.UI.WebControls;
using Tellera.Manager.Service.Models.Designer;

namespace Tellera.Manager.Service.ModelService
{
    /// <summary>
    /// Static helpers with no fields, so each call reloads the form data it needs from the
    /// connection.
    /// </summary>
    public class FormServices
    {
        /// <summary>
        /// firstflow is the step being notified. The source step of the first connection that ends
        /// at firstflow decides how recipients are found. Returns true once processing finishes,
        /// including when no recipient is found, and false when any step throws.
        /// </summary>
        public static bool SendEmail(OctopusWorkFlow firstflow,OctopusProject project, string formname, int masterid, string entdb, string connection, int userid)
        {
            try
            {
                var sendusers = "";
                var flowcon = project.Detail.WorkFlowConnects.FirstOrDefault(p => p.Target.Equals(firstflow.FieldName));
                var firstflowdata = project.Detail.WorkFlow.FirstOrDefault(p => p.FieldName.Equals(flowcon.Source));


                // For an "a13" source step, that step's query is run against the record, and each
                // result row's first column is read as a user id and resolved to an email address.
                if (firstflowdata.FieldType == "a13")
                {
                    var form = project.Detail.Forms.FirstOrDefault(p => p.Name.Equals(formname));
                    var dataTable = Tools.GetUserFormDataListDataTable(form.TableName, masterid, "", userid, connection);
                    var detailDataTable = Tools.GetUserFormDetailList(form.TableName, masterid.ToString(), false, userid, connection);
                    var qtable = GetFlowQueryTable(dataTable, detailDataTable, firstflowdata, entdb, connection, userid);
                    foreach (DataRow dr in qtable.Rows)
                    {
                        // Convert.ToInt32 throws on a non-numeric first column, which sends
                        // control to the catch and returns false.
                        var curruser = Tools.GetUserID(Convert.ToInt32(dr[0].ToString()), connection);
                        // Only users with a positive UserID are added. The Contains test skips an
                        // address whose text already appears anywhere in the list.
                        if (curruser.UserID > 0)
                        {
                            if (!sendusers.Contains(curruser.UserEmail))
                                sendusers = sendusers + curruser.UserEmail + ";";
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(firstflow.FieldVarible))
                {
                    // FieldVarible names another workflow step whose FieldQuery supplies the
                    // recipients.
                    var currentflow = project.Detail.WorkFlow
                            .FirstOrDefault(p => p.FieldName.Equals(firstflow.FieldVarible));

                    // The "SELECT" test is case-insensitive through ToUpper. Text without it is
                    // taken as the recipient list itself. Otherwise each result row's first column
                    // is appended as an address, with no duplicate check.
                    if (!currentflow.FieldQuery.ToUpper().Contains("SELECT"))
                        sendusers = currentflow.FieldQuery;
                    else
                    {
                        var form = project.Detail.Forms.FirstOrDefault(p => p.Name.Equals(formname));
                        var dataTable = Tools.GetUserFormDataListDataTable(form.TableName, masterid, "", userid, connection);
                        var detailDataTable = Tools.GetUserFormDetailList(form.TableName, masterid.ToString(), false, userid, connection);
                        var queryTable = GetFlowQueryTable(dataTable, detailDataTable, currentflow, entdb, connection, userid);

                        foreach (DataRow dr in queryTable.Rows)
                            sendusers = sendusers + dr[0] + ";";
                    }
                }
                else
                {
                    // FieldUsers is a comma-separated list of user ids; "3, 7" yields ids 3 and 7
                    // after Trim.
                    string[] users = firstflow.FieldUsers.Split(',');
                    foreach (var user in users)
                    {
                        var curruser = Tools.GetUserID(Convert.ToInt32(user.Trim()), connection);
                        if (curruser.UserID > 0)
                        {
                            if (!sendusers.Contains(curruser.UserEmail))
                                sendusers = sendusers + curruser.UserEmail + ";";
                        }
                    }

                }
                // The body is the HTML-decoded FieldEmail. Placeholders are filled only when the
                // decoded text contains "$P".
                var mailBody = HttpUtility.HtmlDecode(firstflow.FieldEmail);
                if (mailBody.Contains("$P"))
                {
                    var form = project.Detail.Forms.FirstOrDefault(p => p.Name.Equals(formname));
                    var dataTable = Tools.GetUserFormDataListDataTable(form.TableName, masterid, "", userid, connection);
                    var detailDataTable = Tools.GetUserFormDetailList(form.TableName, masterid.ToString(), false, userid, connection);

                    // Each "a5" step's query fills placeholders from its first row before the
                    // master and detail columns are applied. A name present in both sources
                    // therefore takes the query value.
                    var itemlist = project.Detail.WorkFlow.Where(w => w.FieldType.Equals("a5"));
                    foreach (var itm in itemlist)
                    {
                        var queryTable = GetFlowQueryTable(dataTable, detailDataTable, itm, entdb, connection, userid);
                        if (queryTable.Rows.Count > 0)
                        {
                            foreach (DataColumn dc in queryTable.Columns)
                            {
                                // "$PName$" is replaced before "$PName" so the closing "$" is
                                // consumed with it. With Total = 50, "$PTotal$ TL" becomes "50 TL"
                                // rather than "50$ TL".
                                mailBody = mailBody.Replace("$P" + dc.ColumnName + "$", queryTable.Rows[0][dc.ColumnName].ToString());
                                mailBody = mailBody.Replace("$P" + dc.ColumnName, queryTable.Rows[0][dc.ColumnName].ToString());
                            }
                        }
                    }


                    // Row 0 is read without a count check, so an empty master table throws and the
                    // method returns false.
                    foreach (DataColumn dc in dataTable.Columns)
                    {
                        mailBody = mailBody.Replace("$P" + dc.ColumnName + "$", dataTable.Rows[0][dc.ColumnName].ToString());
                        mailBody = mailBody.Replace("$P" + dc.ColumnName, dataTable.Rows[0][dc.ColumnName].ToString());
                    }

                    // Only the first detail row supplies values.
                    if (detailDataTable.Rows.Count > 0)
                    {
                        foreach (DataColumn dc in detailDataTable.Columns)
                        {
                            mailBody = mailBody.Replace("$P" + dc.ColumnName + "$", detailDataTable.Rows[0][dc.ColumnName].ToString());
                            mailBody = mailBody.Replace("$P" + dc.ColumnName, detailDataTable.Rows[0][dc.ColumnName].ToString());
                        }
                    }

                    // The "return" test reads the raw FieldEmail, so text introduced by
                    // substituted values cannot trigger it. GetIfStateValue then evaluates the
                    // fully substituted body.
                    if (firstflow.FieldEmail.Contains("return"))
                        mailBody = Tools.GetIfStateValue(mailBody, userid, connection);
                }

                // The subject comes from FieldQuery2 and goes through the same substitution steps
                // as the body. An empty subject becomes "Octopod".
                var mailSubject = firstflow.FieldQuery2;
                
                if (!String.IsNullOrEmpty(mailSubject))
                {
                    if (mailSubject.Contains("$P"))
                    {
                        var form = project.Detail.Forms.FirstOrDefault(p => p.Name.Equals(formname));
                        var dataTable = Tools.GetUserFormDataListDataTable(form.TableName, masterid, "", userid,connection);
                        var detailDataTable = Tools.GetUserFormDetailList(form.TableName, masterid.ToString(), false, userid,connection);

                        var itemlist = project.Detail.WorkFlow.Where(w => w.FieldType.Equals("a5"));
                        foreach (var itm in itemlist)
                        {
                            var queryTable = GetFlowQueryTable(dataTable, detailDataTable, itm, entdb,connection, userid);
                            if (queryTable.Rows.Count > 0)
                            {
                                foreach (DataColumn dc in queryTable.Columns)
                                {
                                    mailSubject = mailSubject.Replace("$P" + dc.ColumnName + "$", queryTable.Rows[0][dc.ColumnName].ToString());
                                    mailSubject = mailSubject.Replace("$P" + dc.ColumnName, queryTable.Rows[0][dc.ColumnName].ToString());
                                }
                            }
                        }

                        foreach (DataColumn dc in dataTable.Columns)
                        {
                            mailSubject = mailSubject.Replace("$P" + dc.ColumnName + "$", dataTable.Rows[0][dc.ColumnName].ToString());
                            mailSubject = mailSubject.Replace("$P" + dc.ColumnName, dataTable.Rows[0][dc.ColumnName].ToString());
                        }

                        if (detailDataTable.Rows.Count > 0)
                        {
                            foreach (DataColumn dc in detailDataTable.Columns)
                            {
                                mailSubject = mailSubject.Replace("$P" + dc.ColumnName + "$", detailDataTable.Rows[0][dc.ColumnName].ToString());
                                mailSubject = mailSubject.Replace("$P" + dc.ColumnName, detailDataTable.Rows[0][dc.ColumnName].ToString());
                            }
                        }

                        // As with the body, the "return" test uses the unsubstituted FieldQuery2.
                        if (firstflow.FieldQuery2.Contains("return"))
                            mailSubject = Tools.GetIfStateValue(mailSubject, userid, connection);
                    }
                }
                else
                    mailSubject = "Octopod";

                // The detail count, attachments and send run only when at least one recipient was
                // collected.
                if (sendusers!="")
                {
                    var detailCount = "";
                    var master = new DataTable("new");
                    var detail = new DataTable("new detail");
                    // A detail count is produced only when FieldQuery is set and FieldVisible is
                    // true. A SELECT query yields the first cell of its result; any other text is
                    // passed on as it is.
                    if (!string.IsNullOrEmpty(firstflow.FieldQuery) && firstflow.FieldVisible)
                    {
                        if (firstflow.FieldQuery.ToUpper().Contains("SELECT"))
                        {
                            var form = project.Detail.Forms.FirstOrDefault(p => p.Name.Equals(formname));
                            master = Tools.GetUserFormDataListDataTable(form.TableName, masterid, "", userid,connection);
                            detail = Tools.GetUserFormDetailList(form.TableName, masterid.ToString(), false, userid,connection);
                            var queryparams = new Dictionary<string, object>();
                            // queryid 1 selects FieldQuery. SetQueryValue fills queryparams, which
                            // ReportResult then receives with the text.
                            var querytext = GetFlowQueryText(master, detail, firstflow, entdb, connection, userid, 1, "", queryparams);
                            var dt = ReportService.ReportResult(querytext, false, entdb, connection, userid, 0, queryparams).ResultTable;
                            // An empty result throws here and sends control to the catch, so no
                            // mail is sent.
                            detailCount = dt.Rows[0][0].ToString();
                        }
                        else
                            detailCount = firstflow.FieldQuery;
                    }

                    #region Ek Dosya Ekle

                    var attachments = new List<Attachment>();
                    if (!string.IsNullOrEmpty(firstflow.FieldQuery3))
                    {
                        // A freshly created table has no columns, so the record is loaded here
                        // only if the detail count step did not already load it.
                        if (master.Columns.Count == 0)
                        {
                            var form = project.Detail.Forms.FirstOrDefault(p => p.Name.Equals(formname));
                            master = Tools.GetUserFormDataListDataTable(form.TableName, masterid, "", userid, connection);
                            detail = Tools.GetUserFormDetailList(form.TableName, masterid.ToString(), false, userid, connection);
                        }
                        var queryparams = new Dictionary<string, object>();
                        // queryid 3 selects FieldQuery3. In each result row, column 0 holds the
                        // file name and column 1 holds the file content.
                        var querytext = GetFlowQueryText(master, detail, firstflow, entdb, connection, userid, 3, "", queryparams);

                        var dt = ReportService.ReportResult(querytext, false, entdb, connection, userid, 1, queryparams)
                            .ResultTable;

                        for (var i = 0; i < dt.Rows.Count; i++)
                        {
                            var dr = dt.Rows[i];
                            // The cast throws if the content column is not a byte array, for
                            // example a DBNull, which sends control to the catch.
                            var bytefile = (Byte[]) dr[1];

                            // Each attachment reads from an in-memory stream over the row's bytes,
                            // named by column 0.
                            attachments.Add(new Attachment(new MemoryStream(bytefile), dr[0].ToString()));
                        }
                    }

                    #endregion

                    // FieldVisible, detailCount and FieldTypeOption are passed through along with
                    // the recipients, body, subject and attachments.
                    MailService.MailGonderYeni(mailSubject, mailBody, sendusers, project, formname,
                        masterid, firstflow.FieldVisible, detailCount,firstflow.FieldTypeOption, entdb, connection, userid, false, 0, "", attachments);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged. The caller sees just the false result.
                Tools.LogYaz(ex.Message,connection,userid);
                return false;
            }
        }

        /// <summary>
        /// With ItemValueType "Form", the value comes from the record's own data. Any other
        /// ItemValueType names a workflow step whose query supplies the column named by ItemValue.
        /// Returns null when nothing matches or on error.
        /// </summary>
        public static string GetFlowTableValue(OctopusProject project,DataTable master, DataTable detail,
            OctopusWorkFlowDetail item, OctopusItems formitem, string entdb, string connection, int userid)
        {
            try
            {
                var itemvalue = item.ItemValue;
                if (item.ItemValueType == "Form")
                {
                    // The master column is looked up by ItemValue first, then by
                    // formitem.FieldUserName, and the value is read from row 0.
                    var mindex = master.Columns.IndexOf(itemvalue);
                    if (mindex == -1)
                    {
                        mindex = master.Columns.IndexOf(formitem.FieldUserName);
                        if (mindex != -1)
                        {
                            return master.Rows[0][formitem.FieldUserName].ToString();
                        }
                    }
                    if (mindex != -1)
                    {
                        return master.Rows[0][itemvalue].ToString();
                    }
                    double result = 0;
                    // When no master column matches, the detail table is tried by the same two
                    // names. itemvalue switches to FieldUserName so the row reads below use the
                    // column that was found.
                    var dindex = detail.Columns.IndexOf(itemvalue);
                    if (dindex == -1)
                    {
                        dindex = detail.Columns.IndexOf(formitem.FieldUserName);
                        itemvalue = formitem.FieldUserName;
                    }
                    if (dindex != -1)
                    {
                        var dc = detail.Columns[dindex];
                        // double, decimal and int columns are summed over all rows; values 2.5 and
                        // 4 give "6.5", and an empty detail table gives "0". Any other column type
                        // returns the first row's text.
                        for (var i = 0; i < detail.Rows.Count; i++)
                        {
                            if (dc.DataType == typeof(double) || dc.DataType == typeof(decimal))
                                result = result + Convert.ToDouble(detail.Rows[i][itemvalue]);
                            else if (dc.DataType == typeof(int))
                                result = result + Convert.ToInt32(detail.Rows[i][itemvalue]);
                            else
                                return detail.Rows[i][itemvalue].ToString();
                        }

                        return result.ToString();
                    }
                }
                else
                {
                    // qitem is the workflow step whose FieldName equals ItemValueType.
                    var qitem = project.Detail.WorkFlow
                            .FirstOrDefault(p => p.FieldName.Equals(item.ItemValueType));

                    var queryText = qitem.FieldQuery;
                    // For texts containing "return" the list is null. Otherwise a fresh dictionary
                    // collects the parameters that ReportResult receives.
                    var paramlist = qitem.FieldQuery.Contains("return") ? null : new Dictionary<string, object>();
                   
                    if (queryText.Contains("$P"))
                    {
                        foreach (DataColumn dc in master.Columns)
                        {
                            queryText = ReportService.SetQueryValue(queryText, dc.ColumnName, master.Rows[0][dc.ColumnName].ToString(), paramlist);
                        }

                        if (detail.Rows.Count > 0)
                        {
                            foreach (DataColumn dc in detail.Columns)
                            {
                                queryText = ReportService.SetQueryValue(queryText, dc.ColumnName, detail.Rows[0][dc.ColumnName].ToString(), paramlist);
                            }
                        }
                    }

                    if (qitem.FieldQuery.Contains("return"))
                        queryText = Tools.GetIfStateValue(queryText, userid, connection);

                    var dt = ReportService.ReportResult(queryText, false, entdb, connection, userid, 0, paramlist).ResultTable;
                    // Returns the first row's value of the column named ItemValue, or falls
                    // through to null if that column is absent or there are no rows.
                    var columnIndex = dt.Columns.IndexOf(itemvalue);
                    if (columnIndex != -1)
                        if (dt.Rows.Count > 0)
                            return dt.Rows[0][itemvalue].ToString();
                }
                // Also reached for a "Form" item whose name matches no master or detail column.
                return null;
            }
            catch (Exception ex)
            {
                Tools.LogYaz(ex.Message, connection, userid);
                return null;
            }
        }

        /// <summary>
        /// Runs item.FieldQuery after placeholder substitution and returns the result table. On
        /// error it returns an empty DataTable, so callers that loop over Rows simply find nothing.
        /// </summary>
        public static DataTable GetFlowQueryTable(DataTable master, DataTable detail, OctopusWorkFlow item, string entdb, string connection, int userid = 0)
        {
            try
            {
                var queryText = item.FieldQuery;
                // As in GetFlowTableValue, a null list marks "return" texts, and a dictionary
                // gathers parameters for ReportResult.
                var paramlist = item.FieldQuery.Contains("return") ? null : new Dictionary<string, object>();

                if (queryText.Contains("$P"))
                {
                    foreach (DataColumn dc in master.Columns)
                    {
                        // Master values come from row 0, and detail values below from the first
                        // detail row only.
                        queryText = ReportService.SetQueryValue(queryText, dc.ColumnName, master.Rows[0][dc.ColumnName].ToString(), paramlist);
                    }

                    if (detail.Rows.Count > 0)
                    {
                        foreach (DataColumn dc in detail.Columns)
                        {
                            queryText = ReportService.SetQueryValue(queryText, dc.ColumnName, detail.Rows[0][dc.ColumnName].ToString(), paramlist);
                        }
                    }
                }

                // These tokens are replaced as plain text after the column values. The
                // "$"-terminated form goes first so its closing "$" is removed.
                if (queryText.Contains("$PEntDb"))
                {
                    queryText = queryText.Replace("$PEntDb$", entdb);
                    queryText = queryText.Replace("$PEntDb", entdb);
                }

                if (queryText.Contains("$PActiveUser"))
                {
                    queryText = queryText.Replace("$PActiveUser$", userid.ToString());
                    queryText = queryText.Replace("$PActiveUser", userid.ToString());
                }

                // GetIfStateValue runs last, on the fully substituted text.
                if (item.FieldQuery.Contains("return"))
                    queryText = Tools.GetIfStateValue(queryText, userid, connection);

                return ReportService.ReportResult(queryText, false, entdb, connection, userid, 0, paramlist).ResultTable;
            }
            catch (Exception ex)
            {
                Tools.LogYaz(ex.Message, connection, userid);
                return new DataTable();
            }
        }

        /// <summary>
        /// queryid 1, 2 and 3 select FieldQuery, FieldQuery2 and FieldQuery3, and 4 selects text.
        /// Any other id leaves the text empty, so the method returns "". The substituted text is
        /// returned, not executed.
        /// </summary>
        public static string GetFlowQueryText(DataTable master, DataTable detail, OctopusWorkFlow item, string entdb, string connection, int userid,int queryid,string text="", Dictionary<string, object> paramlist = null)
        {
            try
            {
                var queryText = "";
                switch (queryid)
                {
                    case 1: queryText = item.FieldQuery;
                        break;
                    case 2: queryText = item.FieldQuery2;
                        break;
                    case 3: queryText = item.FieldQuery3;
                        break;
                    case 4: queryText = text;
                        break;
                }

                if (string.IsNullOrEmpty(queryText))
                    return "";
                // Keeps the unsubstituted text so that the "return" tests look only at what was
                // written in the step.
                var writtenQuery = queryText;
                // A text run as SQL (paramlist given) takes the values as parameters, which leaves the plain Replace lines nothing
                // to find; a 'return' one takes the text put in, its quotes doubled. Other texts take the values as they are.
                var sqlparams = writtenQuery.Contains("return") ? null : paramlist;

                if (queryText.Contains("$P"))
                {
                    foreach (DataColumn dc in master.Columns)
                    {
                        // Without a paramlist, only the plain Replace calls run, inserting the
                        // values directly into the text.
                        if (paramlist != null) queryText = ReportService.SetQueryValue(queryText, dc.ColumnName, master.Rows[0][dc.ColumnName].ToString(), sqlparams);
                        queryText = queryText.Replace("$P" + dc.ColumnName + "$", master.Rows[0][dc.ColumnName].ToString());
                        queryText = queryText.Replace("$P" + dc.ColumnName, master.Rows[0][dc.ColumnName].ToString());
                    }

                    if (detail.Rows.Count > 0)
                    {
                        foreach (DataColumn dc in detail.Columns)
                        {
                            if (paramlist != null) queryText = ReportService.SetQueryValue(queryText, dc.ColumnName, detail.Rows[0][dc.ColumnName].ToString(), sqlparams);
                            queryText = queryText.Replace("$P" + dc.ColumnName + "$", detail.Rows[0][dc.ColumnName].ToString());
                            queryText = queryText.Replace("$P" + dc.ColumnName, detail.Rows[0][dc.ColumnName].ToString());
                        }
                    }
                }

                // Database name and current user id are inserted after the column values, in the
                // same way as in GetFlowQueryTable.
                if (queryText.Contains("$PEntDb"))
                {
                    queryText = queryText.Replace("$PEntDb$", entdb);
                    queryText = queryText.Replace("$PEntDb", entdb);
                }

                if (queryText.Contains("$PActiveUser"))
                {
                    queryText = queryText.Replace("$PActiveUser$", userid.ToString());
                    queryText = queryText.Replace("$PActiveUser", userid.ToString());
                }

                // For a "return" text, GetIfStateValue turns the substituted text into its final
                // value.
                if (writtenQuery.Contains("return"))
                    queryText = Tools.GetIfStateValue(queryText, userid, connection);

               
                return queryText;
            }
            catch (Exception ex)
            {
                Tools.LogYaz(ex.Message, connection, userid);
                // On error the step's raw FieldQuery is returned, even when queryid selected
                // another text.
                return item.FieldQuery;
            }
        }
    }
}
