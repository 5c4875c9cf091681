-- Example rows: one process and one mailbox account, reading POP3 on localhost:110 and sending over
-- SMTP on localhost:25, with an auto reply. The start command loads this file when it creates the database.
INSERT INTO Process (Pid, Save_Email_To_TMS) VALUES (1, 0);
INSERT INTO Email_Template (Email_Subject, Email_Content) VALUES ('Ticket Id:-##Ticket_Id## We have your mail', '<p>Thank you. Your ticket is ##Ticket_Id##.</p>##Orignal_Mail##');
INSERT INTO Email_Accounts (Display_Name, Email_Id, User_Name, [Password], POP3_Server, POP3_Port, POP3_isSSl, SMTP_Server, SMTP_Port,
    SMTP_isSSL, isAutoResponse, Auto_Response_EMail, Process_Id, Enable_Incoming_Email)
VALUES ('Support', 'support@localhost', 'support', 'secret', 'localhost', 110, 0, 'localhost', 25, 0, 1, 1, 1, 1);
