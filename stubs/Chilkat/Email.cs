// Stand-in for Chilkat.Email: a parsed message (MimeKit) with the members that ReceiveEmail calls.
using System.IO;
using System.Linq;
using MimeKit;

namespace Chilkat
{
    public class Email
    {
        private readonly MimeMessage message;
        private readonly MimeEntity[] attachments;
        private readonly string[] attachmentNames;

        /// <summary>
        /// Only a fetched message builds one here, whereas Chilkat's Email also has a public
        /// parameterless constructor.
        /// </summary>
        internal Email(MimeMessage message)
        {
            this.message = message;
            attachments = message.Attachments.ToArray();
            attachmentNames = attachments.Select(a => a.ContentDisposition?.FileName ?? a.ContentType.Name ?? "").ToArray();
        }

        public string From { get { return AddressText(message.From.Mailboxes.FirstOrDefault()); } }
        public string Subject { get { return message.Subject ?? ""; } }
        public string Body { get { return HasHtmlBody() ? GetHtmlBody() : GetPlainTextBody(); } }
        public int NumCC { get { return message.Cc.Mailboxes.Count(); } }
        public int NumBcc { get { return message.Bcc.Mailboxes.Count(); } }
        public int NumAttachments { get { return attachments.Length; } }

        public string GetTo(int index) { return AddressText(message.To.Mailboxes.ElementAtOrDefault(index)); }
        public string GetCC(int index) { return AddressText(message.Cc.Mailboxes.ElementAtOrDefault(index)); }
        public string GetBcc(int index) { return AddressText(message.Bcc.Mailboxes.ElementAtOrDefault(index)); }

        /// <summary>The header's value, "" when the message has no such header.</summary>
        public string GetHeaderField(string fieldName) { return message.Headers[fieldName] ?? ""; }

        public bool HasHtmlBody() { return message.HtmlBody != null; }
        public string GetHtmlBody() { return message.HtmlBody ?? ""; }
        public string GetPlainTextBody() { return message.TextBody ?? ""; }

        public string GetAttachmentFilename(int index) { return attachmentNames[index]; }
        public void SetAttachmentFilename(int index, string filename) { attachmentNames[index] = filename; }
        public string GetAttachmentContentType(int index) { return attachments[index].ContentType.MimeType; }

        /// <summary>Writes the decoded attachment into the folder under its (possibly renamed) file name.</summary>
        public bool SaveAttachedFile(int index, string dirPath)
        {
            // Returns true whenever it returns; a failed write throws here, where Chilkat returns
            // false and sets LastErrorText.
            using (FileStream stream = File.Create(Path.Combine(dirPath, attachmentNames[index])))
            {
                if (attachments[index] is MimePart part) part.Content.DecodeTo(stream);
                else ((MessagePart)attachments[index]).Message.WriteTo(stream);
            }
            return true;
        }

        private static string AddressText(MailboxAddress address)
        {
            if (address == null) return null;
            return string.IsNullOrEmpty(address.Name) ? address.Address : address.Name + " <" + address.Address + ">";
        }
    }
}
