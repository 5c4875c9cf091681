// Stand-in (with Pop3MimeClient): a received message as System.Net.Mail.MailMessage, with its MIME parts.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using MimeKit;

namespace Pop3
{
    public class RxMailMessage : MailMessage
    {
        public List<RxMailMessage> Entities { get; private set; } = new List<RxMailMessage>();
        public string MediaMainType { get; set; }
        public string MediaSubType { get; set; }
        public System.Net.Mime.ContentDisposition ContentDisposition { get; set; }

        internal static RxMailMessage FromMime(MimeMessage message)
        {
            RxMailMessage mail = FromEntity(message.Body);
            MailboxAddress from = message.From.Mailboxes.FirstOrDefault();
            if (from != null) mail.From = new MailAddress(from.Address, from.Name);
            foreach (MailboxAddress to in message.To.Mailboxes) mail.To.Add(new MailAddress(to.Address, to.Name));
            foreach (MailboxAddress cc in message.Cc.Mailboxes) mail.CC.Add(new MailAddress(cc.Address, cc.Name));
            mail.Subject = message.Subject;
            mail.IsBodyHtml = message.HtmlBody != null;
            mail.Body = message.HtmlBody ?? message.TextBody;
            foreach (MimePart part in message.Attachments.OfType<MimePart>())
            {
                MemoryStream content = new MemoryStream();
                part.Content.DecodeTo(content);
                content.Position = 0;
                mail.Attachments.Add(new Attachment(content, part.FileName, part.ContentType.MimeType));
            }
            return mail;
        }

        private static RxMailMessage FromEntity(MimeEntity entity)
        {
            RxMailMessage mail = new RxMailMessage();
            mail.MediaMainType = entity.ContentType.MediaType;
            mail.MediaSubType = entity.ContentType.MediaSubtype;
            if (entity.ContentDisposition != null)
            {
                mail.ContentDisposition = new System.Net.Mime.ContentDisposition { DispositionType = entity.ContentDisposition.Disposition };
                if (entity.ContentDisposition.FileName != null) mail.ContentDisposition.FileName = entity.ContentDisposition.FileName;
            }
            if (entity is Multipart multipart)
                foreach (MimeEntity child in multipart) mail.Entities.Add(FromEntity(child));
            else if (entity is TextPart text)
                mail.Body = text.Text;
            return mail;
        }
    }
}
