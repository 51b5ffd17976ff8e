using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Models.Designer;
using Tellera.Manager.Service.Services;
using TELLERA.Repository.Classes;

// The test classes share one database folder and the mail ports: they run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tellera.Manager.Service.Tests
{
    /// <summary>
    /// Starts the program once per test run as the host does (Global.Application_Start) on a fresh
    /// database folder.
    /// </summary>
    public static class TestEnvironment
    {
        private static readonly object gate = new object();
        private static bool started;

        public static void Start()
        {
            lock (gate)
            {
                if (started) return;
                var data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData");
                if (Directory.Exists(data)) Directory.Delete(data, true);
                // Mono's HttpUtility otherwise reads its encoder from the web configuration, which
                // then replaces this test host's appSettings for the rest of the run.
                System.Web.Util.HttpEncoder.Current = new System.Web.Util.HttpEncoder();
                typeof(Global).GetMethod("Application_Start", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(new Global(), new object[] { null, EventArgs.Empty });
                started = true;
            }
        }

        /// <summary>A response's messages, for an assertion's text.</summary>
        public static string Errors(Base.BaseResponse r) => r.MessageList == null ? "" : string.Join(";", r.MessageList.ConvertAll(m => m.Message));

        /// <summary>A new active client user of the given database (the main one by default).</summary>
        public static int NewClient(string name, string connection = null)
        {
            Start();
            var u = new OctopusClientUsers { UserName = name, UserFullName = name, UserPassword = "pw", UserActive = true, CreateDate = DateTime.Now, UpdateDate = DateTime.Now, UserLastEntrDate = DateTime.Now, UserMenu = new byte[0], UserImage = new byte[0] };
            return new Repository<OctopusClientUsers>(connection ?? System.Configuration.ConfigurationManager.AppSettings["connection"]).Save(u).ResultInt;
        }

        /// <summary>The first column of a query's rows, read from a test database's SQLite file by a connection of its own.</summary>
        public static List<object> FromFile(string database, string sql)
        {
            using (var file = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", database + ".db") + ";Enlist=N"))
            {
                file.Open();
                var command = file.CreateCommand();
                command.CommandText = sql;
                var values = new List<object>();
                using (var reader = command.ExecuteReader()) while (reader.Read()) values.Add(reader.GetValue(0));
                return values;
            }
        }

        /// <summary>A new client user of the main database, signed in as the client application does.</summary>
        public static (int Id, string Ticket) SignInClient(string name)
        {
            var id = NewClient(name);
            return (id, new UserService().Login(new UserRequest { UserId = id, Type = 1, lang = "en-US" }).AuthTicket);
        }
    }

    /// <summary>
    /// A local SMTP sink on the port that App.config's MailPort names; it keeps each message's
    /// envelope and data.
    /// </summary>
    public sealed class SmtpSink : IDisposable
    {
        public readonly List<string> Messages = new List<string>();
        private readonly TcpListener listener;

        public SmtpSink(int port = 2526)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                        writer.WriteLine("220 localhost");
                        var message = new StringBuilder();
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            var verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
                            if (verb == "DATA")
                            {
                                writer.WriteLine("354 go on");
                                while ((line = reader.ReadLine()) != null && line != ".") message.AppendLine(line);
                                lock (Messages) Messages.Add(message.ToString());
                                message.Clear();
                                writer.WriteLine("250 ok");
                            }
                            else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                            else
                            {
                                if (verb == "MAIL" || verb == "RCPT") message.AppendLine(line);
                                writer.WriteLine("250 ok");
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
