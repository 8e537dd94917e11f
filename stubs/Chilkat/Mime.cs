// Stand-in for Chilkat.Mime (outside library that no registry serves): the called members over a MimeKit entity; UnlockComponent always refuses.
using System;
using System.IO;
using System.Text;
using MimeKit;

namespace Chilkat
{
    public class Mime : IDisposable
    {
        private MimeEntity _entity = new TextPart("plain");

        public string LastErrorText { get; private set; } = "";

        public string Disposition
        {
            get => _entity.ContentDisposition?.Disposition ?? "";
            set
            {
                if (string.IsNullOrEmpty(value))
                    _entity.ContentDisposition = null;
                else
                    (_entity.ContentDisposition ??= new ContentDisposition()).Disposition = value;
            }
        }

        public string Filename
        {
            get => _entity.ContentDisposition?.FileName ?? "";
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    (_entity.ContentDisposition ??= new ContentDisposition()).FileName = value;
                    return;
                }
                if (_entity.ContentDisposition != null)
                    _entity.ContentDisposition.FileName = null;
                _entity.ContentType.Name = null;
            }
        }

        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "UnlockComponent: the MIME component is not unlocked (no licence).";
            return false;
        }

        public bool SetBodyFromFile(string fileName)
        {
            try
            {
                string name = Path.GetFileName(fileName.Replace('\\', '/'));
                _entity = new MimePart(MimeTypes.GetMimeType(name))
                {
                    Content = new MimeContent(new MemoryStream(File.ReadAllBytes(fileName))),
                    ContentTransferEncoding = ContentEncoding.Base64,
                    FileName = name
                };
                return true;
            }
            catch (Exception e)
            {
                LastErrorText = e.Message;
                return false;
            }
        }

        public bool SetBodyFromPlainText(string text)
        {
            _entity = new TextPart("plain") { Text = text };
            return true;
        }

        public bool ConvertToMultipartMixed()
        {
            _entity = new Multipart("mixed") { _entity };
            return true;
        }

        public string GetMime()
        {
            using (var stream = new MemoryStream())
            {
                _entity.WriteTo(stream);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public void Dispose()
        {
        }
    }
}
