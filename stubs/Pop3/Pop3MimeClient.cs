// Stand-in for the POP3 MIME client library behind ReceiveEmail's mailbox helpers, which no registry
// here serves. Only the members that ReceiveEmail calls; the POP3 and MIME work is done by MailKit.
using System;
using System.IO;
using System.Text;
using MailKit;
using MailKit.Net.Pop3;
using MailKit.Security;

namespace Pop3
{
    public delegate void TraceHandler(string TraceText);

    public enum Pop3ConnectionStateEnum { Disconnected, Connected }

    /// <summary>Message numbers are 1-based. Each command and its reply is raised as a Trace.</summary>
    public class Pop3MimeClient
    {
        private readonly Pop3Client client;
        private readonly int port;
        private readonly bool useSsl;
        private readonly string username;
        private readonly string password;

        public event TraceHandler Trace;
        public int ClientId { get; private set; }
        public string ClientName { get; private set; }
        public string PopServer { get; private set; }
        public bool IsAutoReconnect { get; set; }

        /// <summary>Milliseconds to wait for the server.</summary>
        public int ReadTimeout
        {
            get { return client.Timeout; }
            set { client.Timeout = value; }
        }

        public Pop3ConnectionStateEnum Pop3ConnectionState
        {
            get { return client.IsConnected && client.IsAuthenticated ? Pop3ConnectionStateEnum.Connected : Pop3ConnectionStateEnum.Disconnected; }
        }

        public Pop3MimeClient(int clientId, string clientName, string popServer, int port, bool useSsl, string username, string password)
        {
            ClientId = clientId;
            ClientName = clientName;
            PopServer = popServer;
            this.port = port;
            this.useSsl = useSsl;
            this.username = username;
            this.password = password;
            client = new Pop3Client(new TraceLogger(this));
        }

        public void Connect()
        {
            client.Connect(PopServer, port, useSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
            client.Authenticate(username, password);
        }

        /// <summary>Ends the session with QUIT, which commits the deletions.</summary>
        public void Disconnect()
        {
            client.Disconnect(true);
        }

        public void GetMailboxStats(out int numberOfMails, out int mailboxSize)
        {
            EnsureConnected();
            numberOfMails = client.GetMessageCount();
            mailboxSize = (int)client.Size;
        }

        public void GetEmailUniqueId(int messageNo, ref string uniqueId)
        {
            uniqueId = OnMessage(messageNo, () => client.GetMessageUid(messageNo - 1));
        }

        public void GetEmail(int messageNo, out RxMailMessage message)
        {
            message = OnMessage(messageNo, () => RxMailMessage.FromMime(client.GetMessage(messageNo - 1)));
        }

        public void GetRawEmail(int messageNo, out string rawEmail)
        {
            rawEmail = OnMessage(messageNo, () =>
            {
                using (Stream stream = client.GetStream(messageNo - 1))
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    return reader.ReadToEnd();
            });
        }

        public int GetEmailSize(int messageNo)
        {
            return OnMessage(messageNo, () => client.GetMessageSize(messageNo - 1));
        }

        public void DeleteEmail(int messageNo)
        {
            OnMessage(messageNo, () => { client.DeleteMessage(messageNo - 1); return true; });
        }

        private void EnsureConnected()
        {
            if (IsAutoReconnect && !client.IsConnected) Connect();
        }

        private T OnMessage<T>(int messageNo, Func<T> command)
        {
            EnsureConnected();
            try
            {
                return command();
            }
            catch (Pop3CommandException ex)
            {
                RaiseTrace("negative response for email " + messageNo + ": " + ex.Message);
                throw;
            }
        }

        private void RaiseTrace(string text)
        {
            Trace?.Invoke(text);
        }

        private class TraceLogger : IProtocolLogger
        {
            private readonly Pop3MimeClient owner;
            public TraceLogger(Pop3MimeClient owner) { this.owner = owner; }
            public IAuthenticationSecretDetector AuthenticationSecretDetector { get; set; }
            public void LogConnect(Uri uri) { owner.RaiseTrace("Connected to " + uri); }
            /// <summary>Raises the command with each secret that MailKit reports while it authenticates masked.</summary>
            public void LogClient(byte[] buffer, int offset, int count)
            {
                int end = offset + count;
                StringBuilder text = new StringBuilder();
                foreach (AuthenticationSecret secret in AuthenticationSecretDetector?.DetectSecrets(buffer, offset, count) ?? new AuthenticationSecret[0])
                {
                    text.Append(Encoding.ASCII.GetString(buffer, offset, secret.StartIndex - offset)).Append("********");
                    offset = secret.StartIndex + secret.Length;
                }
                owner.RaiseTrace(text.Append(Encoding.ASCII.GetString(buffer, offset, end - offset)).ToString().TrimEnd());
            }
            public void LogServer(byte[] buffer, int offset, int count) { owner.RaiseTrace(Encoding.ASCII.GetString(buffer, offset, count).TrimEnd()); }
            public void Dispose() { }
        }
    }
}
