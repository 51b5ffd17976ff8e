// Stand-in for OpenPop.NET's MessageHeader and RfcMailAddress (OpenPop.Mime.Header): OpenPop is not
// available on these machines, so the headers Job.cs reads are taken from a MimeKit MimeMessage.
using System.Collections.Generic;
using System.Linq;
using MimeKit;

namespace OpenPop.Mime.Header
{
    public class MessageHeader
    {
        internal MessageHeader(MimeMessage message)
        {
            From = message.From.Mailboxes.Select(m => new RfcMailAddress(m.Address)).FirstOrDefault() ?? new RfcMailAddress("");
            Subject = message.Subject;
            To = List(message.To);
            Cc = List(message.Cc);
            Bcc = List(message.Bcc);
        }

        /// <summary>The first sender; an empty address when the message has no From header.</summary>
        public RfcMailAddress From { get; private set; }

        /// <summary>The decoded Subject; null when the message has none.</summary>
        public string Subject { get; private set; }

        public List<RfcMailAddress> To { get; private set; }

        public List<RfcMailAddress> Cc { get; private set; }

        public List<RfcMailAddress> Bcc { get; private set; }

        private static List<RfcMailAddress> List(InternetAddressList addresses)
        {
            return addresses.Mailboxes.Select(m => new RfcMailAddress(m.Address)).ToList();
        }
    }

    public class RfcMailAddress
    {
        internal RfcMailAddress(string address)
        {
            Address = address ?? "";
        }

        /// <summary>The bare address (local@domain).</summary>
        public string Address { get; private set; }
    }
}
