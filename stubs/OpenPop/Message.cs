// Stand-in for OpenPop.NET's Message and MessagePart (OpenPop.Mime): OpenPop is not available on
// these machines, so a message fetched by the Pop3Client stand-in wraps a MimeKit MimeMessage
// (NuGet MimeKit, brought by MailKit 4.18.2) and answers the members Job.cs reads.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using OpenPop.Mime.Header;

namespace OpenPop.Mime
{
    public class Message
    {
        internal Message(MimeMessage message)
        {
            Headers = new MessageHeader(message);
            MessagePart = new MessagePart(message.Body ?? new TextPart("plain") { Text = "" });
        }

        public MessageHeader Headers { get; private set; }

        /// <summary>The message's root part (the whole body).</summary>
        public MessagePart MessagePart { get; private set; }

        /// <summary>The first text/html part that is not an attachment, depth first; null if there is none.</summary>
        public MessagePart FindFirstHtmlVersion()
        {
            return MessagePart.FindFirst("text/html");
        }
    }

    public class MessagePart
    {
        private readonly MimeEntity entity;

        internal MessagePart(MimeEntity entity)
        {
            this.entity = entity;
            var type = entity.ContentType;
            ContentType = new System.Net.Mime.ContentType(type.MimeType);
            if (type.Name != null) ContentType.Name = type.Name;
            if (type.Charset != null) ContentType.CharSet = type.Charset;
            FileName = entity.ContentDisposition?.FileName ?? type.Name ?? "noname";

            var multipart = entity as Multipart;
            if (multipart != null)
            {
                MessageParts = multipart.Select(child => new MessagePart(child)).ToList();
            }
            else
            {
                Body = Decode(entity);
                IsAttachment = entity.IsAttachment || !type.IsMimeType("text", "*");
            }
        }

        /// <summary>The part's Content-Type (media type, name, charset).</summary>
        public System.Net.Mime.ContentType ContentType { get; private set; }

        /// <summary>The file name from Content-Disposition or Content-Type, "noname" when neither gives one.</summary>
        public string FileName { get; private set; }

        /// <summary>The decoded content; null for a multipart part.</summary>
        public byte[] Body { get; private set; }

        /// <summary>The direct child parts of a multipart part; null for any other part.</summary>
        public List<MessagePart> MessageParts { get; private set; }

        /// <summary>True for a non-multipart part marked as an attachment or whose content is not text.</summary>
        public bool IsAttachment { get; private set; }

        public string GetBodyAsText()
        {
            var text = entity as TextPart;
            return text != null ? text.Text : Encoding.UTF8.GetString(Body ?? new byte[0]);
        }

        public void Save(FileInfo file)
        {
            File.WriteAllBytes(file.FullName, Body ?? new byte[0]);
        }

        internal MessagePart FindFirst(string mediaType)
        {
            if (MessageParts == null)
                return !entity.IsAttachment && string.Equals(ContentType.MediaType, mediaType, System.StringComparison.OrdinalIgnoreCase) ? this : null;
            return MessageParts.Select(part => part.FindFirst(mediaType)).FirstOrDefault(found => found != null);
        }

        private static byte[] Decode(MimeEntity entity)
        {
            using (var stream = new MemoryStream())
            {
                var part = entity as MimePart;
                var attached = entity as MimeKit.MessagePart;
                if (part != null) part.Content?.DecodeTo(stream);
                else if (attached != null) attached.Message?.WriteTo(stream);
                else entity.WriteTo(stream);
                return stream.ToArray();
            }
        }
    }
}
