/*
 * Sends e-mail for project actions and keeps a log of the mails sent. SendEmail finds an action
 * and loads the report data with GetReportDataSet. It fills the $P placeholders in the action's
 * address, subject, sender, report and body texts through SetStringDataQuery, then builds the SMTP
 * client and message and sends it. GetAttachFile renders a .repx report layout into an attachment
 * in the chosen format, and GetAttachFileQuery turns query rows into attachments. The
 * MailGonderYeni overloads send simpler mails using only the configured sender. SaveLog,
 * GetMailLogs and DeleteMailLog write, read and delete mail log records through the repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using DevExpress.XtraReports.UI;
using Tellera.Manager.Service.Models.Designer;
using DevExpress.DataAccess.ObjectBinding;
using System.Configuration;
using System.Data;
using System.Text;
using TELLERA.Repository.Classes;

namespace Tellera.Manager.Service.ModelService
{

    /// <summary>
    /// Holds only static methods and no fields, so every call reads the mail settings from
    /// configuration again and shares no state with other calls.
    /// </summary>
    public class MailService
    {

        /// <summary>
        /// Sends the mail set up by the action whose ActionID equals actionid and returns a
        /// RecordResult. On success Result is true and Value is the recipient text it collected; on
        /// failure Result is false and Error holds the reason. Every exception inside is caught,
        /// logged and returned, so callers never see one thrown. masterid, detail and groupdata
        /// decide which form data fills the placeholders, and cc moves the second address list from
        /// Bcc to CC.
        /// </summary>
        public static RecordResult SendEmail(string actionid, int id, int projectid, string formname, string griddata, string confirmationlink, int userid, string entdb, string lang, Dictionary<string, string> formdata, string connection, int masterid = 0,bool detail =false,string  groupdata ="",bool cc =false)
        {
            // Declared outside the try so the catch block can still return the addresses collected
            // before a failure.
            var maillist = "";
            try
            {
                var project = Tools.GetProjectID(projectid,false,userid,connection);

                // If no action matches, action is null and the first member access below throws;
                // the catch turns that into a failed result.
                var action = project.Detail.Actions.FirstOrDefault(p => p.ActionID.Equals(actionid));


                // These configured values are the defaults; a non-empty ActionQuery5 can replace
                // any of them further down.
                string mailHost = ConfigurationManager.AppSettings["MailHost"];
                string mailfrom = ConfigurationManager.AppSettings["Mail"];
                string mailpassword = ConfigurationManager.AppSettings["MailPasWord"];
                string mailDisplayName = ConfigurationManager.AppSettings["MailDisplayName"] ?? "";
                string mailUserName = ConfigurationManager.AppSettings["MailUserName"] ?? "";
                // SSL is off unless the setting is "0"-free and exactly "1", and the port falls
                // back to 587 when the setting is absent.
                string enableSsl = ConfigurationManager.AppSettings["MailSsl"] ?? "0";
                string mailport = ConfigurationManager.AppSettings["MailPort"] ?? "587";


                // The SMTP login name falls back to the sender address when no separate user name
                // is configured.
                if (string.IsNullOrEmpty(mailUserName))
                    mailUserName = mailfrom;
                // Starts as an empty data set, so if no branch below loads data, the placeholder
                // loops in SetStringDataQuery find no tables and leave data placeholders
                // unchanged.
                DataSet reportDataSet = new DataSet("new");

                var approot = ConfigurationManager.AppSettings["ClientPath"];

                XtraReport report = new XtraReport();

                // Uses the raw ActionQuery4 text, before any placeholder is filled, as the layout
                // file name. For example, ProjectID 12 and ActionQuery4 "Invoice" give ClientPath
                // + "\Uploads\ReportFiles\12\Invoice.repx".
                var reportpath = approot + "\\Uploads\\ReportFiles\\" + project.ProjectID + "\\" + action.ActionQuery4 +
                                 ".repx";


                if (File.Exists(reportpath))
                {

                    // The layout is loaded here only to read its Tag, which names another action
                    // of the same project whose ActionQuery supplies the report data; this report
                    // object is not used after that.
                    report.LoadLayout(reportpath);

                    if (!string.IsNullOrEmpty(report.Tag?.ToString()))
                    {
                        var rdetail = project.Detail.Actions.FirstOrDefault(p => p.ActionID.Equals(report.Tag));

                        if (rdetail != null && rdetail.ActionQuery != "")
                        {

                            if (formdata != null)
                            {
                                var reportparams = new Dictionary<string, object>();
                                foreach (var item in formdata)
                                {
                                    // Each form value is applied to the tagged action's query
                                    // through ReportService.SetQueryValue, which also receives
                                    // reportparams; the query and that dictionary then go together
                                    // to GetReportDataSet. The query is rewritten on the project's
                                    // action object itself.
                                    rdetail.ActionQuery = ReportService.SetQueryValue(rdetail.ActionQuery, item.Key, item.Value, reportparams);
                                }

                                reportDataSet = GetReportDataSet(project, formname, id, rdetail.ActionQuery, entdb,
                                    connection,
                                    userid, masterid, action.ActionCondition, groupdata, reportparams);
                            }

                        }
                    }
                }

                // The data set chosen from the tag above is replaced in most cases. With an empty
                // ActionQuery4 the form data is always loaded; otherwise it is reloaded when id >
                // 0. The tag-based data survives only when ActionQuery4 is set and id is 0 or
                // less.
                if (string.IsNullOrEmpty(action.ActionQuery4))
                {
                    reportDataSet = GetReportDataSet(project, formname, id, "", entdb, connection, userid, masterid, action.ActionCondition, groupdata);
                }
                else
                {
                    if (id > 0 && !detail)
                    {
                        // masterid is left at its default of 0 here, so GetReportDataSet loads the
                        // master columns for id itself and applies no group filter.
                        reportDataSet = GetReportDataSet(project, formname, id, "", entdb, connection, userid);
                    }
                    else if (id > 0 && detail)
                    {
                        // The detail case passes masterid so the master columns come from the
                        // parent record, while the detail rows still come from id.
                        reportDataSet = GetReportDataSet(project, formname, id, "", entdb, connection, userid, masterid,
                            action.ActionCondition, groupdata);
                    }
                }

                // A text is run as SQL when it is written with "select" (the values put in don't decide it), and then
                // takes the form values as parameters, each text into its own list.
                var queryparams = (action.ActionQuery ?? "").ToLower().Contains("select") ? new Dictionary<string, object>() : null;
                // query6params is always a dictionary, so ActionQuery6 is always treated as a
                // query. ActionQuery3 and ActionEditorValue get no list and only receive plain
                // text replacement.
                var query2params = (action.ActionQuery2 ?? "").ToLower().Contains("select") ? new Dictionary<string, object>() : null;
                var query4params = (action.ActionQuery4 ?? "").ToLower().Contains("select") ? new Dictionary<string, object>() : null;
                var query5params = (action.ActionQuery5 ?? "").ToLower().Contains("select") ? new Dictionary<string, object>() : null;
                var query6params = new Dictionary<string, object>();
                // Each filled text is written back onto the action object, so every later step
                // reads the substituted text. This must run before ActionQuery5 chooses the
                // sender, ActionQuery4 chooses the report name and the address lists are read.
                if (!string.IsNullOrEmpty(action.ActionQuery))
                    action.ActionQuery = SetStringDataQuery(action.ActionQuery, reportDataSet, userid, entdb, connection,
                        lang, formdata, null, 0, queryparams);
                if (!string.IsNullOrEmpty(action.ActionQuery2))
                    action.ActionQuery2 = SetStringDataQuery(action.ActionQuery2, reportDataSet, userid, entdb,
                        connection, lang, formdata, null, 0, query2params);
                if (!string.IsNullOrEmpty(action.ActionQuery3))
                    action.ActionQuery3 = SetStringDataQuery(action.ActionQuery3, reportDataSet, userid, entdb, connection,
                        lang, formdata, null, 0);
                if (!string.IsNullOrEmpty(action.ActionQuery4))
                    action.ActionQuery4 = SetStringDataQuery(action.ActionQuery4, reportDataSet, userid, entdb, connection,
                        lang, formdata, null, 0, query4params);
                if (!string.IsNullOrEmpty(action.ActionQuery5))
                    action.ActionQuery5 = SetStringDataQuery(action.ActionQuery5, reportDataSet, userid, entdb, connection,
                        lang, formdata, null, 0, query5params);
                if (!string.IsNullOrEmpty(action.ActionQuery6))
                    action.ActionQuery6 = SetStringDataQuery(action.ActionQuery6, reportDataSet, userid, entdb, connection,
                        lang, formdata, null, 0, query6params);
                if (!string.IsNullOrEmpty(action.ActionEditorValue))
                    action.ActionEditorValue = SetStringDataQuery(action.ActionEditorValue, reportDataSet, userid, entdb,
                        connection, lang, formdata, null, 0);


                // ActionQuery5 overrides the sender settings. As a query, it is run and each row
                // overwrites the values, so the last row wins and zero rows keep the configured
                // values.
                if (!string.IsNullOrEmpty(action.ActionQuery5))
                {
                    if (query5params != null)
                    {
                        var dh = Tools.GetDataTableData(action.ActionQuery5, entdb, userid, connection, query5params);
                        for (int i = 0; i < dh.Rows.Count; i++)
                        {
                            // The column positions are fixed: 0 sender address, 1 host, 2
                            // password; optional 3 display name, 4 login name, 5 SSL flag, 6 port.
                            mailfrom = dh.Rows[i][0].ToString();
                            mailHost = dh.Rows[i][1].ToString();
                            mailpassword = dh.Rows[i][2].ToString();

                            mailDisplayName = dh.Columns.Count > 3 ? dh.Rows[i][3].ToString() : mailDisplayName;
                            // With four or fewer columns, the login name becomes the row's sender
                            // address rather than the configured user name.
                            mailUserName = dh.Columns.Count > 4 ? dh.Rows[i][4].ToString() : mailfrom;
                            enableSsl = dh.Columns.Count > 5 ? dh.Rows[i][5].ToString() : enableSsl;
                            mailport = dh.Columns.Count > 6 ? dh.Rows[i][6].ToString() : mailport;
                        }
                    }
                    else
                    {
                        // As plain text, it holds one trimmed value per line, in the same order as
                        // the query columns. Fewer than two lines changes nothing. With exactly
                        // two lines, the password becomes empty and the login name becomes the
                        // first line.
                        var d5 = action.ActionQuery5.Split('\n').Select(s => s.Trim()).ToArray();

                        if (d5.Length >= 2)
                        {
                            mailfrom = d5[0];
                            mailHost = d5[1];
                            mailpassword = d5.Length > 2 ? d5[2] : "";
                            mailDisplayName = d5.Length > 3 ? d5[3] : mailDisplayName;
                            mailUserName = d5.Length > 4 ? d5[4] : mailfrom;
                            enableSsl = d5.Length > 5 ? d5[5] : enableSsl;
                            mailport = d5.Length > 6 ? d5[6] : mailport;
                        }
                    }
                }

                // Convert.ToInt32 throws a FormatException for a port that is not numeric, and the
                // catch returns that as a failed result.
                SmtpClient smtp = new SmtpClient
                {
                    Host = mailHost,
                    Port = Convert.ToInt32(mailport),
                    EnableSsl = false,
                    UseDefaultCredentials = false,
                    Credentials = new NetworkCredential(mailUserName, mailpassword)
                };

                // Only the exact text "1" turns SSL on; values such as "true" leave it off.
                if (enableSsl == "1")
                    smtp.EnableSsl = true;


                MailMessage message = new MailMessage
                {
                    From = new MailAddress(mailfrom, mailDisplayName),
                    IsBodyHtml = true
                };




                string emaillinktext = "";

                // Confirmation links are built only when ActionPrintPreview is set and an open
                // form name is given. Without preview, both link placeholders are later replaced
                // by empty text.
                if (action.ActionPrintPreview)
                {
                 
                    if (!string.IsNullOrEmpty(action.ActioOpenFormName))
                    {

                        var cl = ConfigurationManager.AppSettings["ClientHost"];

                        if (!string.IsNullOrEmpty(confirmationlink))
                            cl = "http://" + confirmationlink +"/";

                        // The query string names the project, form, form element and record.
                        // ActionCalculate and ActionValidation are carried as its user and psw
                        // values.
                        var linktr = "id=" + projectid + "&formname=" + action.ActioOpenFormName + "&formidelem=" +
                                     action.ActionFormElemName + "&recordid=" + id + "&user=" +
                                     action.ActionCalculate + "&psw=" + action.ActionValidation;

                        // The English variant is the same query string with "&lang=eng" appended.
                        var linktreng = linktr + "&lang=eng";

                        // UrlTokenEncode gives URL-safe base64 that ends in a padding-count digit,
                        // so the whole query string travels as the single q value with no further
                        // escaping.
                        var tkntr = HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes(linktr));
                        var tkteng = HttpServerUtility.UrlTokenEncode(Encoding.UTF8.GetBytes(linktreng));

                        var linktr2 = cl + "/Forms/EmailConfirmation?q=" + tkntr;
                        var linkeng2 = cl + "/Forms/EmailConfirmation?q=" + tkteng;

                        // Default link text used when the action sets none.
                        var linktext = string.IsNullOrEmpty(action.ActionLinkText)
                            ? "Onaylamak İçin Tıklayınız."
                            : action.ActionLinkText;

                        // The confirmationlink parameter is reused to hold the finished anchor for
                        // $PMailLink, and emaillinktext holds the anchor for $PEngMailLink.
                        confirmationlink = "<br/> <br/> <a href='" + linktr2 + "'>" + linktext + "</a>";
                        emaillinktext = "<br/> <br/> <a href='" + linkeng2 + "'>" + linktext + "</a>";

                    }

                }
                else
                {
                    // Clears the incoming host text so link placeholders become empty.
                    confirmationlink = "";

                }


                // ActionQuery4 (already filled) names the report to attach. As a query, the last
                // row with a non-empty first column gives the name. If no row does, the name stays
                // the query text itself, for which GetAttachFile finds no layout file and returns
                // null.
                if (!string.IsNullOrEmpty(action.ActionQuery4))
                {
                    var reportname = action.ActionQuery4;

                    if (query4params != null)
                    {

                        var dh = Tools.GetDataTableData(action.ActionQuery4, entdb, userid, connection, query4params);

                        for (int i = 0; i < dh.Rows.Count; i++)
                        {
                            if (string.IsNullOrEmpty(dh.Rows[i][0].ToString()))
                                continue;

                            reportname = dh.Rows[i][0].ToString();


                        }


                    }

                    // ActionValueElem is the export format code. The already loaded reportDataSet
                    // is passed, so the attachment shows the same record data used for the
                    // placeholders, and GetAttachFile builds no data of its own.
                    var attach = GetAttachFile(project, formname, id, reportname, action.ActionValueElem, entdb, connection, userid, reportDataSet, null,actionid);




                    if (attach != null)
                    {
                        // Format "6" renders HTML. That HTML becomes the body, with its link
                        // placeholders filled, instead of being attached. The $-closed placeholder
                        // is replaced before the bare one so no stray "$" is left behind.
                        if (action.ActionValueElem == "6")
                        {
                            StreamReader sr = new StreamReader(attach.ContentStream);
                            string bodyad = sr.ReadToEnd();
                            bodyad = bodyad.Replace("$PMailLink$", confirmationlink);
                            bodyad = bodyad.Replace("$PMailLink", confirmationlink);
                            bodyad = bodyad.Replace("$PEngMailLink$", emaillinktext);
                            bodyad = bodyad.Replace("$PEngMailLink", emaillinktext);
                            message.Body = bodyad;

                        }
                        else
                            message.Attachments.Add(attach);
                    }
                }

                // Each row of the ActionQuery6 result becomes one more attachment, read from its
                // name and content columns.
                if (!string.IsNullOrEmpty(action.ActionQuery6))
                {
                    var attachlist = GetAttachFileQuery(action.ActionQuery6, entdb, connection, userid, query6params);
                    foreach (var c in attachlist)
                    {
                        message.Attachments.Add(c);
                    }
                }



                // The To list comes from the first column of each ActionQuery row, trimmed, and
                // empty cells are skipped. The first address that fails IsValidEmail ends the
                // whole call with a failed result naming that address, and nothing is sent.
                if (queryparams != null)
                {

                    var dh = Tools.GetDataTableData(action.ActionQuery, entdb, userid, connection, queryparams);

                    for (int i = 0; i < dh.Rows.Count; i++)
                    {
                        if (string.IsNullOrEmpty(dh.Rows[i][0].ToString()))
                            continue;

                        var mailaddress = dh.Rows[i][0].ToString().Trim();

                        if (IsValidEmail(mailaddress))
                        {
                            message.To.Add(mailaddress);
                            // Each accepted address is appended with a trailing ";" to the text
                            // returned in Value.
                            maillist += mailaddress + ";";
                        }
                        else
                        {
                            var res = new RecordResult { Result = false, Error = "Hatalı Mail Adresi", Value = mailaddress };
                            return res;
                        }
                    }
                }
                else
                {
                    // A plain address list is split on ";" and each part is trimmed. The raw text
                    // goes into maillist unchanged, so Value shows it as written.
                    var adlist = action.ActionQuery.Split(';');
                    maillist += action.ActionQuery;
                    foreach (var ad in adlist)
                    {
                        if (string.IsNullOrEmpty(ad))
                            continue;

                        var mailaddress = ad.Trim();


                        if (IsValidEmail(mailaddress))
                        {
                            message.To.Add(mailaddress);
                        }
                        else
                        {
                            var res = new RecordResult { Result = false, Error = "Hatalı Mail Adresi", Value = mailaddress };
                            return res;
                        }
                    }
                }





                // The second list goes to Bcc, or to CC when cc is true. A ";" is appended to
                // maillist first so the two lists stay apart. For example, To rows A and B plus
                // one row C give "A;B;;C;".
                if (query2params != null)
                {

                    var dh = Tools.GetDataTableData(action.ActionQuery2, entdb, userid, connection, query2params);

                    if (dh.Rows.Count > 0)
                        maillist += ";";

                    for (int i = 0; i < dh.Rows.Count; i++)
                    {
                        if (string.IsNullOrEmpty(dh.Rows[i][0].ToString()))
                            continue;

                        var mailaddress = dh.Rows[i][0].ToString();

                        // An invalid address here also ends the call before sending, with the
                        // failed result naming that address.
                        if (IsValidEmail(mailaddress))
                        {
                            if (!cc)
                            message.Bcc.Add(mailaddress);
                            else
                            message.CC.Add(mailaddress);

                            maillist += mailaddress + ";";
                        }
                        else
                        {
                            var res = new RecordResult { Result = false, Error = "Hatalı Mail Adresi", Value = mailaddress };
                            return res;
                        }
                    }
                }
                else
                {
                    // The separator is added only when a second list exists, so a mail with only
                    // To addresses returns just the first list's text.
                    if (!string.IsNullOrEmpty(action.ActionQuery2))
                        maillist += ";";

                    var adlist = (action.ActionQuery2 ?? "").Split(';');
                    maillist += action.ActionQuery2;
                    foreach (var ad in adlist)
                    {
                        if (string.IsNullOrEmpty(ad))
                            continue;

                        if (IsValidEmail(ad))
                        {
                            if (!cc)
                            message.Bcc.Add(ad);
                            else
                            message.CC.Add(ad);
                        }
                        else
                        {
                            var res = new RecordResult { Result = false, Error = "Hatalı Mail Adresi", Value = ad };
                            return res;
                        }
                    }
                }





                // The subject is the filled ActionQuery3, and it stays empty when the action sets
                // none.
                message.Subject = action.ActionQuery3;



                // A named template file under Uploads\Email takes priority for the body and
                // replaces an HTML report body set above. The template is filled from the report
                // data with no form values. If the file is missing, the problem is logged and a
                // failed result is returned before anything is sent.
                if (!string.IsNullOrEmpty(action.ActioListValueFiled))
                {
                    var reportpathtxt = approot + "\\Uploads\\Email\\" + action.ActioListValueFiled;
                    if (File.Exists(reportpathtxt))
                    {
                        using (var sr2 = File.OpenText(reportpathtxt))
                        {
                            // Placeholders in the template are filled from reportDataSet and
                            // system values first; the link placeholders are replaced after that
                            // with the anchors built above.
                            string bodyad = SetStringDataQuery(sr2.ReadToEnd(), reportDataSet, userid, entdb, connection, lang);
                            bodyad = bodyad.Replace("$PMailLink$", confirmationlink);
                            bodyad = bodyad.Replace("$PMailLink", confirmationlink);
                            bodyad = bodyad.Replace("$PEngMailLink$", emaillinktext);
                            bodyad = bodyad.Replace("$PEngMailLink", emaillinktext);
                            message.Body = bodyad;
                        }

                    }
                    else
                    {
                        // The error text names the missing path, and Value still reports the
                        // addresses collected so far.
                        var hata = reportpathtxt + " Dizininde Dosya Bulunamadı";
                        Tools.LogYaz(hata, connection, userid);
                        var res = new RecordResult { Result = false, Error = hata, Value = maillist };
                        return res;
                    }
                }
                else
                {

                    // Without a named template, the default template is used unless an HTML report
                    // already supplied the body.
                    if (action.ActionValueElem != "6")
                    {
                        var reportpathtxt = approot + "\\Uploads\\Email\\octopod.html";
                        if (File.Exists(reportpathtxt))
                        {
                            // HtmlDecode turns encoded entities such as &lt; back into markup for
                            // the HTML body. The editor value was filled earlier in its own step,
                            // so it is inserted only after the template has had its own
                            // placeholders filled.
                            var ocon = HttpUtility.HtmlDecode(action.ActionEditorValue) + confirmationlink;
                            using (var sr2 = File.OpenText(reportpathtxt))
                            {
                                string bodyad = SetStringDataQuery(sr2.ReadToEnd(), reportDataSet, userid, entdb, connection,
                                    lang);
                                // $POctopodContent$ is the slot in the default template that
                                // receives the editor content followed by the confirmation link.
                                bodyad = bodyad.Replace("$POctopodContent$", ocon);
                                bodyad = bodyad.Replace("$PMailLink$", confirmationlink);
                                bodyad = bodyad.Replace("$PMailLink", confirmationlink);
                                bodyad = bodyad.Replace("$PEngMailLink$", emaillinktext);
                                bodyad = bodyad.Replace("$PEngMailLink", emaillinktext);
                                message.Body = bodyad;
                            }

                        }
                        else
                        {
                            // With no default template, the body is just the decoded editor value
                            // followed by the link.
                            message.Body = HttpUtility.HtmlDecode(action.ActionEditorValue) + confirmationlink;
                        }
                    }
                }






                // Sending happens only after every address has passed validation. SMTP errors here
                // are caught below and returned along with the collected maillist.
                smtp.Send(message);

                var res2 = new RecordResult { Result = true, Value = maillist };

                return res2;


            }
            catch (Exception ex)
            {
                // Only the exception message is logged and returned; the stack trace is not kept.
                Tools.LogYaz(ex.Message, connection, userid);

                var res = new RecordResult { Result = false, Error = ex.Message, Value = maillist };

                return res;

            }

        }



        /// <summary>
        /// Builds the data set that reports and placeholder filling read from. Tables are added in
        /// this order: "Statik Alanlar" with one row of master user fields, then any extra grid
        /// tables, then the master table, then the detail table. The order matters because
        /// SetStringDataQuery walks tables in order, so the first table holding a column name
        /// supplies its value. Any exception returns an empty data set rather than null.
        /// </summary>
        public static DataSet GetReportDataSet(OctopusProject project, string formname, int id, string query,
            string entdb, string connection, int userid, int masterid = 0,string groupcol="" ,string groupdata ="", Dictionary<string, object> paramlist = null)
        {
            try
            {
                var result = new DataSet();

                var data = new DataTable("Table");
                var detaildata = new DataTable("Table");

                // With a query, the master and detail tables both come from running that query
                // with paramlist. The detail copy is renamed so the two tables can sit in one data
                // set.
                if (!string.IsNullOrEmpty(query))
                {
                    data = ReportService
                        .ReportResult(query, false, entdb, connection, userid, 0, paramlist).ResultTable;
                    detaildata =
                        ReportService
                            .ReportResult(query, false, entdb, connection, userid, 0, paramlist)
                            .ResultTable;
                    detaildata.TableName = "Octopus_Table_Detail";
                }

                else
                {
                    // Without a query, master columns are read for masterid when it is set and for
                    // id otherwise. For example, detail record 40 of master 7 takes its master
                    // values from 7 and its detail rows from 40.
                    data = ReportService.GetFormReportsColumns(project.ProjectID, formname,
                        masterid == 0 ? id : masterid, entdb, connection, userid);
                    detaildata =
                        ReportService.GetFormDetailReportsColumns(project.ProjectID, formname, id, entdb, connection,
                            userid, masterid,groupcol,groupdata);
                }


                // Created even when there is no master row; in that case it stays without columns
                // or rows.
                var dt = result.Tables.Add("Statik Alanlar");


                // FiledType decides where each user-defined field lands: 1 fills the single static
                // row, 0 adds columns to every detail row, and 2 adds whole tables.
                var userfields = ReportService.GetReportsUserColumns(project.ProjectID, formname, connection, userid);



                if (data.Rows.Count > 0)
                {
                    // Only the first master row feeds the user-field calculations, with each value
                    // turned into text by column name.
                    var masterdict = data.Rows[0].Table.Columns.Cast<DataColumn>().ToDictionary(col => col.ColumnName,
                        col => data.Rows[0][col.ColumnName].ToString());

                    var mkolons = new List<string>();
                    foreach (DataColumn col in data.Columns)
                        mkolons.Add(col.ColumnName);
                    var dkolons = new List<string>();
                    foreach (DataColumn col in detaildata.Columns)
                        dkolons.Add(col.ColumnName);

                    var masteruserdata = ReportService.GetReportsUserData(userfields.Where(p => p.FiledType.Equals(1)).ToList(),
                        masterdict,
                        mkolons, entdb, connection, userid);


                    // The static table gets one column for every column of every returned table. A
                    // name repeated across those tables makes Columns.Add throw, and the whole
                    // method then falls back to the empty data set.
                    var dr = dt.NewRow();

                    //Master Data Statik
                    foreach (DataTable masterdata in masteruserdata.Tables)
                    {
                        for (int i = 0; i < masterdata.Columns.Count; i++)
                        {
                            dt.Columns.Add(masterdata.Columns[i].ColumnName, masterdata.Columns[i].DataType);
                            // A returned table with no rows still adds its column, but the value
                            // stays DBNull.
                            if (masterdata.Rows.Count > 0)
                                dr[masterdata.Columns[i].ColumnName] = masterdata.Rows[0][masterdata.Columns[i].ColumnName];
                        }


                    }

                    dt.Rows.Add(dr);




                    // Detail user fields are computed once per detail row from that row's own
                    // values and written back into the same row.
                    if (userfields.Where(p => p.FiledType.Equals(0)).ToList().Count > 0)
                    {
                        //Detail Data Dinamik
                        foreach (DataRow row in detaildata.Rows)
                        {

                            var dictionary = row.Table.Columns.Cast<DataColumn>().ToDictionary(col => col.ColumnName,
                                col => row[col.ColumnName].ToString());

                            var detailuserdata = ReportService.GetReportsUserData(userfields.Where(p => p.FiledType.Equals(0)).ToList(),
                               dictionary,
                                dkolons, entdb, connection, userid);


                            foreach (DataTable dtdd in detailuserdata.Tables)
                            {
                                for (int i = 0; i < dtdd.Columns.Count; i++)
                                {
                                    // A column is added to the detail table only the first time it
                                    // appears, so later rows reuse it.
                                    if (!detaildata.Columns.Contains(dtdd.Columns[i].ColumnName))
                                        detaildata.Columns.Add(dtdd.Columns[i].ColumnName,
                                            dtdd.Columns[i].DataType);

                                    if (dtdd.Rows.Count > 0)
                                        row[dtdd.Columns[i].ColumnName] = dtdd.Rows[0][dtdd.Columns[i].ColumnName];

                                }
                            }
                        }

                      
                    }


                    //Master Data Statik Coklu Datagrid

                    if (userfields.Where(p => p.FiledType.Equals(2)).ToList().Count > 0)
                    {

                        // Grid-type fields are computed once from the master values, and each
                        // result becomes its own table in the data set.
                        var multigriduserdata =
                            ReportService.GetReportsUserData(userfields.Where(p => p.FiledType.Equals(2)).ToList(),
                                masterdict,
                                mkolons, entdb, connection, userid);

                        //Multigrid Datatable
                        foreach (DataTable multidt in multigriduserdata.Tables)
                        {
                            // Copied because a DataTable already owned by another DataSet cannot
                            // be added to a second one.
                            result.Tables.Add(multidt.Copy());
                        }

                    }







                }


                result.Tables.Add(data);
                result.Tables.Add(detaildata);


                return result;
            }
            catch (Exception)
            {
                return new DataSet("new");
            }




        }



        /// <summary>
        /// Loads the layout ClientPath\Uploads\ReportFiles\&lt;ProjectID&gt;\&lt;filename&gt;.repx,
        /// binds it to data and exports it into a memory stream as a mail attachment. A missing
        /// file is logged and returns null, which callers treat as "no attachment". Exceptions are
        /// not caught here and reach the caller.
        /// </summary>
        public static Attachment GetAttachFile(OctopusProject project, string formname, int id, string filename, string fileformat
            ,string entdb,string connection,int userid,DataSet reportDataSet = null,dynamic griddatadynamic = null,string actionid = null)
        {

            #region Active Report

            XtraReport report = new XtraReport();
            var approot = ConfigurationManager.AppSettings["ClientPath"];
            var reportpath = approot + "\\Uploads\\ReportFiles\\" + project.ProjectID + "\\" + filename + ".repx";
                if (File.Exists(reportpath))
                {
                    report.LoadLayout(reportpath);
                }
                else
                {
                    Tools.LogYaz(reportpath + " Dizininde Dosya Bulunamadı", connection, userid);

                    return null;
                }





            var query = "";

            // When actionid is given, that action's ActionQuery is filled from griddatadynamic.
            // The result is used only if no data set was passed; an empty result becomes null, so
            // form data is loaded instead.
            if (actionid != null)
            {
                var action = project.Detail.Actions.FirstOrDefault(p => p.ActionID.Equals(actionid));

                query =  SetStringDataQueryGrid(action.ActionQuery, griddatadynamic,connection,entdb,userid);

            }

             // Wrapping the data set in an ObjectDataSource named "FieldList" is how the report
             // layout gets its fields.
             ObjectDataSource ds = new ObjectDataSource
                {
                    DataSource = reportDataSet ?? GetReportDataSet(project, formname, id, query == "" ? null : query, entdb, connection, userid),
                    Name = "FieldList"
                };

                report.DataSource = ds;



            MemoryStream ms = new MemoryStream();

            var format = "pdf";

            // An empty format exports PDF here, and the switch then matches no case. A code
            // outside 1 to 9 exports nothing, which leaves an empty stream named with ".pdf".
            if (string.IsNullOrEmpty(fileformat))
                report.ExportToPdf(ms);


            switch (fileformat)
            {
                case "1":
                    format = "pdf";
                    report.ExportToPdf(ms);
                    break;
                case "2":
                    format = "xls";
                    report.ExportToXls(ms);
                    break;
                case "3":
                    format = "xlsx";
                    report.ExportToXlsx(ms);
                    break;
                case "4":
                    format = "rtf";
                    report.ExportToRtf(ms);
                    break;
                case "5":
                    format = "mht";
                    report.ExportToMht(ms);
                    break;
                case "6":
                format = "html";
                    report.ExportToHtml(ms);
                    break;
                case "7":
                    format = "txt";
                    report.ExportToText(ms);
                    break;
                case "8":
                    format = "csv";
                    report.ExportToCsv(ms);
                    break;
                case "9":
                    format = "png";
                    report.ExportToImage(ms);
                    break;
            }


                if (!string.IsNullOrEmpty(report.DisplayName))
                {
                    // Placeholders in DisplayName are filled from the bound data set with no
                    // language. This runs after the export, so it only changes the attachment's
                    // file name.
                    report.DisplayName = SetStringDataQuery(report.DisplayName, (DataSet)ds.DataSource, userid, entdb, connection, "");
                }

                // The stream is rewound because the export leaves its position at the end, and
                // Attachment reads from the current position.
                ms.Seek(0, SeekOrigin.Begin);

            var name = (string.IsNullOrEmpty(report.DisplayName)? "Document" : report.DisplayName) + ".";


            // The MIME type is built from the extension. For example, DisplayName "Order $PNo"
            // with No = 15 and format "2" gives "Order 15.xls" with type "application/xls".
            return new Attachment(ms, name + format, "application/" + format);

            #endregion

        }


        /// <summary>
        /// Runs the query and turns each result row into an attachment, with column 0 as the file
        /// name and column 1 as the file content in bytes. A query error returns an empty list. A
        /// content cell that is not a byte array throws an InvalidCastException to the caller.
        /// </summary>
        public static IList<Attachment> GetAttachFileQuery(string query,string entdb,string connection,int userid, Dictionary<string, object> paramlist = null)
        {
            var data = ReportService.ReportResult(query, false, entdb, connection, userid,1, paramlist);

            var attach = new List<Attachment>();


            if (data.HasError) return attach;
            
            for (int i = 0; i < data.ResultTable.Rows.Count; i++)
            {
                var row = data.ResultTable.Rows[i];

                var filebyte = (byte[]) row[1];


                // Each attachment gets its own memory stream over the row's bytes, and the stream
                // stays open for as long as the message needs it.
                Attachment mailAttachment = new Attachment(new MemoryStream(filebyte), row[0].ToString());

                attach.Add(mailAttachment);

            }

            return attach;
        }





        /// <summary>
        /// Fills $P placeholders in text and returns the result. Filling runs in a fixed order:
        /// field definitions with form values, then plain form keys, then data set columns from row
        /// rowindex, then the EntDb, ActiveUser and ActiveLang values. Wherever both forms occur,
        /// "$P" + name + "$" is replaced before the bare "$P" + name, so the closing "$" is not
        /// left behind. An exception returns the text as far as it was filled.
        /// </summary>
        public static string SetStringDataQuery(string query,DataSet data,int userid,string entdb,string connection,string lang = "", Dictionary<string, string> formlist = null,
            IEnumerable<OctopusItems> field = null,int rowindex = 0, Dictionary<string, object> paramlist = null)
        {
            var writtenQuery = query;
            try
            {
                // A text run as SQL (paramlist given) takes the values as parameters, which leaves the plain Replace lines nothing
                // to find ("$P" + name + "$" first, as below); a 'return' one takes the text put in, its quotes doubled.
                var sqlparams = writtenQuery.Contains("return") ? null : paramlist;

                // Form and data values are filled only when a placeholder is present; the system
                // values below are checked on their own.
                if (query.Contains("$P"))
                {


                    if (formlist != null)
                    {
                        if (field != null)
                        {
                            // Each defined field takes its form value, or the default for its type
                            // when the form lacks it, converted by ConvertToDbValue according to
                            // the field type. A type 7 field with a companion "_Text" entry also
                            // fills "$P<user name>_Text$" with that text converted as type 2.
                            foreach (var item in field)
                            {
                                var value = formlist.ContainsKey(item.FieldName)
                                    ? formlist[item.FieldName]
                                    : DatabaseService.GetDbDefaultValue(item.FieldType);

                                if (item.FieldType == 7)
                                {
                                    if (formlist.ContainsKey(item.FieldName + "_Text"))
                                    {
                                        value = formlist[item.FieldName + "_Text"];


                                        query = query.Replace("$P" + item.FieldUserName + "_Text$",
                                            DatabaseService.ConvertToDbValue(value, 2, lang, false));

                                    }

                                }

                                query = query.Replace("$P" + item.FieldUserName + "$",
                                    DatabaseService.ConvertToDbValue(value, item.FieldType,lang,false));
                            }

                            // The second pass fills only the open "$P<user name>_Text" form. For a
                            // type 7 field with a "_Text" entry it uses the display text; for
                            // other fields it uses the field's own converted value.
                            foreach (var item in field)
                            {
                                var value = formlist.ContainsKey(item.FieldName)
                                    ? formlist[item.FieldName]
                                    : DatabaseService.GetDbDefaultValue(item.FieldType);

                                if (item.FieldType == 7)
                                {
                                    if (formlist.ContainsKey(item.FieldName + "_Text"))
                                    {
                                        value = formlist[item.FieldName + "_Text"];


                                        query = query.Replace("$P" + item.FieldUserName + "_Text",
                                            DatabaseService.ConvertToDbValue(value, 2, lang, false));

                                    }

                                }

                                query = query.Replace("$P" + item.FieldUserName + "_Text",
                                    DatabaseService.ConvertToDbValue(value, item.FieldType, lang, false));
                            }


                        }


                        foreach (var item in formlist)
                        {
                            // SetQueryValue runs whenever a parameter list was supplied, but it
                            // receives sqlparams, which is null for "return" texts.
                            if (paramlist != null) query = ReportService.SetQueryValue(query, item.Key + "$", item.Value, sqlparams);
                            query = query.Replace("$P" + item.Key + "$", item.Value);
                        }

                        foreach (var item in formlist)
                        {
                            if (paramlist != null) query = ReportService.SetQueryValue(query, item.Key, item.Value, sqlparams);
                            query = query.Replace("$P" + item.Key, item.Value);
                        }

                    }
                    // Only tables with rows take part, and values come from row rowindex. A
                    // rowindex past a table's last row throws, and the catch returns the partly
                    // filled text. DBNull values become empty text through ToString.
                    foreach (DataTable dtdd in data.Tables)
                    {
                        if (dtdd.Rows.Count > 0)
                        {

                            foreach (DataColumn col in dtdd.Columns)
                            {
                                if (paramlist != null) query = ReportService.SetQueryValue(query, col.ColumnName + "$", dtdd.Rows[rowindex][col].ToString(), sqlparams);
                                query = query.Replace("$P" + col.ColumnName + "$", dtdd.Rows[rowindex][col].ToString());
                            }

                            foreach (DataColumn col in dtdd.Columns)
                            {
                                if (paramlist != null) query = ReportService.SetQueryValue(query, col.ColumnName, dtdd.Rows[rowindex][col].ToString(), sqlparams);
                                query = query.Replace("$P" + col.ColumnName, dtdd.Rows[rowindex][col].ToString());
                            }
                        }

                    }
                }





                if (query.Contains("$PEntDb"))
                {
                    // For example, with entdb "Sales", "select * from $PEntDb$.dbo.T" becomes
                    // "select * from Sales.dbo.T".
                    query = query.Replace("$PEntDb$", entdb);
                    query = query.Replace("$PEntDb", entdb);
                }

                if (query.Contains("$PActiveUser"))
                {
                    query = query.Replace("$PActiveUser$", userid.ToString());
                    query = query.Replace("$PActiveUser", userid.ToString());
                }

                if (query.Contains("$PActiveLang"))
                {
                    query = query.Replace("$PActiveLang$", lang);
                    query = query.Replace("$PActiveLang", lang);
                }

                // The check reads the text as it was passed in, so "return" appearing only in
                // filled-in values does not trigger evaluation through Tools.GetIfStateValue.
                if(writtenQuery.Contains("return"))
                {
                    query = Tools.GetIfStateValue(query, userid, connection);
                }
                
                return query;
            }
            catch (Exception)
            {
                // query was reassigned step by step inside the try, so this returns whatever had
                // been filled before the failure.
                return query;
            }
        }



        /// <summary>
        /// Fills placeholders from a dynamic object that enumerates as string–object pairs. Unlike
        /// SetStringDataQuery, $PEntDb is filled before the data values, and user and language
        /// placeholders are not filled. A null data object or a null value throws during
        /// enumeration or ToString, and the partly filled text is returned.
        /// </summary>
        public static string SetStringDataQueryGrid(string query, dynamic data, string connection, string entdb, int userid)
        {
            var writtenQuery = query;
            try
            {
                if (query.Contains("$PEntDb"))
                {
                    query = query.Replace("$PEntDb$", entdb);
                    query = query.Replace("$PEntDb", entdb);
                }

                if (query.Contains("$P"))
                {

                    foreach (KeyValuePair<string, object> item in data)
                    {

                        query = query.Replace("$P" + item.Key + "$", item.Value.ToString());
                    }

                    foreach (KeyValuePair<string, object> item in data)
                    {
                        query = query.Replace("$P" + item.Key, item.Value.ToString());
                    }

                }

                if (writtenQuery.Contains("return"))
                {
                    query = Tools.GetIfStateValue(query, userid, connection);
                }


                return query;
            }
            catch (Exception)
            {
                return query;
            }
        }



        /// <summary>
        /// Sends a mail using only the configured sender settings. mailbcc is a ";" list whose
        /// first entry becomes the To address, and every non-empty entry, the first included, is
        /// also added as Bcc. Returns true after the send step and false after any logged
        /// exception, including a null mailbcc.
        /// </summary>
        public static bool MailGonderYeni(string konu, string icerik, string mailbcc,  OctopusProject project,
            string formname, int DocumentID, bool attach, string filename, string attachformat,
            string entdb, string connection, int userid, bool confirm = true, int flowid = 0, string maillinktext = "",
            IList<Attachment> attachlist = null)
        {
            try
            {

                SmtpClient smtp = new SmtpClient();
                MailMessage message = new MailMessage();


                string mailHost = ConfigurationManager.AppSettings["MailHost"];
                string mailfrom = ConfigurationManager.AppSettings["Mail"];
                string mailpassword = ConfigurationManager.AppSettings["MailPasWord"];
                var ConfirmationPageLink = ConfigurationManager.AppSettings["ClientHost"];
                string enableSsl = ConfigurationManager.AppSettings["MailSsl"] ?? "0";
                string mailport = ConfigurationManager.AppSettings["MailPort"] ?? "587";
                string mailDisplayName = ConfigurationManager.AppSettings["MailDisplayName"] ?? "";
                string mailUserName = ConfigurationManager.AppSettings["MailUserName"] ?? "";

                if (string.IsNullOrEmpty(mailUserName))
                    mailUserName = mailfrom;


                smtp.Host = mailHost;
                smtp.Port = Convert.ToInt32(mailport);
                smtp.EnableSsl = false;
                smtp.UseDefaultCredentials = false;
                if (enableSsl == "1")
                    smtp.EnableSsl = true;
                smtp.Credentials = new NetworkCredential(mailUserName, mailpassword);



                // Only the text before the first ";" is used; a leading ";" makes it empty, and
                // MailAddressCollection.Add rejects an empty string by throwing.
                var mailTo = mailbcc.Split(';')[0];




                message.From = new MailAddress(mailfrom, mailDisplayName);
                message.IsBodyHtml = true;
                message.Subject = konu;


                // The default link opens the confirmation page for the record. With a flowid, the
                // link opens a new form in that flow instead.
                var confirmlink = ConfirmationPageLink + "/Forms/Confirmation?id=" + project.ProjectID + "&formname=" +
                                  formname + "&recordid=" + DocumentID;


                if (flowid > 0)
                    confirmlink = ConfirmationPageLink + "/Forms/NewForm?id=0&projectid=" + project.ProjectID +
                                  "&formname=" + formname + "&recordid=" + DocumentID + "&flowid=" + flowid;

                maillinktext = string.IsNullOrEmpty(maillinktext) ? "Onaylamak İçin Tıklayınız." : maillinktext;

                // confirm false leaves the visible link out. A flowid also removes it, although
                // $PMailLink below still receives the bare URL.
                var confirmationpage = confirm
                    ? "<br/> <br/> <a href='" + confirmlink + "'>" + maillinktext + "</a>"
                    : "";

                if (flowid > 0)
                    confirmationpage = "";

                var approot = ConfigurationManager.AppSettings["ClientPath"];

                var templatepath = approot + "\\Uploads\\Email\\octopod.html";

                if (File.Exists(templatepath))
                {
                    using (var sr = File.OpenText(templatepath))
                    {
                        // The template is filled with an empty data set and "tr-TR", so only
                        // $PEntDb, $PActiveUser and $PActiveLang change, the last becoming
                        // "tr-TR".
                        var bodya = SetStringDataQuery(sr.ReadToEnd(), new DataSet("new"), userid, entdb, connection, 
                            "tr-TR");
                        bodya = bodya.Replace("$POctopodContent$", icerik + confirmationpage);
                        // Here $PMailLink receives the bare URL, whereas in SendEmail it receives
                        // a full anchor.
                        bodya = bodya.Replace("$PMailLink$", confirmlink);
                        bodya = bodya.Replace("$PMailLink", confirmlink);
                        message.Body = bodya;
                    }

                }
                else
                {
                    message.Body = icerik + confirmationpage;


                }
                message.To.Add(mailTo);

                var bcclist = mailbcc.Split(';');

                foreach (var bccad in bcclist)
                {
                    if (string.IsNullOrEmpty(bccad))
                        continue;


                    message.Bcc.Add(bccad);
                }





                if (attach)
                {
                    // No data set or action is passed, so GetAttachFile loads the form data for
                    // DocumentID itself.
                    var attachment = GetAttachFile(project, formname, DocumentID, filename, attachformat,entdb, connection, userid);





                    if (attachment != null)
                    {
                        // An HTML report ("6") replaces the whole body built above, template
                        // included, rather than being attached.
                        if (attachformat == "6")
                        {
                            StreamReader sr2 = new StreamReader(attachment.ContentStream);
                            string bodyad = sr2.ReadToEnd();
                            bodyad = bodyad.Replace("$PMailLink$", confirmlink);
                            bodyad = bodyad.Replace("$PMailLink", confirmlink);
                            message.Body = bodyad;

                        }
                        else
                            message.Attachments.Add(attachment);
                    }
                }

                if (attachlist != null)
                {
                    foreach (var a in attachlist)
                        message.Attachments.Add(a);
                }


                if (message.To.Count != 0)
                    smtp.Send(message);

                return true;
            }
            catch (Exception ex)
            {
                Tools.LogYaz("MailGonderYeni - " + ex.Message, connection, userid);
                return false;
            }
        }

        /// <summary>
        /// Sends one plain HTML mail from the configured sender with no display name. An empty
        /// address returns false without trying. The address string goes to
        /// MailAddressCollection.Add, which also accepts several comma-separated addresses.
        /// Exceptions are logged and return false.
        /// </summary>
        public static bool MailGonderYeni(string konu, string icerik, string mail, string connection, int userid)
        {
            try
            {

                if (string.IsNullOrEmpty(mail))
                    return false;

                SmtpClient smtp = new SmtpClient();
                MailMessage message = new MailMessage();


                string mailHost = ConfigurationManager.AppSettings["MailHost"];
                string mailfrom = ConfigurationManager.AppSettings["Mail"];
                string mailpassword = ConfigurationManager.AppSettings["MailPasWord"];

                string enableSsl = ConfigurationManager.AppSettings["MailSsl"] ?? "0";
                string mailUserName = ConfigurationManager.AppSettings["MailUserName"] ?? "";

                string mailport = ConfigurationManager.AppSettings["MailPort"] ?? "587";


                if (string.IsNullOrEmpty(mailUserName))
                    mailUserName = mailfrom;

                // SmtpClient starts with SSL off, so only a setting of exactly "1" turns it on.
                if (enableSsl == "1")
                    smtp.EnableSsl = true;




                smtp.Host = mailHost;
                smtp.Port = Convert.ToInt32(mailport);
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = new NetworkCredential(mailUserName, mailpassword);

                message.From = new MailAddress(mailfrom);
                message.IsBodyHtml = true;
                message.Subject = konu;
                message.Body = icerik;

                message.To.Add(mail);


                smtp.Send(message);


                return true;
            }
            catch (Exception ex)
            {
                Tools.LogYaz("MailGonderYeni - " + ex.Message, connection, userid);
                return false;
            }
        }

        /// <summary>
        /// Saves every log entry in one transaction. The first save reporting ResultInt 0 rolls
        /// back all entries and returns false, and an exception also rolls back and logs. An empty
        /// list commits nothing and returns true.
        /// </summary>
        public static bool SaveLog(IList<OctopusMailLogs> list, string connection, int userid)
        {
            var repository = new Repository<OctopusMailLogs>(connection);

            try
            {
                repository.dbprovider.ConTranOpen();

                foreach (var l in list)
                {

                    var save = repository.Save(l, false);
                    if (save.ResultInt == 0)
                    {
                        repository.dbprovider.ConTranRollBack();
                        return false;
                    }
                }

                repository.dbprovider.ConTranCommit();
                return true;
            }
            catch (Exception ex)
            {
                repository.dbprovider.ConTranRollBack();
                Tools.LogYaz(ex.Message, connection, userid);
                return false;
            }
        }

        /// <summary>
        /// Accepts a local part of word characters, dots, hyphens and plus signs, then "@", one
        /// label, then at least one dot part of two or more word characters. A final part of one
        /// character, or no dot part at all, fails. A new Regex is built on every call, and a null
        /// input throws ArgumentNullException.
        /// </summary>
        public static bool IsValidEmail(string InputEmail)
        {
            var re = new Regex(@"^([\w\.\-\+]+)@([\w\-]+)((\.(\w){2,})+)$");

            var match = re.Match(InputEmail);
            return match.Success;

        }




        /// <summary>
        /// Reads the log entries for one project, form and record; any error is logged and returns
        /// an empty list.
        /// </summary>
        public static IList<OctopusMailLogs> GetMailLogs(int projectid, string formname, int id,string connection,int userid)
        {
            try
            {
                var repository = new Repository<OctopusMailLogs>(connection);
                // Doubling single quotes keeps the form name inside its SQL string literal, so
                // "it's" becomes "it''s". A null name gives FormName = ''.
                var safeformname = formname == null ? null : formname.Replace("'", "''");
                var get = repository.GetAll("", "ProjectID = " + projectid + " and FormName = '" + safeformname + "' and MasterID = " + id + "");

                return get.ResultList;
            }
            catch (Exception ex)
            {
                Tools.LogYaz(ex.Message, connection, userid);
                return new List<OctopusMailLogs>();
            }

        }


        /// <summary>
        /// Expects ids with one trailing character to drop, such as "3,5,8," becoming "3,5,8".
        /// After trimming, only digits, commas and whitespace may remain, otherwise it returns
        /// false. An empty input makes Remove throw, which also returns false. Returns true only
        /// when at least one row was deleted.
        /// </summary>
        public static bool DeleteMailLog(string ids,string connection)
        {
            try
            {
                ids = ids.Remove(ids.Length - 1, 1);
                if (!Regex.IsMatch(ids, @"^[0-9,\s]+$"))
                    return false;
                var repo = new Repository<OctopusMailLogs>(connection);
                var del = repo.Delete("Delete OCTOPOD_MAIL_LOGS where LID in ("+ids+")");

                return del.ResultInt > 0;

            }
            catch (Exception)
            {

                return false;
            }
        }
    }
}
