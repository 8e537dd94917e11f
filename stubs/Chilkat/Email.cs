// Stand-in for Chilkat.Email (outside library that no registry serves): the called members over a MimeKit message.
using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace Chilkat
{
    public class Email
    {
        private MimeMessage _message;

        public Email() : this(new MimeMessage())
        {
        }

        internal Email(MimeMessage message)
        {
            _message = message;
        }

        public string Subject
        {
            get => _message.Subject ?? "";
            set => _message.Subject = value;
        }

        public DateTime EmailDate
        {
            get => _message.Date.LocalDateTime;
            set => _message.Date = new DateTimeOffset(value);
        }

        public string From => _message.From.ToString();

        public string FromAddress
        {
            get => _message.From.Mailboxes.FirstOrDefault()?.Address ?? "";
            set
            {
                string name = _message.From.Mailboxes.FirstOrDefault()?.Name;
                _message.From.Clear();
                if (!string.IsNullOrEmpty(value))
                    _message.From.Add(new MailboxAddress(name, value));
            }
        }

        public string GetHeaderField(string fieldName) => _message.Headers[fieldName];

        public void AddHeaderField(string fieldName, string fieldValue) => _message.Headers[fieldName] = fieldValue ?? "";

        public bool SetFromMimeText(string mimeText)
        {
            try
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(mimeText)))
                    _message = MimeMessage.Load(stream);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool AddFileAttachment2(string path, string contentType)
        {
            try
            {
                var attachment = new MimePart(contentType)
                {
                    Content = new MimeContent(new MemoryStream(File.ReadAllBytes(path))),
                    ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
                    ContentTransferEncoding = ContentEncoding.Base64,
                    FileName = Path.GetFileName(path.Replace('\\', '/'))
                };
                if (!(_message.Body is Multipart mixed && mixed.ContentType.IsMimeType("multipart", "mixed")))
                {
                    mixed = new Multipart("mixed");
                    if (_message.Body != null)
                        mixed.Add(_message.Body);
                    _message.Body = mixed;
                }
                mixed.Add(attachment);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool SaveEml(string emlFilePath)
        {
            try
            {
                _message.WriteTo(emlFilePath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
