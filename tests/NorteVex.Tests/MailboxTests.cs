/*
 * Exercises the receive window's POP3 helper methods against the local test mailbox. Two messages
 * are queued, a client is connected, and the test checks counting, unique ids, raw text, parsing,
 * attachment listing, deletion and reconnecting. The helpers share the one Pop3MimeClient, passed
 * by reference where the connection changes.
 */
using Pop3;
using Xunit;

namespace NorteVex.Tests
{
    public class MailboxTests
    {
        [Fact]
        public void MailboxHelpers_CountReadAndDeleteOnThePop3Server()
        {
            Helpers.Reset();
            Helpers.PutMail("<p1@test>", "First", Helpers.TextBody);
            Helpers.PutMail("<p2@test>", "Second", Helpers.BodyWithAttachment);
            using (ReceiveEmail frmReceive = new ReceiveEmail())
            {
                Pop3MimeClient client = frmReceive.connectToMailBox(1, "Support", "localhost", Helpers.Pop3Port, false, "nv", "secret");
                Assert.Equal(Pop3ConnectionStateEnum.Connected, client.Pop3ConnectionState);
                // PutMail numbers messages in the order they are put, so 1 is the plain message
                // and 2 is the one with note.txt attached.
                Assert.Equal(2, frmReceive.getNoOfEmailsinMailBox(client));
                Assert.NotEqual("", frmReceive.getEmailUniqueId(client, 1));
                Assert.NotEqual(frmReceive.getEmailUniqueId(client, 1), frmReceive.getEmailUniqueId(client, 2));
                Assert.Contains("Message-ID: <p2@test>", frmReceive.getRawEmail(client, 2));

                RxMailMessage mailMessage = frmReceive.readEmail(client, 2);
                Assert.Equal("Second", mailMessage.Subject);
                int iTotalEmailAttachements;
                Assert.Equal("note.txt", frmReceive.getEmailAttachements(client, mailMessage, 2, out iTotalEmailAttachements)[0].Name);
                Assert.Equal(1, iTotalEmailAttachements);

                // After deleting 1 and reconnecting, the count drops from 2 to 1 and the former
                // message 2 is now number 1, because POP3 numbers messages per session.
                frmReceive.deleteEmailFromMailBox(client, 1);
                frmReceive.disconnectMailBox(ref client);
                Assert.Equal(Pop3ConnectionStateEnum.Disconnected, client.Pop3ConnectionState);
                frmReceive.reConnectToMailBox(ref client);
                Assert.Equal(Pop3ConnectionStateEnum.Connected, client.Pop3ConnectionState);
                Assert.Equal(1, frmReceive.getNoOfEmailsinMailBox(client));
                Assert.Equal("Second", frmReceive.readEmail(client, 1).Subject);
                frmReceive.disconnectMailBox(ref client);
            }
        }
    }
}
