/*
 * Checks the Receiving Email window in two ways: what its run does before it stops at the licence
 * check, and what it would do after that check. The second test drives the methods by hand. It
 * fetches messages with its own Chilkat session and calls the save, ticket, reply and link methods
 * in the order the run needs them, then reads the per-process tables to see the result.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace NorteVex.Tests
{
    public class ReceiveTests
    {
        [Fact]
        public void ReceiveWindow_CreatesProcessTables_ThenStopsAtTheLicenceCheck()
        {
            Helpers.Reset();
            Helpers.AddAccount(21);
            // Account 29's incoming flag is turned off to show that only enabled accounts get
            // their Email_<pid>_Master and Email_<pid>_Attachements tables.
            Helpers.Db.ExecuteCommand("UPDATE Email_Accounts SET Enable_Incoming_Email = 0 WHERE Account_Id = " + Helpers.AddAccount(29));
            using (ReceiveEmail frmReceive = Helpers.OpenReceiveWindow())
            {
                Assert.Equal(0, Helpers.Db.ExecuteScalar("SELECT COUNT(*) FROM Email_21_Master"));
                Assert.Equal(0, Helpers.Db.ExecuteScalar("SELECT COUNT(*) FROM Email_21_Attachements"));
                Assert.False(Helpers.Db.IsTableExist("Email_29_Master"));
                // The Inbox trace file records why the run stopped.
                Assert.Contains("Error in Key :UnlockComponent", Helpers.TraceFile("Inbox"));
            }
        }

        /// <summary>What readEmail does behind the licence check, step by step, for process 22.</summary>
        [Fact]
        public void BehindTheCheck_MessagesAreSavedTicketedAnsweredAndLinked()
        {
            Helpers.Reset();
            int iAccountId = Helpers.AddAccount(22);
            Helpers.PutMail("<first@test>", "Printer broken", Helpers.BodyWithAttachment);
            Helpers.PutMail("<second@test>", "Re: Ticket Id:-1 Printer broken", Helpers.TextBody);
            // The third message is built with no To header, to check that saveEmail still accepts
            // it.
            Helpers.PutMail("<third@test>", "Sent to undisclosed recipients", Helpers.TextBody, null);
            using (ReceiveEmail frmReceive = Helpers.OpenReceiveWindow())
            {
                // The window's own run never gets past the licence check, so the test opens its
                // own POP3 session on the same mailbox to feed messages to the window's methods.
                Chilkat.MailMan mailMan = new Chilkat.MailMan { MailHost = "localhost", MailPort = Helpers.Pop3Port, PopUsername = "nv", PopPassword = "secret" };
                mailMan.Pop3Connect();
                mailMan.GetMailboxCount();

                Chilkat.Email mm = mailMan.FetchByMsgnum(1);
                Assert.False(frmReceive.isEmailExist(mm.GetHeaderField("Message-ID"), "22"));
                int SrNo;
                Assert.True(frmReceive.saveEmail(iAccountId, "Support", Guid.NewGuid().ToString(), mm, mm.GetPlainTextBody(), "22", out SrNo));
                Assert.True(frmReceive.isEmailExist("<first@test>", "22"));
                string sTicketId, sReplySubject;
                // A subject without the Ticket Id:- marker yields false, so the message starts a
                // new ticket; on tables emptied by Reset the first ticket id is 1.
                Assert.False(frmReceive.retriveTicketId(mm.Subject, out sTicketId, out sReplySubject));
                Assert.False(frmReceive.isTicketIdExists(sTicketId, 22));
                sTicketId = frmReceive.generateNewTicketId("22");
                Assert.Equal("1", sTicketId);
                frmReceive.updateMessageMaster(SrNo, sTicketId, "22");
                Assert.True(frmReceive.saveReplyEmail("22", sTicketId, "Auto Reply Email", iAccountId.ToString(), "support@localhost", mm.From, sReplySubject, "Thanks", "NEW"));

                // Two rows are expected: the incoming message and the queued auto reply. The reply
                // is addressed to the sender with the display name, while the incoming row keeps
                // bare addresses and only the text part of the multipart body.
                DataTable dtSaved = Helpers.Db.GetData("SELECT [From],[To],Cc,Subject,Conversation,Ticket_Id,Conversation_Sub_Type FROM Email_22_Master ORDER BY Conversation_Id");
                Assert.Equal(2, dtSaved.Rows.Count);
                Assert.Equal("alice@example.com", dtSaved.Rows[0]["From"]);
                Assert.Equal("support@localhost", dtSaved.Rows[0]["To"]);
                Assert.Equal("bob@example.com", dtSaved.Rows[0]["Cc"]);
                Assert.Equal("Ticket Id:-1 Printer broken", dtSaved.Rows[0]["Subject"]);
                Assert.Equal("See the note.", dtSaved.Rows[0]["Conversation"].ToString().Trim());
                Assert.Equal("Alice <alice@example.com>", dtSaved.Rows[1]["To"]);
                Assert.Equal("Out", dtSaved.Rows[1]["Conversation_Sub_Type"]);
                Assert.Equal(1, dtSaved.Rows[1]["Ticket_Id"]);

                Chilkat.Email mmReply = mailMan.FetchByMsgnum(2);
                frmReceive.saveEmail(iAccountId, "Support", Guid.NewGuid().ToString(), mmReply, mmReply.GetPlainTextBody(), "22", out SrNo);
                // The second subject carries Ticket Id:-1, so the marker is found and the message
                // is linked to ticket 1 instead of opening a new one.
                Assert.True(frmReceive.retriveTicketId(mmReply.Subject, out sTicketId, out sReplySubject));
                Assert.True(frmReceive.isTicketIdExists(sTicketId, 22));
                frmReceive.updateTicketId(sTicketId, SrNo, "22");
                Assert.Equal(1, Helpers.Db.ExecuteScalar("SELECT Ticket_Id FROM Email_22_Master WHERE Conversation_Id = " + SrNo));

                Chilkat.Email mmNoTo = mailMan.FetchByMsgnum(3);
                Assert.True(frmReceive.saveEmail(iAccountId, "Support", Guid.NewGuid().ToString(), mmNoTo, mmNoTo.GetPlainTextBody(), "22", out SrNo));

                frmReceive.deleteEmailFromMailBox(mailMan, 1);
                frmReceive.disconnectMailBox(ref mailMan);
                // One of three messages was deleted, and POP3 applies deletions when the session
                // ends, so after disconnecting the cur folder holds the other two.
                Assert.Equal(2, Directory.GetFiles(Path.Combine(Helpers.MailDir, "cur")).Length);
            }
        }
    }
}
