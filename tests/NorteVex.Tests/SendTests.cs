/*
 * Checks the Sending Email window end to end against the local SMTP server. Rows are queued
 * through the receive window's saveReplyEmail, and the send window is shown and pumped until it
 * closes itself. The test then reads back each row's status and try count and the messages the
 * server stored. Private settings are forced with WithSetting, and the cancel handler is invoked
 * by reflection.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using Xunit;

namespace NorteVex.Tests
{
    public class SendTests
    {
        /// <summary>Queues outgoing rows for a process, the way the receive run's auto reply does.</summary>
        private static void QueueReplies(string sProcessId, int iAccountId, params string[] arStatus)
        {
            // Opening the receive window first creates the process's Email_<pid>_Master table. Row
            // i gets ticket id i+1 (the first row gets 1) and a body that holds the ##Ref_No##
            // placeholder.
            using (ReceiveEmail frmReceive = Helpers.OpenReceiveWindow())
                for (int i = 0; i < arStatus.Length; i++)
                    frmReceive.saveReplyEmail(sProcessId, (i + 1).ToString(), "Auto Reply Email", iAccountId.ToString(), "support@localhost", "Alice <alice@example.com>", "Ticket Id:-" + (i + 1) + " Printer", "<p>Ref ##Ref_No##</p>", arStatus[i]);
        }

        [Fact]
        public void SendWindow_SendsANewOutgoingRow_AndMarksItSend()
        {
            Helpers.Reset();
            QueueReplies("31", Helpers.AddAccount(31), "NEW");
            Helpers.RunSendWindow(new SendEmail());
            DataRow dr = Helpers.Db.GetData("SELECT Email_Status,No_Of_Try FROM Email_31_Master").Rows[0];
            Assert.Equal("SEND", dr["Email_Status"]);
            Assert.Equal(1, dr["No_Of_Try"]);
            Assert.Contains("Subject: Ticket Id:-1 Printer", Helpers.SentMail());
            // The ##Ref_No## placeholder is expected to be replaced with 0 in the sent text.
            Assert.Contains("<p>Ref 0</p>", Helpers.SentMail());
        }

        [Fact]
        public void SendRun_WithTheSmtpServerDown_MarksErrorAndCountsTheTry_UpToNoOfMaxTry()
        {
            Helpers.Reset();
            QueueReplies("32", Helpers.AddAccount(32, Helpers.ClosedPort), "NEW", "ERROR", "ERROR");
            // With no server on ClosedPort every attempt fails. The NEW row goes to ERROR with 1
            // try, the row at 10 tries is tried again and reaches 11, and the row already at 11 is
            // not tried, so it stays at 11.
            Helpers.Db.ExecuteCommand("UPDATE Email_32_Master SET No_Of_Try = 10 WHERE Ticket_Id = 2;UPDATE Email_32_Master SET No_Of_Try = 11 WHERE Ticket_Id = 3");
            Helpers.RunSendWindow(new SendEmail());
            DataTable dt = Helpers.Db.GetData("SELECT Email_Status,No_Of_Try FROM Email_32_Master ORDER BY Ticket_Id");
            Assert.Equal("ERROR", dt.Rows[0]["Email_Status"]);
            Assert.Equal(1, dt.Rows[0]["No_Of_Try"]);
            Assert.Equal(11, dt.Rows[1]["No_Of_Try"]);
            Assert.Equal(11, dt.Rows[2]["No_Of_Try"]);
        }

        [Fact]
        public void Cancel_WhileSending_StopsAfterTheCurrentRow_AndMarksWhatWasSent()
        {
            Helpers.Reset();
            QueueReplies("36", Helpers.AddAccount(36), "NEW", "NEW", "NEW", "NEW");
            // Reset leaves SentDir alone, so files from earlier tests are counted first and only
            // the difference is compared.
            int iSentBefore = Directory.GetFiles(Helpers.SentDir, "*", SearchOption.AllDirectories).Length;
            SendEmail frmSend = new SendEmail();
            frmSend.Show();
            Assert.True(Helpers.Pump(() => Helpers.Status(frmSend).Contains("Sending email to")));
            typeof(SendEmail).GetMethod("btnCancel_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(frmSend, new object[] { null, EventArgs.Empty });
            Assert.True(Helpers.Pump(() => frmSend.IsDisposed));
            int iMarkedSend = Helpers.Db.ExecuteScalar("SELECT COUNT(*) FROM Email_36_Master WHERE Email_Status = 'SEND'");
            // Cancelling after the first send starts must leave at least one row sent but not all
            // four, and each row marked SEND must match one message that reached the server.
            Assert.InRange(iMarkedSend, 1, 3);
            Assert.Equal(iMarkedSend, Directory.GetFiles(Helpers.SentDir, "*", SearchOption.AllDirectories).Length - iSentBefore);
        }

        [Fact]
        public void StopSettings_CloseTheWindowsWithoutWork()
        {
            Helpers.Reset();
            QueueReplies("33", Helpers.AddAccount(33), "NEW");
            // StopOutGoing is set before Show, so the run closes without sending and the row stays
            // NEW.
            Helpers.RunSendWindow(new SendEmail().WithSetting("StopOutGoing", true));
            Assert.Equal("NEW", Helpers.Db.ExecuteScalarString("SELECT Email_Status FROM Email_33_Master"));
            Assert.Contains("Outgoing email has been stoped.", Helpers.TraceFile("Outbox"));

            Helpers.AddAccount(34);
            ReceiveEmail frmReceive = new ReceiveEmail().WithSetting("StopIncoming", true);
            frmReceive.Show();
            Assert.True(Helpers.Pump(() => frmReceive.IsDisposed));
            Assert.False(Helpers.Db.IsTableExist("Email_34_Master"));
        }

        [Fact]
        public void SendTMSEmailAlso_SendsTheTmsRowsBesideTheProcessRows()
        {
            Helpers.Reset();
            QueueReplies("35", Helpers.AddAccount(35), "NEW");
            int iTmsAccountId = Helpers.Db.ExecuteScalar("INSERT INTO TMS_Email_Accounts(Display_Name,Email_Id,User_Name,Email_Password,SMTP_Server,SMTP_Port,SMTP_isSSL) VALUES('TMS','tms@localhost','nv','secret','localhost'," + Helpers.SmtpPort + ",0);SELECT SCOPE_IDENTITY()");
            // The TMS row's body uses ##Ticket_Id##, which the send is expected to fill from that
            // row's Ticket_Id column, 77.
            Helpers.Db.ExecuteCommand("INSERT INTO TMS_Conversation_Master(Account_Id,[From],[To],Subject,Conversation,Email_Status,No_Of_Try,Ticket_Id) VALUES(" + iTmsAccountId + ",'tms@localhost','carol@example.com','TMS ticket','Ticket ##Ticket_Id##','NEW',0,77)");
            Helpers.RunSendWindow(new SendEmail().WithSetting("SendTMSEmailAlso", true));
            Assert.Equal("SEND", Helpers.Db.ExecuteScalarString("SELECT Email_Status FROM TMS_Conversation_Master"));
            Assert.Equal("SEND", Helpers.Db.ExecuteScalarString("SELECT Email_Status FROM Email_35_Master"));
            Assert.Contains("Ticket 77", Helpers.SentMail());
        }
    }
}
