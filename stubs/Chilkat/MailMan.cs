// Stand-in for the Chilkat mail library (MailMan and Email), which no registry here serves.
// Only the members that ReceiveEmail calls; the POP3 and MIME work is done by MailKit and MimeKit.
// UnlockComponent is the library's licence check: it always refuses, and no code passes it.
using System;
using System.Net;
using MailKit.Net.Pop3;
using MailKit.Net.Proxy;
using MailKit.Security;

namespace Chilkat
{
    public class MailMan
    {
        private Pop3Client client;
        private int readTimeout = 30;

        public string LastErrorText { get; private set; } = "";
        public string MailHost { get; set; }
        public int MailPort { get; set; }
        public string PopUsername { get; set; }
        public string PopPassword { get; set; }
        public bool PopSsl { get; set; }
        public string SocksHostname { get; set; }
        public int SocksPort { get; set; }
        public string SocksUsername { get; set; }
        public string SocksPassword { get; set; }
        public int SocksVersion { get; set; }

        /// <summary>Seconds to wait for the server.</summary>
        public int ReadTimeout
        {
            get { return readTimeout; }
            set { readTimeout = value; if (client != null) client.Timeout = value * 1000; }
        }

        public bool IsPop3Connected
        {
            get { return client != null && client.IsConnected && client.IsAuthenticated; }
        }

        public bool UnlockComponent(string unlockCode)
        {
            LastErrorText = "UnlockComponent: the unlock code was refused; this stand-in accepts no unlock code.";
            return false;
        }

        public bool Pop3Connect()
        {
            return Run(() =>
            {
                client = new Pop3Client();
                client.Timeout = readTimeout * 1000;
                if (!string.IsNullOrEmpty(SocksHostname))
                {
                    NetworkCredential credential = string.IsNullOrEmpty(SocksUsername) ? null : new NetworkCredential(SocksUsername, SocksPassword);
                    if (SocksVersion == 4) client.ProxyClient = new Socks4Client(SocksHostname, SocksPort, credential);
                    else client.ProxyClient = new Socks5Client(SocksHostname, SocksPort, credential);
                }
                client.Connect(MailHost, MailPort, PopSsl ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.None);
                client.Authenticate(PopUsername, PopPassword);
            });
        }

        public int GetMailboxCount()
        {
            int count = -1;
            Run(() => count = client.GetMessageCount());
            return count;
        }

        /// <summary>Message numbers are 1-based.</summary>
        public Email FetchByMsgnum(int msgnum)
        {
            Email email = null;
            Run(() => email = new Email(client.GetMessage(msgnum - 1)));
            return email;
        }

        public bool DeleteByMsgnum(int msgnum)
        {
            return Run(() => client.DeleteMessage(msgnum - 1));
        }

        /// <summary>Ends the session; the server then removes the messages marked deleted.</summary>
        public bool Pop3EndSession()
        {
            return Run(() => client.Disconnect(true));
        }

        private bool Run(Action action)
        {
            try
            {
                action();
                LastErrorText = "";
                return true;
            }
            catch (Exception ex)
            {
                LastErrorText = ex.GetType().Name + ": " + ex.Message;
                return false;
            }
        }
    }
}
