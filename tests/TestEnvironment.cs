using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;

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
