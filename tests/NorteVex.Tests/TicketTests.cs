/*
 * Exercises the receive window's overloads that work on the shared tables
 * (Email_Conversation_Master, Ticket_Master, TMS_Conversation_Master and Message_Master) instead
 * of the per-process ones, in one sequence over ticket 7 and a newly generated ticket.
 */
using System.Data;
using Xunit;

namespace NorteVex.Tests
{
    public class TicketTests
    {
        [Fact]
        public void SharedTableHelpers_SaveReplyFindEmailAndUpdateTicket()
        {
            Helpers.Reset();
            Helpers.Db.ExecuteCommand("INSERT INTO Ticket_Master(Ticket_Id,Status,Agent_Name,isChecked) VALUES(7,'Open','Ravi',1)");
            Helpers.Db.ExecuteCommand("INSERT INTO Email_Conversation_Master(Email_UId,Email_Message_Id,Ticket_Id) VALUES('u1','<known@test>',7)");
            using (ReceiveEmail frmReceive = new ReceiveEmail())
            {
                // Of the trailing id arguments, the test checks the first as Status_Id and the
                // last as Login_Id; a new row starts at 0 tries.
                Assert.True(frmReceive.saveReplyEmail("7", "Reply Email", "1", "support@localhost", "alice@example.com", "Ticket Id:-7 Done", "<p>Done</p>", "NEW", "2", "3", "4", "5"));
                DataRow dr = Helpers.Db.GetData("SELECT Conversation_Id,Ticket_Id,[To],Subject,Status_Id,Login_Id,Email_Status,No_Of_Try FROM Email_Conversation_Master WHERE Conversation_Type = 'Reply Email'").Rows[0];
                Assert.Equal(7, dr["Ticket_Id"]);
                Assert.Equal("alice@example.com", dr["To"]);
                Assert.Equal("Ticket Id:-7 Done", dr["Subject"]);
                Assert.Equal(2, dr["Status_Id"]);
                Assert.Equal(5, dr["Login_Id"]);
                Assert.Equal("NEW", dr["Email_Status"]);
                Assert.Equal(0, dr["No_Of_Try"]);

                string sTmsTicketId = frmReceive.generateNewTicketId("3", "alice@example.com", "support@localhost", "Printer", "It's broken", "alice@example.com", "4", "22");
                Assert.True(frmReceive.isTicketIdExists(sTmsTicketId));
                int iTmsConversationId = Helpers.Db.ExecuteScalar("INSERT INTO TMS_Conversation_Master(Subject) VALUES('Printer');SELECT SCOPE_IDENTITY()");
                frmReceive.updateMessageMaster(iTmsConversationId, "99", "New", "None");
                Assert.Equal(99, Helpers.Db.ExecuteScalar("SELECT Ticket_Id FROM TMS_Conversation_Master WHERE Conversation_Id = " + iTmsConversationId));
                frmReceive.updateTicketId(sTmsTicketId, iTmsConversationId);
                DataRow drTms = Helpers.Db.GetData("SELECT Ticket_Id,Status_Id,Queue_Id FROM TMS_Conversation_Master WHERE Conversation_Id = " + iTmsConversationId).Rows[0];
                // updateTicketId copies the new ticket's status and queue onto the conversation
                // row: Status_Id 4 and Queue_Id 3 are the values passed to generateNewTicketId
                // above.
                Assert.Equal(new object[] { int.Parse(sTmsTicketId), 4, 3 }, drTms.ItemArray);

                Assert.True(frmReceive.isEmailExist("<known@test>"));
                Assert.False(frmReceive.isEmailExist("<unknown@test>"));
                // Ticket 7 is Open, so the check passes when asked about Closed and fails when
                // asked about Open. It holds when the ticket exists with a status other than the
                // one given.
                Assert.True(frmReceive.isTicketIdExists("7", "Closed"));
                Assert.False(frmReceive.isTicketIdExists("7", "Open"));

                string sLatestStatus, sAgentName;
                // The call hands back the status and agent from before the change, then sets the
                // new status and clears isChecked.
                frmReceive.updateTicketId("7", "Reopened", out sLatestStatus, out sAgentName);
                Assert.Equal("Open", sLatestStatus);
                Assert.Equal("Ravi", sAgentName);
                DataRow drTicket = Helpers.Db.GetData("SELECT Status,isChecked FROM Ticket_Master WHERE Ticket_Id = 7").Rows[0];
                Assert.Equal("Reopened", drTicket["Status"]);
                Assert.Equal(false, drTicket["isChecked"]);

                // The auto-response log adds exactly one Message_Master row for ticket 7 with the
                // given subject and send status.
                frmReceive.generateTicketLogForAutoResponse("1", "Support", "7", "support@localhost", "alice@example.com", "", "", "Ticket Id:-7", "<p>Done</p>", "Open", "Ravi", "SEND");
                Assert.Equal(1, Helpers.Db.ExecuteScalar("SELECT COUNT(*) FROM Message_Master WHERE Ticket_Id = 7 AND Email_Subject = 'Ticket Id:-7' AND Email_Sent_Status = 'SEND'"));
            }
        }
    }
}
