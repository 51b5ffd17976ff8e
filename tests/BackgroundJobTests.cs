/*
 * Runs the background Job end to end against the database in the "connection" setting, a small
 * POP3 mailbox served here, and an SMTP sink. Each test builds its own project, users and
 * assistants through helpers that write straight to the repositories, with names from Unique so
 * that rows from different tests stay apart. Assistants are driven by Run, which calls
 * Job.RunAssistant and then switches them off. Workflow reminders are driven by StartJob and then
 * Tick, which calls the timer handler directly by reflection. Sent mails are found by a marker in
 * their raw text and parsed with MimeKit, and database effects are checked with SQL counts.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using MimeKit;
using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.ModelService;
using TELLERA.Repository.Classes;
using Xunit;

namespace Tellera.Manager.Service.Tests
{
    /// <summary>The background Job (mail assistants, workflow reminders, report attachments); mails go to the sink on MailPort 2526.</summary>
    public class BackgroundJobTests
    {
        /// <summary>
        /// Shared by the Pop3Box listener and the MailPort default in MakeAssistant, so assistants
        /// poll this box unless a test changes the port.
        /// </summary>
        private const int Pop3Port = 2110;
        /// <summary>
        /// Connection string passed to every repository, report query and Job call in these tests.
        /// </summary>
        private static readonly string Con = ConfigurationManager.AppSettings["connection"];

        /// <summary>
        /// xUnit makes a new instance for each test, so TestEnvironment.Start is called before
        /// every test.
        /// </summary>
        public BackgroundJobTests() => TestEnvironment.Start();

        [Fact]
        public void MailAssistantReadsThePop3BoxIntoTheFormAndRunsItsMailAction()
        {
            // The marker becomes the action's ID and its ActionQuery3, and Sent looks for it to
            // pick out the mail this action sends.
            var marker = Unique("Report");
            var p = MakeProject("Inbox", null, new OctopusActions
            {
                ActionID = marker, Action = "7", ActionType = "13", ActionQuery = "boss@example.com", ActionQuery2 = "", ActionQuery3 = marker,
                ActionQuery4 = "Offer", ActionValueElem = "8" // the report Offer.repx as CSV
            });
            // With the record's subject "Offer 7" substituted for $PMSubject, this display name
            // gives the attachment name "Offer Offer 7.csv" checked below.
            WriteReport(p, "Offer $PMSubject");
            using (var sink = new SmtpSink())
            using (var box = new Pop3Box("pw", Mail("MAILER-DAEMON@localhost", "Undelivered"),
                       Mail("ann@example.com", "Offer 7", "note.txt", "text/html", "<html><body><p>Hello</p></body></html>")))
            {
                // SaveAfterRunAction is set so that the taken mail is stored as a form row. Cc and
                // Bcc are blanked because the incoming mail has neither header.
                Run(1, MakeAssistant(p, 0, a => { a.MailPassword = "pw"; a.MailCc = a.MailBcc = ""; a.SaveAfterRunAction = true; }));
                Assert.Empty(box.Messages); // the bounce is dropped, the mail is taken
                Assert.Equal("Offer Offer 7.csv", Parse(Sent(sink, marker).Single()).Attachments.Single().ContentType.Name);
            }
            // Single fails if the bounce was stored too, so this also checks that only the real
            // mail reached the table.
            var row = Query("select * from " + p.Table).Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("Offer 7|ann@example.com|inbox@localhost", row["MSubject"] + "|" + row["MFrom"] + "|" + row["MTo"]);
            Assert.Contains("<p>Hello</p>", WebUtility.HtmlDecode(row["MBody"].ToString()));
            var id = row["UserTableID"].ToString();
            Assert.Equal(1, Count("select count(*) from OCTOPOD_FILES where FileName = 'note.txt' and TableID = " + id + " and ProjectID = " + p.Id));
            // The attachment from Mail has the body "attached text". It is expected on disk under
            // the project ID, the form name and the new row's UserTableID.
            Assert.Equal("attached text", File.ReadAllText(Path.Combine(ClientPath, "Uploads/MailService/0", p.Id.ToString(), p.Form, id, "note.txt")));
        }

        [Fact]
        public void AssistantsMailEachRowAndRunTheirQueryOncePerInterval()
        {
            using (var sink = new SmtpSink())
            {
                // Type 1 runs SqlQuery2 and sends one mail for each row, filling $PAddr and $PNm
                // from that row's Addr and Nm columns.
                var mailer = MakeAssistant(null, 1, x =>
                {
                    x.SqlQuery2 = "select 'r1@example.com' as Addr, 'One' as Nm union all select 'r2@example.com', 'Two returned'";
                    x.MailTo = "$PAddr"; x.MailCc = x.MailBcc = ""; x.MailSubject = x.AssistantName + " $PNm"; x.MailContent = "Dear $PNm";
                });
                // Interval 60 keeps the query from running again within the same Job unless its
                // last run is moved back.
                var query = MakeAssistant(null, 2, x => x.WorkingInterval = 60);
                // SqlQuery3 is written with SQL afterwards because it refers to the assistant's
                // own ID, which exists only after the save.
                Exec("update OCTOPOD_ASSISTANT set SqlQuery3 = 'update OCTOPOD_ASSISTANT set WorkingInterval = WorkingInterval + 1 where AssistantID = " +
                     query.AssistantID + "' where AssistantID = " + query.AssistantID);
                // The second run is within both intervals; before the third the query's last run is put two hours back, so it runs
                // again, and the fourth waits a whole interval anew.
                Run(4, (job, i) => { if (i == 2) LastRuns(job)[query.AssistantID] = DateTime.Now.AddHours(-2); }, mailer, query);
                Assert.Equal(new[] { "r1@example.com One", "r2@example.com Two returned" }, Sent(sink, mailer.AssistantName).Select(Parse)
                    .Select(m => m.To.Mailboxes.Single().Address + " " + m.Subject.Substring(mailer.AssistantName.Length + 1)).OrderBy(s => s));
                // The query ran on passes 0 and 2 only. Each run adds one to the interval, so it
                // goes 60 -> 61 -> 62.
                Assert.Equal(62, Count("select WorkingInterval from OCTOPOD_ASSISTANT where AssistantID = " + query.AssistantID));
            }
        }

        [Fact]
        public void WrongPop3PasswordIsReportedByMailAndKeepsTheMail()
        {
            var p = MakeProject("Inbox");
            using (var sink = new SmtpSink())
            using (var box = new Pop3Box("right", Mail("bob@example.com", "Kept")))
            {
                // The box accepts only "PASS right", so the login gets -ERR and nothing is
                // retrieved or deleted.
                var a = MakeAssistant(p, 0, x => x.MailPassword = "wrong");
                Run(1, a);
                var mail = Parse(Sent(sink, a.AssistantName).Single());
                // The error mail is sent to the assistant's ErrorEmail, and Sent finds it by the
                // assistant's name.
                Assert.Equal("Octopod Assistant Error errors@example.com", mail.Subject + " " + mail.To.Mailboxes.Single().Address);
                Assert.Single(box.Messages);
            }
        }

        [Fact]
        public void MailThatCannotBeStoredStaysInTheBoxAndLaterSavesReachTheFile()
        {
            // FieldOnlyForm and the missing connection leave the a6 flow with no step to go to.
            var p = MakeProject("Start", new OctopusWorkFlow { FieldType = "a6", FieldName = Unique("Start"), FieldOnlyForm = true }); // no first step
            using (var box = new Pop3Box("pw", Mail("ann@example.com", "Order 8")))
            {
                Run(1, MakeAssistant(p, 0, a => a.MailPassword = "pw")); // starting the flow fails
                // A form name that is not in the project is the second way the store can fail;
                // both runs must leave the message in the box.
                Run(1, MakeAssistant(p, 0, a => { a.MailPassword = "pw"; a.FormName = "NoSuchForm"; }));
                Assert.Single(box.Messages);
            }
            // A row inserted after the failed runs is still readable from the form's table.
            Assert.Equal("Later", Assert.Single(TestEnvironment.FromFile("TELLERA_OCTOPOD", "select MSubject from " + p.Table + " where UserTableID = " + Doc(p, "Later"))));
            Assert.Equal(0, Count("select count(*) from " + p.Table + " where MSubject = 'Order 8'"));
        }

        [Fact]
        public void WorkflowRemindersGoOutUntilTheCapThenCustomUsersAreAdded()
        {
            var approver = MakeUser(); var extra = MakeUser();
            // The custom-user query returns the extra user's ID only for records whose subject
            // starts with "Order 12"; the cap is 2.
            var step = Step(Unique("Remind"), 2, "select " + extra.UserID + " where $PMSubject like 'Order 12%'");
            var p = MakeProject("Flow", step);
            var doc = Doc(p, "Order 12 returned");
            // The flow row with user 0 is the one the reminder records point to through
            // InfoProsesID; the row for the approver decides who gets mailed.
            var pending = AddFlow(p, doc, step.FieldName, 0);
            AddFlow(p, doc, step.FieldName, approver.UserID);
            // One reminder went out two days ago, so the next is due; the cap is two.
            Job.CheckInfoTable(Con);
            new Repository<OctopodInformation>(Con).Save(new OctopodInformation { InfoDateTime = DateTime.Now.AddDays(-2), InfoProsesID = pending });
            // infos counts reminders sent for the pending flow, and added counts flow rows the
            // custom query has made for the extra user.
            var infos = "select count(*) from OCTOPOD_INFORMATION where InfoProsesType = 0 and InfoProsesID = " + pending;
            var added = "select count(*) from OCTOPOD_WORK_FLOWS where FlowFormName = '" + p.Form + "' and FlowUserID = " + extra.UserID;
            using (var sink = new SmtpSink())
            {
                var job = StartJob();
                Tick(job);
                var mail = Parse(Sent(sink, step.FieldName).Single());
                Assert.Equal(approver.UserEmail, mail.To.Mailboxes.Single().Address);
                Assert.Contains("Please approve Order 12 returned", mail.HtmlBody);
                // The seeded reminder plus the one just sent make 2, which reaches the cap.
                Assert.Equal(2, Count(infos));

                Tick(job); // the newest reminder is not a minute old yet
                Assert.Equal(0, Count(added));

                // Putting every reminder two days back makes the next one due again, so the cap is
                // the only thing that stops a third mail.
                Exec("update OCTOPOD_INFORMATION set InfoDateTime = GETDATE() - 2 where InfoProsesID = " + pending);
                Tick(job); // past the cap the step's query adds a user, who is mailed
                Assert.Equal(1, Count(added));
                Assert.Single(Sent(sink, extra.UserEmail));

                Tick(job); // the document is done with reminders
                Assert.Equal(1, Count(added));
            }
        }

        [Fact]
        public void EachDocumentsReminderGoesToItsApproversFilledFromItsRecord()
        {
            var approver = MakeUser(); var outsider = MakeUser();
            var step = Step(Unique("Docs"), 1, null);
            // The step's query yields the report name "Offer" for any record with a subject.
            // Option "8" is the same value the action in the first test uses for its CSV report.
            step.FieldVisible = true; step.FieldQuery = "select 'Offer' where '$PMSubject' <> ''"; step.FieldTypeOption = "8";
            var p = MakeProject("Docs", step);
            WriteReport(p, "Offer $PMSubject");
            // Doc pastes the subject into the SQL literal, so "O''Neil" is stored as O'Neil, and
            // that is the name expected in the attachment.
            foreach (var doc in new[] { Doc(p, "Alpha"), Doc(p, "Beta"), Doc(p, "O''Neil") })
            {
                AddFlow(p, doc, step.FieldName, 0);
                AddFlow(p, doc, step.FieldName, approver.UserID);
            }
            // Its record numbers can match those of the Docs project, so a reminder that ignored
            // the project or form would reach the outsider.
            var other = MakeProject("Other"); // its record 1 waits for someone else
            AddFlow(other, Doc(other, "x"), "Other", outsider.UserID);
            using (var sink = new SmtpSink())
            {
                Tick(StartJob());
                var mails = Sent(sink, step.FieldName);
                Assert.DoesNotContain(mails, m => m.Contains(outsider.UserEmail));
                // FieldQuery3 makes the subject "<step name> <MSubject>", so the second word is
                // the record's subject.
                Assert.Equal(new[] { "Alpha Offer Alpha.csv", "Beta Offer Beta.csv", "O'Neil Offer O'Neil.csv" }, mails.Select(Parse)
                    .Select(m => m.Subject.Split(' ')[1] + " " + m.Attachments.Single().ContentType.Name).OrderBy(s => s));
            }
        }

        /// <summary>
        /// Id is the saved project's key. Table is "BG_" plus Form.
        /// </summary>
        private sealed class Proj { public int Id; public string Form, Table; }

        /// <summary>
        /// Root folder under which the tests write report layouts and read stored mail attachments.
        /// </summary>
        private static string ClientPath => ConfigurationManager.AppSettings["ClientPath"];
        private static int seq;
        /// <summary>
        /// Time to the millisecond plus a counter: "Report" at 14:03:07.123 with seq 1 gives
        /// "Report1403071231". The counter keeps two calls within the same millisecond distinct.
        /// </summary>
        private static string Unique(string prefix) => prefix + DateTime.Now.ToString("HHmmssfff") + Interlocked.Increment(ref seq);
        private static System.Data.DataTable Query(string sql) => ReportService.ReportResult(sql, false, "", Con).ResultTable;
        /// <summary>
        /// Reads the first cell of the first row, so the SQL must return at least one row.
        /// </summary>
        private static int Count(string sql) => Convert.ToInt32(Query(sql).Rows[0][0]);
        private static int Exec(string sql) => new Repository<OctopusProject>(Con).Save(sql).ResultInt;
        /// <summary>
        /// SCOPE_IDENTITY returns the new row's UserTableID, which Exec passes back as ResultInt.
        /// </summary>
        private static int Doc(Proj p, string subject) => Exec("insert into " + p.Table + " (MSubject) values ('" + subject + "') SELECT SCOPE_IDENTITY()");

        /// <summary>A project with one form whose table has the mail columns, stored as the designer stores it.</summary>
        private static Proj MakeProject(string prefix, OctopusWorkFlow step = null, OctopusActions action = null)
        {
            // The form name also names the table and the project, so every project gets its own
            // table.
            var form = Unique("Bg" + prefix);
            if (action != null) action.FormID = form;
            // For an a6 step, the option holds the form that starts the flow, and that form's name
            // is known only here.
            if (step?.FieldType == "a6") step.FieldTypeOption = form; // a step that starts the flow from this form
            // The six mail columns the assistant defaults refer to. MBody gets type 32 and the
            // others type 2.
            var items = new[] { "MSubject", "MFrom", "MTo", "MCc", "MBcc", "MBody" }.Select(c => new OctopusItems
            { FormID = form, FieldName = c, FieldUserName = c, FieldType = c == "MBody" ? 32 : 2, FieldTableWidth = 500 }).ToList();
            var detail = new OctopusProjectDetail
            {
                WorkFlow = new[] { step }.Where(s => s != null).ToList(), Actions = new[] { action }.Where(a => a != null).ToList(),
                Forms = new List<OctopusForms> { new OctopusForms { Name = form, TableName = "BG_" + form, DisplayName = form, Visible = true } },
                Items = items, WorkFlowConnects = new List<OctopusWorkFlowConnection>()
            };
            // The detail is stored as the designer stores it: BinaryFormatter bytes compressed
            // with Tools.Compress into ProjectData.
            var ms = new MemoryStream();
            new BinaryFormatter().Serialize(ms, detail);
            var rpt = new Repository<OctopusProject>(Con);
            var id = rpt.Save(new OctopusProject { ProjectName = form, ProjectData = Tools.Compress(ms.ToArray()) }).ResultInt;
            // The table must exist before Doc or an assistant writes rows to it.
            Assert.False(DatabaseService.CreateAndUpdateTable("BG_" + form, items, null, rpt, Con, 1).HasError);
            return new Proj { Id = id, Form = form, Table = "BG_" + form };
        }

        private static void WriteReport(Proj p, string displayName)
        {
            // CreateDirectory does nothing if the folder already exists. Each project gets its own
            // folder, named by its ID.
            var dir = Directory.CreateDirectory(Path.Combine(ClientPath, "Uploads/ReportFiles", p.Id.ToString())).FullName;
            // Only the DisplayName attribute is written, and the tests check only the attachment
            // name it produces.
            File.WriteAllText(dir + "/Offer.repx", "<XtraReportsLayoutSerializer DisplayName=\"" + displayName + "\" />");
        }

        /// <summary>An approval step reminded a minute after the last reminder, at most cap times.</summary>
        private static OctopusWorkFlow Step(string name, int cap, string customUsers) => new OctopusWorkFlow
        {
            FieldType = "a23", FieldName = name, FieldFontSize = 1, FieldTextAlign = cap, FieldFormat = customUsers,
            FieldEmail = "Please approve $PMSubject", FieldQuery3 = name + " $PMSubject", FieldTypeOption = ""
        };

        /// <summary>
        /// Both dates are two days back. User 0 marks the pending row, and a real user ID marks an
        /// approver.
        /// </summary>
        private static int AddFlow(Proj p, int doc, string step, int user) => new Repository<OctopusWorkFlows>(Con).Save(new OctopusWorkFlows
        {
            FlowProjectID = p.Id, FlowFormName = p.Form, FlowProses = "a23", FlowDocumentID = doc, FlowUserID = user, FlowItemName = step,
            FlowDateTime = DateTime.Now.AddDays(-2), FlowEndDateTime = DateTime.Now.AddDays(-2), FlowItemText = ""
        }).ResultInt;

        private static OctopusClientUsers MakeUser()
        {
            // The byte arrays are empty rather than null.
            var u = new OctopusClientUsers { UserName = Unique("u"), UserActive = true, UserMenu = new byte[0], UserImage = new byte[0] };
            // The address is built from the unique name, so Sent can pick out a user's mails by
            // it.
            u.UserEmail = u.UserName + "@example.com";
            u.UserID = new Repository<OctopusClientUsers>(Con).Save(u).ResultInt;
            return u;
        }

        private static OctopodAssistant MakeAssistant(Proj p, int type, Action<OctopodAssistant> set)
        {
            // Active from yesterday to tomorrow with a five-minute interval. The Mail* fields name
            // the form's columns, and the POP3 host is the local Pop3Box.
            var a = new OctopodAssistant
            {
                AssistantName = Unique("Assistant"), AssistantType = type, State = true, WorkingInterval = 5, StartDate = DateTime.Now.AddDays(-1),
                EndDate = DateTime.Now.AddDays(1), ProjectID = p?.Id ?? 0, FormName = p?.Form, MailSubject = "MSubject", MailFrom = "MFrom",
                MailTo = "MTo", MailCc = "MCc", MailBcc = "MBcc", MailContent = "MBody", MailHost = "127.0.0.1", MailPort = Pop3Port,
                MailAddress = "inbox@localhost", ErrorEmail = "errors@example.com"
            };
            set(a);
            // set runs before the save, so a test's changes are stored. The returned key becomes
            // AssistantID.
            a.AssistantID = new Repository<OctopodAssistant>(Con).Save(a).ResultInt;
            return a;
        }

        /// <summary>Runs the assistants as a tick does, then turns this one off so that later runs leave it alone.</summary>
        private static void Run(int times, params OctopodAssistant[] assistants) => Run(times, null, assistants);

        /// <summary>
        /// One Job serves all passes, so its record of last runs carries from one pass to the next.
        /// beforeRun gets the pass index before each RunAssistant.
        /// </summary>
        private static void Run(int times, Action<Job, int> beforeRun, params OctopodAssistant[] assistants)
        {
            var job = new Job();
            // The finally sets State = 0 even when a run throws, so assistants left active cannot
            // be picked up by later Jobs in other tests.
            try { for (var i = 0; i < times; i++) { beforeRun?.Invoke(job, i); job.RunAssistant(Con); } }
            finally { Exec("update OCTOPOD_ASSISTANT set State = 0 where AssistantID in (" + string.Join(",", assistants.Select(a => a.AssistantID)) + ")"); }
        }

        /// <summary>The Job's time of each assistant's last run.</summary>
        private static Dictionary<int, DateTime> LastRuns(Job job) =>
            (Dictionary<int, DateTime>)typeof(Job).GetField("AssistantList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(job);

        private static Job StartJob()
        {
            var job = new Job();
            job.Start(5, Con); // as Global.Application_Start does; a tick is then called directly
            return job;
        }

        /// <summary>
        /// OnTimedEvent is private and takes sender and event arguments. Both are passed as null,
        /// so one tick runs without waiting for the timer.
        /// </summary>
        private static void Tick(Job job) => typeof(Job).GetMethod("OnTimedEvent", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(job, new object[] { null, null });

        /// <summary>The mails with the marker; the Job sends synchronously, so they are in by the time it returns.</summary>
        private static List<string> Sent(SmtpSink sink, string marker)
        {
            // Filters under a lock on the same list object, and ToList copies the matches so the
            // result does not change afterwards.
            lock (sink.Messages) return sink.Messages.Where(m => m.Contains(marker)).ToList();
        }

        /// <summary>
        /// Lines starting with MAIL or RCPT are SMTP envelope commands, not message headers, so
        /// they are dropped before MimeKit loads the text.
        /// </summary>
        private static MimeMessage Parse(string smtp) =>
            MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\n", smtp.Split('\n').Where(l => !l.StartsWith("MAIL ") && !l.StartsWith("RCPT ")))))); 

        private static string Mail(string from, string subject, string attachment = null, string type = "text/plain", string body = "hi")
        {
            // With no attachment, the message is a single part of the given type. With one, it is
            // multipart/mixed with boundary "b": the body, then a part with the body "attached
            // text".
            var head = "From: " + from + "\r\nTo: inbox@localhost\r\nSubject: " + subject + "\r\nContent-Type: ";
            return attachment == null ? head + type + "\r\n\r\n" + body + "\r\n" : head + "multipart/mixed; boundary=b\r\n\r\n--b\r\nContent-Type: " + type + "\r\n\r\n" +
                body + "\r\n--b\r\nContent-Disposition: attachment; filename=" + attachment + "\r\n\r\nattached text\r\n--b--\r\n";
        }

        /// <summary>One POP3 mailbox on 127.0.0.1:2110; deletions take effect at QUIT.</summary>
        private sealed class Pop3Box : IDisposable
        {
            public readonly List<string> Messages;
            /// <summary>
            /// Binds only to loopback on the assistants' port, so two Pop3Box instances cannot be
            /// open at once.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, Pop3Port);

            public Pop3Box(string password, params string[] messages)
            {
                Messages = messages.ToList();
                listener.Start();
                // Serves one connection after another. When Dispose stops the listener,
                // AcceptTcpClient throws and the loop ends.
                new Thread(() => { try { while (true) Serve(password); } catch (Exception) { } }) { IsBackground = true }.Start();
            }

            private void Serve(string password)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var r = new StreamReader(client.GetStream());
                    var w = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                    var deleted = new List<int>();
                    w.WriteLine("+OK");
                    var line = r.ReadLine();
                    // Serves commands until QUIT, or until the client closes the stream and
                    // ReadLine returns null.
                    for (; line != null && line != "QUIT"; line = r.ReadLine())
                    {
                        // The number is read from the sixth character on, after "DELE " or "RETR
                        // ". If it does not parse, n is 0.
                        int.TryParse(line.Substring(Math.Min(5, line.Length)), out var n);
                        if (line.StartsWith("DELE")) deleted.Add(n);
                        // STAT reports the count with size 0. RETR sends the message and a "."
                        // line; each message ends in CRLF, so the dot stands on its own line.
                        // USER, DELE and the exact PASS get +OK, and anything else gets -ERR.
                        w.WriteLine(line.StartsWith("STAT") ? "+OK " + Messages.Count + " 0" : line.StartsWith("RETR") ? "+OK\r\n" + Messages[n - 1] + "."
                            : line.StartsWith("USER") || line.StartsWith("DELE") || line == "PASS " + password ? "+OK" : "-ERR");
                    }
                    // Deletions apply only when QUIT was seen, so a dropped connection keeps every
                    // message. They are removed from the highest number down so earlier indexes
                    // stay valid: DELE 1 and DELE 2 remove index 1 first, then index 0.
                    if (line != null) deleted.OrderByDescending(d => d).ToList().ForEach(d => Messages.RemoveAt(d - 1));
                    w.WriteLine("+OK");
                }
            }

            /// <summary>
            /// Stopping the listener also ends the serving thread.
            /// </summary>
            public void Dispose() => listener.Stop();
        }
    }
}
