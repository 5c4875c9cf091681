-- NorteVex tables, with the columns the back end reads and writes. Plain T-SQL: SQL Server runs it as
-- it is, and so does the SQL Server stand-in in stubs/SqlServer. ReceiveEmail creates the per-process
-- tables Email_<Process_Id>_Master and Email_<Process_Id>_Attachements itself.
CREATE TABLE Process (Pid int NOT NULL, Save_Email_To_TMS bit NULL DEFAULT (0));

CREATE TABLE Email_Template (Email_Template_Id int IDENTITY(1,1) NOT NULL, Email_Subject nvarchar(500) NULL, Email_Content nvarchar(max) NULL);

CREATE TABLE Email_Accounts (Account_Id int IDENTITY(1,1) NOT NULL, Display_Name nvarchar(100) NULL, Email_Id nvarchar(320) NULL,
    User_Name nvarchar(320) NULL, [Password] nvarchar(100) NULL, POP3_Server nvarchar(200) NULL, POP3_Port int NULL, POP3_isSSl bit NULL,
    SMTP_Server nvarchar(200) NULL, SMTP_Port int NULL, SMTP_isSSL bit NULL, isAutoResponse bit NULL, Auto_Response_EMail int NULL,
    Process_Id int NULL, Enable_Incoming_Email bit NULL);

CREATE TABLE TMS_Email_Accounts (Account_Id int IDENTITY(1,1) NOT NULL, Display_Name nvarchar(100) NULL, Email_Id nvarchar(320) NULL,
    User_Name nvarchar(320) NULL, Email_Password nvarchar(100) NULL, POP3_Server nvarchar(200) NULL, POP3_Port int NULL, POP3_isSSl bit NULL,
    SMTP_Server nvarchar(200) NULL, SMTP_Port int NULL, SMTP_isSSL bit NULL);

CREATE TABLE TMS_Queue_Master (Queue_Id int IDENTITY(1,1) NOT NULL, Default_Account_Id int NULL, Auto_Reply_Email int NULL,
    Auto_Email_To nvarchar(320) NULL, isActive bit NULL, Process_Id int NULL);

CREATE TABLE TMS_Queue_EmailAccount (Queue_Id int NOT NULL, Account_Id int NOT NULL);

CREATE TABLE TMS_Template_Master (Template_Id int IDENTITY(1,1) NOT NULL, Email_Subject nvarchar(500) NULL, Template_Body nvarchar(max) NULL);

CREATE TABLE TMS_Status_Master (Status_Id int IDENTITY(1,1) NOT NULL, Status_Name nvarchar(100) NULL, Status_Type nvarchar(50) NULL,
    isActive bit NULL, Order_No int NULL);

CREATE TABLE TMS_Conversation_Master (Conversation_Id int IDENTITY(1,1) NOT NULL, Conversation_Date datetime NULL, Account_Id int NULL,
    Email_UId varchar(500) NULL, Email_Message_Id varchar(500) NULL, [From] nvarchar(max) NULL, [To] nvarchar(max) NULL, Cc nvarchar(max) NULL,
    Bcc nvarchar(max) NULL, [Subject] nvarchar(max) NULL, [Conversation] nvarchar(max) NULL, Email_RawContent nvarchar(max) NULL,
    Status_Id int NULL, Queue_Id int NULL, Priority_Id int NULL, Login_Id int NULL, Conversation_Type varchar(30) NULL,
    Email_Status varchar(30) NULL, No_Of_Try int NULL, Ticket_Id int NULL);

CREATE TABLE TMS_Ticket_Master (Ticket_Id int IDENTITY(1,1) NOT NULL, Ticket_Prefix varchar(10) NULL, Ticket_Suffix varchar(10) NULL,
    Customer_Id int NULL, Process_Id int NULL, [Subject] nvarchar(max) NULL, Body_Text nvarchar(max) NULL, Start_Date datetime NULL,
    [From] nvarchar(max) NULL, [To] nvarchar(max) NULL, Start_Mode varchar(30) NULL, Status_Id int NULL, Queue_Id int NULL,
    Priority_Id int NULL, Login_Id int NULL, Last_Updated_By int NULL, Last_Updated_On datetime NULL, isChecked bit NULL,
    Checked_By int NULL, Checked_On datetime NULL, isAssigned bit NULL, Assigned_To int NULL, Assigned_By int NULL,
    Assigned_On datetime NULL, Email_Size int NULL);

CREATE TABLE Email_Conversation_Master (Conversation_Id int IDENTITY(1,1) NOT NULL, Conversation_Date datetime NULL,
    Conversation_Type varchar(30) NULL, Ticket_Id int NULL, Account_Id int NULL, Email_UId varchar(500) NULL,
    Email_Message_Id varchar(500) NULL, [From] nvarchar(max) NULL, [To] nvarchar(max) NULL, Bcc nvarchar(max) NULL, Cc nvarchar(max) NULL,
    [Subject] nvarchar(max) NULL, [Conversation] nvarchar(max) NULL, Email_RawContent nvarchar(max) NULL, Status_Id int NULL,
    Priority_Id int NULL, Queue_Id int NULL, Login_Id int NULL, Email_Status varchar(30) NULL, No_Of_Try int NULL, Email_Size int NULL);

CREATE TABLE Ticket_Master (Ticket_Id int NOT NULL, [Status] nvarchar(50) NULL, Agent_Name nvarchar(100) NULL, isChecked bit NULL,
    Last_Updated_On datetime NULL);

CREATE TABLE Message_Master (Lead_Id int NULL, Campaign_Id int NULL, Message_Date datetime NULL, Ticket_Id int NULL, Process_Id int NULL,
    Process_Name nvarchar(100) NULL, Email_From nvarchar(max) NULL, Email_To nvarchar(max) NULL, Email_Cc nvarchar(max) NULL,
    Email_Bcc nvarchar(max) NULL, Email_Subject nvarchar(max) NULL, Email_Content nvarchar(max) NULL, Remarks nvarchar(max) NULL,
    [Status] nvarchar(50) NULL, Sub_Status nvarchar(50) NULL, Disposition nvarchar(50) NULL, Agent_Name nvarchar(100) NULL,
    Message_Type nvarchar(50) NULL, Email_Sent_Status nvarchar(50) NULL, isActive bit NULL);

CREATE TABLE Ticket_Action_Log (Action_Log_Id int IDENTITY(1,1) NOT NULL, Ticket_Id int NULL, Login_Id int NULL,
    Action_Name nvarchar(100) NULL, Action_Description nvarchar(max) NULL, Action_Date datetime NULL);
