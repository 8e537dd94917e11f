// Stand-in for Chilkat.Imap (outside library that no registry serves): the called members over MailKit; UnlockComponent always refuses.
using System;
using System.IO;
using System.Linq;
using System.Text;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;

namespace Chilkat
{
    public class Imap : IDisposable
    {
        private readonly MemoryStream _sessionLog = new MemoryStream();
        private readonly ImapClient _client;
        private ImapFolder _mailbox;

        public Imap()
        {
            _client = new ImapClient(new ProtocolLogger(_sessionLog, true));
            _client.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
        }

        public bool Ssl { get; set; }
        public int Port { get; set; } = 143;
        public string SeparatorChar { get; set; } = "/";
        public bool VerboseLogging { get; set; }
        public bool KeepSessionLog { get; set; }
        public bool PeekMode { get; set; }
        public string LastErrorText { get; private set; } = "";
        public string SessionLog => KeepSessionLog ? Encoding.UTF8.GetString(_sessionLog.ToArray()) : "";

        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "UnlockComponent: the IMAP component is not unlocked (no licence).";
            return false;
        }

        public bool IsConnected() => _client.IsConnected;

        public bool Connect(string hostname) =>
            Try(() => _client.Connect(hostname, Port, Ssl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None));

        public bool Disconnect() => Try(() => { _mailbox = null; _client.Disconnect(true); });

        public bool Login(string login, string password) => Try(() => _client.Authenticate(login, password));

        public void ClearSessionLog() => _sessionLog.SetLength(0);

        public bool SelectMailbox(string mailbox) => Try(() =>
        {
            _mailbox = (ImapFolder)_client.GetFolder(mailbox);
            _mailbox.Open(FolderAccess.ReadWrite);
        });

        public MessageSet Search(string criteria, bool bUid)
        {
            try
            {
                var uids = _mailbox.Search(criteria).UniqueIds;
                var ids = bUid ? uids.Select(u => (int)u.Id) : _mailbox.Fetch(uids, MessageSummaryItems.UniqueId).Select(s => s.Index + 1);
                return new MessageSet(ids.ToList(), bUid);
            }
            catch (Exception e)
            {
                LastErrorText = e.Message;
                return null;
            }
        }

        public Email FetchSingle(int msgId, bool bUid)
        {
            try
            {
                const MessageSummaryItems items = MessageSummaryItems.UniqueId | MessageSummaryItems.Flags;
                var summary = bUid ? _mailbox.Fetch(new[] { new UniqueId((uint)msgId) }, items)[0] : _mailbox.Fetch(new[] { msgId - 1 }, items)[0];
                var message = _mailbox.GetMessage(summary.UniqueId);
                if (!PeekMode)
                    _mailbox.AddFlags(summary.UniqueId, MessageFlags.Seen, true);
                var flags = summary.Flags ?? MessageFlags.None;
                message.Headers.Add("ckx-imap-seen", flags.HasFlag(MessageFlags.Seen) ? "YES" : "NO");
                message.Headers.Add("ckx-imap-deleted", flags.HasFlag(MessageFlags.Deleted) ? "YES" : "NO");
                return new Email(message);
            }
            catch (Exception e)
            {
                LastErrorText = e.Message;
                return null;
            }
        }

        public void Dispose()
        {
            _client.Dispose();
            _sessionLog.Dispose();
        }

        private bool Try(Action action)
        {
            try
            {
                action();
                LastErrorText = "";
                return true;
            }
            catch (Exception e)
            {
                LastErrorText = e.Message;
                return false;
            }
        }
    }
}
