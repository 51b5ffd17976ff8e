// Stand-in for OpenPop.NET's Pop3Client (OpenPop.Pop3): OpenPop is not available on these
// machines, so the members that Job.cs calls are handed on to MailKit's POP3 client
// (NuGet MailKit 4.18.2). OpenPop numbers messages from 1, MailKit from 0.
using System;
using MailKit.Security;
using OpenPop.Mime;

namespace OpenPop.Pop3
{
    public class Pop3Client : IDisposable
    {
        private readonly MailKit.Net.Pop3.Pop3Client client = new MailKit.Net.Pop3.Pop3Client();

        public void Connect(string hostname, int port, bool useSsl)
        {
            client.Connect(hostname, port, useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
        }

        public void Authenticate(string username, string password)
        {
            client.Authenticate(username, password);
        }

        public int GetMessageCount()
        {
            return client.Count;
        }

        public Message GetMessage(int messageNumber)
        {
            return new Message(client.GetMessage(messageNumber - 1));
        }

        /// <summary>Marks the message; the server removes it when Disconnect ends the session (QUIT).</summary>
        public void DeleteMessage(int messageNumber)
        {
            client.DeleteMessage(messageNumber - 1);
        }

        public void Disconnect()
        {
            if (client.IsConnected) client.Disconnect(true);
        }

        /// <summary>Ends the session as Disconnect does (so deletion marks take effect), then frees the client.</summary>
        public void Dispose()
        {
            try
            {
                Disconnect();
            }
            catch (Exception)
            {
            }
            client.Dispose();
        }
    }
}
