/*
 * Reads incoming mail for every account that has incoming mail enabled, while showing progress in
 * a small window. On load it reads the account rows from the database and creates each process's
 * Email_<Process_Id>_Master and _Attachements tables if they are missing, then starts a worker
 * thread. For each account in turn, the thread connects a Chilkat MailMan over POP3, fetches each
 * message by number, skips Message-IDs already stored, saves the message and its attachment files,
 * and links it to a ticket. Linking uses either the per-process tables or the TMS tables, chosen
 * by Save_Email_To_TMS, and may also store an auto-reply row and delete the message from the
 * server. The worker reaches the label and progress bar only through Invoke, and stops early when
 * the Cancel button sets the shared StopIncoming flag. It closes the window once every mailbox is
 * done; a second group of helpers does the same kind of work with Pop3MimeClient and RxMailMessage
 * objects.
 */
using System;
using System.IO;
using System.Configuration;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using Pop3;
using Chilkat;
namespace NorteVex
{
    public partial class ReceiveEmail : Form
    {
        #region global variable
        /// <summary>
        /// Helper that runs every database query, scalar lookup and string-to-int conversion in
        /// this form.
        /// </summary>
        private FunctionClass FunctionClassObj = new FunctionClass();
        /// <summary>
        /// Holds one row per enabled account once ReceiveEmail_Load has run; row i is always paired
        /// with arMailBox[i] in readEmail.
        /// </summary>
        private DataTable dtMailbox = new DataTable();
        /// <summary>
        /// Bounds the outer mailbox loop in readEmail and the disconnect loop in EMailBox_Trace.
        /// </summary>
        private int iTotalMailBox = 0;

        /// <summary>
        /// Attachment root; each file lands under &lt;root&gt;\attachement\&lt;message
        /// guid&gt;\&lt;attachment index&gt;\&lt;name&gt;.
        /// </summary>
        private string sAttachementFolder;
        /// <summary>
        /// Trace log folder; the constructor sets it to the working directory first and only
        /// replaces it when TracingFolder is configured.
        /// </summary>
        private string sTracingFolder;
        /// <summary>
        /// Progress points each mailbox may add to the bar, floor(100 / count); with 3 mailboxes
        /// that is 33, so all three together fill 99 of 100.
        /// </summary>
        private decimal mainstepValue;   // = 100 / mailbox count

        /// <summary>
        /// The four flags below are replaced only when their app setting is present and non-empty.
        /// </summary>
        private bool enableTracingToFile = true;
        private bool enableAutoReply = false;
        private bool enableAutoDeleteEmail = false;
        /// <summary>
        /// Starts true, so the window closes straight away unless the config sets StopIncoming to
        /// false; the Cancel button sets it back to true to end a running read.
        /// </summary>
        private bool StopIncoming = true;

        /// <summary>
        /// True only during the two-second pause that EMailBox_Trace makes; while it is set the
        /// worker fetches nothing and disconnects the current mailbox.
        /// </summary>
        private bool bWaitForStart = false;

        /// <summary>
        /// Replaced by the noOfMaxTry setting in the constructor.
        /// </summary>
        private int noOfMaxTry = 10;

        /// <summary>
        /// One MailMan per account row, created by the worker as it reaches that row and read by
        /// EMailBox_Trace on another thread.
        /// </summary>
        private Chilkat.MailMan[] arMailBox;
        /// <summary>
        /// The worker running readEmail(); btnCancel_Click checks IsAlive to decide between
        /// stopping it and closing the window.
        /// </summary>
        private Thread tReadEmail;
        #endregion

        #region init

        /// <summary>
        /// Builds the controls and then reads settings in a fixed order; the first setting that
        /// throws ends the reading, so the settings after it keep their defaults.
        /// </summary>
        public ReceiveEmail()
        {
            try
            {
                InitializeComponent();
                // Set before any other setting so that a failure later on still has a folder to
                // trace to.
                sTracingFolder = Directory.GetCurrentDirectory();
                // Convert.ToString turns a missing key into an empty string, so an absent key
                // leaves the default; Convert.ToBoolean accepts only "True" or "False" in any case
                // and throws on anything else.
                if (!string.IsNullOrEmpty(Convert.ToString(ConfigurationManager.AppSettings["enableTracingToFile"])))
                    enableTracingToFile = Convert.ToBoolean(ConfigurationManager.AppSettings["enableTracingToFile"].ToString());
                if (!string.IsNullOrEmpty(Convert.ToString(ConfigurationManager.AppSettings["enableAutoReply"])))
                    enableAutoReply = Convert.ToBoolean(ConfigurationManager.AppSettings["enableAutoReply"].ToString());
                if (!string.IsNullOrEmpty(Convert.ToString(ConfigurationManager.AppSettings["enableAutoDeleteEmail"])))
                    enableAutoDeleteEmail = Convert.ToBoolean(ConfigurationManager.AppSettings["enableAutoDeleteEmail"].ToString());
                if (!string.IsNullOrEmpty(Convert.ToString(ConfigurationManager.AppSettings["StopIncoming"])))
                    StopIncoming = Convert.ToBoolean(ConfigurationManager.AppSettings["StopIncoming"].ToString());
                // Read without the emptiness check, so a missing noOfMaxTry key throws here and
                // the catch skips TracingFolder and AttachementFolder.
                noOfMaxTry = FunctionClassObj.StringToInt(ConfigurationManager.AppSettings["noOfMaxTry"].ToString());
                if (!string.IsNullOrEmpty(Convert.ToString(ConfigurationManager.AppSettings["TracingFolder"])))
                    sTracingFolder = ConfigurationManager.AppSettings["TracingFolder"].ToString();
                // A missing AttachementFolder key throws here, so the attachement folder is not
                // created.
                sAttachementFolder = ConfigurationManager.AppSettings["AttachementFolder"].ToString();
                // Creates only the top-level folder; readEmail creates the per-message and
                // per-attachment subfolders as it saves files.
                if (!Directory.Exists(sAttachementFolder + @"\attachement")) Directory.CreateDirectory(sAttachementFolder + @"\attachement");
            }
            catch (Exception ex)
            {
                // The message goes to the log file only if tracing was still enabled when the
                // exception was thrown.
                traceWithTime("Erorr Initialisation Incoming Email : " + ex.Message);
            }
        }
        #endregion

        #region Readtemail
        /// <summary>
        /// Runs on the UI thread; everything the worker reads (dtMailbox, arMailBox, mainstepValue)
        /// is set here before the thread is started.
        /// </summary>
        private void ReceiveEmail_Load(object sender, EventArgs e)
        {

            // With StopIncoming true at load, no query runs and no thread starts; the else branch
            // just closes the window.
            if (!StopIncoming)
            {
                traceWithTime("Start Receiving Email");
                // The aliases (Account_Name, Email_Password, Template_Body) are the column names
                // readEmail reads. The LEFT JOINs keep accounts that have no template or process,
                // whose Email_Subject and Template_Body then come back as DBNull and read as empty
                // strings. ISNULL makes a missing Save_Email_To_TMS read as 0, the non-TMS path.
                dtMailbox = FunctionClassObj.GetData("SELECT Account_ID,Display_Name Account_Name,Email_Id,User_Name,[Password] Email_Password,POP3_Server,POP3_Port,POP3_isSSl,SMTP_Server,SMTP_Port,SMTP_isSSL,isAutoResponse,Email_Subject,Email_Content Template_Body,Process_Id,Email_Accounts.Auto_Response_EMail,ISNULL(Save_Email_To_TMS,0) Save_Email_To_TMS FROM Email_Accounts LEFT JOIN Email_Template ON Email_Template.Email_Template_Id = Email_Accounts.Auto_Response_EMail LEFT JOIN Process ON Process.Pid=Email_Accounts.Process_Id WHERE Enable_Incoming_Email=1");
                // Each row's Process_Id names its tables; accounts that share a process share the
                // tables, and the existence check stops the second account from creating them
                // again.
                foreach (DataRow dr in dtMailbox.Rows)
                {
                    // Conversation_Id is an identity column; saveEmail reads the new value back as
                    // SrNo and passes it to the attachment rows and the ticket updates.
                    if (!FunctionClassObj.IsTableExist("Email_" + dr["Process_Id"].ToString() + "_Master")) FunctionClassObj.CreateTable("Email_" + dr["Process_Id"].ToString() + "_Master", "Conversation_Id int IDENTITY(1,1) NOT NULL,Conversation_Date datetime NULL,Conversation_Type varchar(30) NULL,Conversation_Sub_Type varchar(30) NULL,Account_Id int NULL,Process_Id int NULL,Phone_No varchar(16) NULL,Master_Id int NULL,Ticket_Id int NULL,Email_Uid varchar(500) NULL,Email_Message_Id varchar(500) NULL,[From] varchar(320) NULL,[To] nvarchar(max) NULL,Cc nvarchar(max) NULL,Bcc nvarchar(max) NULL,[Subject] nvarchar(max) NULL,[Conversation] nvarchar(max) NULL,Email_RawContent nvarchar(max) NULL,Email_Status varchar(30) NULL,SMS_Status varchar(30) NULL,No_Of_Try int NULL,Max_Try int NULL,rFlag bit NULL DEFAULT (0),AssignBy VARCHAR(50),Follow_Up_Date DATETIME,AssignTo VARCHAR(50),Assigned_On DATETIME");
                    // Attachment rows point to files on disk through Attachement_FilePath; the
                    // image column is left empty by readEmail.
                    if (!FunctionClassObj.IsTableExist("Email_" + dr["Process_Id"].ToString() + "_Attachements")) FunctionClassObj.CreateTable("Email_" + dr["Process_Id"].ToString() + "_Attachements", "Attachement_Id int IDENTITY(1,1) NOT NULL,Conversation_Id int NULL,Attachement_Name varchar(200) NULL,Content_Type varchar(200) NULL,Attachement image NULL,Attachement_FilePath varchar(200) NULL");
                }
                // The array gets one slot per row, and readEmail fills each slot when it reaches
                // that account.
                iTotalMailBox = dtMailbox.Rows.Count;
                arMailBox = new MailMan[iTotalMailBox];
                traceWithTime("Total " + iTotalMailBox + " Active MailBox found(s)");
                lblStatus.Text = "Total " + iTotalMailBox + " Active MailBox found(s)";
                // Math.Floor drops the fraction, so 7 mailboxes get 14 points each (98 in all);
                // with no mailboxes the value is 1, but the worker's loop then does not run.
                if (iTotalMailBox > 0)
                    mainstepValue = Math.Floor(100 / Convert.ToDecimal(iTotalMailBox));
                else
                    mainstepValue = 1;
                // The thread is started last so that the tables and fields above are ready before
                // readEmail reads them.
                tReadEmail = new Thread(readEmail);
                tReadEmail.Start();
                traceWithTime("Thread Start..");
            }
            else
            {
                // Closing is posted with BeginInvoke, so it runs after this Load handler has
                // returned.
                traceWithTime("Incoming email has been stoped.");
                this.BeginInvoke((MethodInvoker)(() => Close()));
            }
        }
        /// <summary>
        /// Worker body. Mailboxes are handled one at a time, in dtMailbox row order. Within a
        /// mailbox, messages are handled in ascending message number. Each message goes save, then
        /// attachments, then ticket, then optional delete.
        /// </summary>
        public void readEmail()
        {
            try
            {
                // Tells the rest of the program a read is in progress; it is cleared at the end of
                // this method and in ReceiveEmail_FormClosing.
                Program.isReceivingEmail = true;
                string sNewUniqueMailEmailId;
                int SrNo;
                int iTmsSrNo;

                // Reused for every message; retriveTicketId overwrites it each time before it is
                // read.
                string sTrackerTicketId = "";
                traceWithTime("Start reading email..");
                int i = 0;
                // StopIncoming is checked again before each mailbox and before each message, so
                // Cancel takes effect after the current message.
                while (i < iTotalMailBox && !StopIncoming)
                {
                    String Process = dtMailbox.Rows[i]["Process_Id"].ToString();
                    traceWithTime("Start reading email for Process Id :" + Process);
                    // A new MailMan is built for each account, so no settings carry over from one
                    // account to the next.
                    arMailBox[i] = new Chilkat.MailMan();
                    if (arMailBox[i] != null)
                    {
                        // If unlocking fails the whole method returns at once: later mailboxes are
                        // not read, isReceivingEmail stays true, and this thread does not close
                        // the window.
                        if (!arMailBox[i].UnlockComponent("CHILKAT_UNLOCK_CODE"))
                        {
                            traceWithTime("Error in Key :" + arMailBox[i].LastErrorText);
                            return;
                        }
                        traceWithTime("Start applying config");
                        // Host, user, password, SSL and port come from the account row; POP3_isSSl
                        // must read as "True" or "False", or Convert.ToBoolean throws into the
                        // outer catch.
                        arMailBox[i].MailHost = dtMailbox.Rows[i]["POP3_Server"].ToString();
                        arMailBox[i].PopUsername = dtMailbox.Rows[i]["User_Name"].ToString();
                        arMailBox[i].PopPassword = dtMailbox.Rows[i]["Email_Password"].ToString();
                        arMailBox[i].PopSsl = Convert.ToBoolean(dtMailbox.Rows[i]["POP3_isSSl"].ToString());
                        arMailBox[i].MailPort = FunctionClassObj.StringToInt(dtMailbox.Rows[i]["POP3_Port"].ToString());
                        // SOCKS proxy settings come from the app settings and are the same for
                        // every account; a missing key gives null here.
                        arMailBox[i].SocksUsername = ConfigurationManager.AppSettings["SocksUsername"];
                        arMailBox[i].SocksPassword = ConfigurationManager.AppSettings["SocksPassword"];
                        arMailBox[i].SocksHostname = ConfigurationManager.AppSettings["SocksHostname"];
                        arMailBox[i].SocksPort = FunctionClassObj.StringToInt(ConfigurationManager.AppSettings["SocksPort"]);
                        arMailBox[i].SocksVersion = FunctionClassObj.StringToInt(ConfigurationManager.AppSettings["SocksVersion"]);
                        // The connect result is not returned here; the IsPop3Connected check
                        // further down decides whether this mailbox is read.
                        arMailBox[i].Pop3Connect();
                        traceWithTime("POP3 Connected :" + arMailBox[i].IsPop3Connected);
                    }
                    // Set after Pop3Connect, so it governs the reads that follow.
                    arMailBox[i].ReadTimeout = 300;// 5 min
                    // A mailbox that did not connect adds nothing to the progress bar, and the
                    // loop goes straight to disconnect and the next account.
                    if (arMailBox[i].IsPop3Connected)
                    {
                        int iTotalEmailNo;
                        int noOfEmails;
                        decimal stepValue;
                        decimal remainder;
                        // The count is taken once; noOfEmails counts down from it. The number
                        // fetched is iTotalEmailNo - noOfEmails + 1, so with 5 messages it runs 1,
                        // 2, 3, 4, 5.
                        noOfEmails = iTotalEmailNo = arMailBox[i].GetMailboxCount();
                        if (noOfEmails > 0)
                        {
                            // Splits the mailbox's share evenly across messages: a share of 33
                            // with 4 messages gives stepValue 8 and remainder 1, and 4 × 8 + 1 =
                            // 33.
                            stepValue = Math.Floor(mainstepValue / noOfEmails);
                            remainder = mainstepValue - (stepValue * noOfEmails);
                        }
                        else
                        {
                            // With no messages the whole share is added at once, after the empty
                            // loop.
                            stepValue = 0;
                            remainder = mainstepValue;
                        }
                        // Leaves early if Cancel sets StopIncoming; the remainder is still added
                        // after the loop.
                        while (noOfEmails > 0 && !StopIncoming)
                        {
                            // While the pause is on, noOfEmails does not change, so the same
                            // message number is tried again once the flag clears.
                            if (!bWaitForStart)
                            {
                                try
                                {
                                    // Reset for each message so a failed fetch leaves no guid from
                                    // the previous one.
                                    sNewUniqueMailEmailId = "";
                                    // A null result (fetch failed) skips saving and deleting, but
                                    // the message is still counted and the bar still moves.
                                    Chilkat.Email mm = arMailBox[i].FetchByMsgnum(iTotalEmailNo - noOfEmails + 1);
                                    if (mm != null)
                                    {
                                        // The guid is stored as Email_UId and names this message's
                                        // attachment folder.
                                        sNewUniqueMailEmailId = Guid.NewGuid().ToString();
                                        string emailbody;
                                        // Duplicates are found by Message-ID in this process's
                                        // table only; a message already stored skips everything up
                                        // to the delete step, which still runs when auto-delete is
                                        // on.
                                        if (!isEmailExist(mm.GetHeaderField("Message-ID"), Process))
                                        {
                                            // The HTML body is used when there is one; otherwise
                                            // the plain text body. This text is stored and used in
                                            // auto-replies.
                                            if (mm.HasHtmlBody())
                                                emailbody = mm.GetHtmlBody();
                                            else
                                                emailbody = mm.GetPlainTextBody();
                                            // Delete bounce messages without saving them, since auto replying to an unavailable mailbox leads to a reply loop.
                                            if (mm.Subject.ToLower() == "mail delivery failed: returning message to sender")
                                            {
                                                // Bounces are deleted whatever enableAutoDeleteEmail
                                                // says. They are matched by exact subject, with case
                                                // ignored.
                                                deleteEmailFromMailBox(arMailBox[i], iTotalEmailNo - noOfEmails + 1);
                                                noOfEmails--;
                                                // continue skips the progress update at the end of
                                                // the loop body, so a deleted bounce adds no points
                                                // to the bar.
                                                continue;
                                            }
                                            //Save Email Master
                                            saveEmail(FunctionClassObj.StringToInt(dtMailbox.Rows[i]["Account_Id"].ToString()), dtMailbox.Rows[i]["Account_Name"].ToString(), sNewUniqueMailEmailId, mm, emailbody, Process, out SrNo);
                                            //Start Attachment
                                            if (SrNo > 0)
                                            {
                                                // Attachments are written only when the master row
                                                // was inserted, because each row needs that row's
                                                // Conversation_Id.
                                                int iTotalAttachements = mm.NumAttachments;
                                                if (iTotalAttachements > 0)
                                                {
                                                    // Kept relative so the database row holds the same
                                                    // path whatever the attachment root is.
                                                    string sAttachementPath = @"\attachement\" + sNewUniqueMailEmailId;
                                                    if (!Directory.Exists(sAttachementFolder + sAttachementPath)) Directory.CreateDirectory(sAttachementFolder + sAttachementPath);
                                                    for (int k = 0; k < iTotalAttachements; k++)
                                                    {
                                                        // One numbered subfolder per attachment, so two
                                                        // attachments with the same cleaned-up name do not
                                                        // overwrite each other; the first file ends up at
                                                        // <root>\attachement\<guid>\0\<name>.
                                                        if (!Directory.Exists(sAttachementFolder + sAttachementPath + @"\" + k)) Directory.CreateDirectory(sAttachementFolder + sAttachementPath + @"\" + k);
                                                        // The name is replaced before saving, so
                                                        // SaveAttachedFile writes under the cleaned name and
                                                        // the GetAttachmentFilename calls below return it.
                                                        mm.SetAttachmentFilename(k, attachmentFileName(mm.GetAttachmentFilename(k)));
                                                        mm.SaveAttachedFile(k, sAttachementFolder + @"\" + sAttachementPath + @"\" + k);
                                                        // Built from the name after the rename, so the
                                                        // stored path matches the file written just above.
                                                        String path = sAttachementPath + @"\" + k + @"\" + mm.GetAttachmentFilename(k);
                                                        // Quotes are removed from the name and path but
                                                        // doubled in the content type; the stored path is
                                                        // prefixed with "~\" and the image column is not
                                                        // filled.
                                                        FunctionClassObj.ExecuteCommand("INSERT INTO Email_" + Process + "_Attachements(Conversation_Id,Attachement_Name,Content_Type,Attachement_FilePath) Values('" + SrNo + "','" + mm.GetAttachmentFilename(k).Replace("'", "") + "','" + mm.GetAttachmentContentType(k).Replace("'", "''") + "','~\\" + path.Replace("'", "") + "')");
                                                        traceWithTime("Email attachement saved at " + path + " for Message Id :" + SrNo);
                                                    }
                                                }
                                            }
                                            //End saving Attachment
                                            //Retrive ticket no from subject if exist.
                                            string replySubject;
                                            // Sets sTrackerTicketId to the digits after "Ticket
                                            // Id:-" in the subject, or to "" if there are none,
                                            // and sets replySubject.
                                            retriveTicketId(mm.Subject, out sTrackerTicketId, out replySubject);
                                            //Without using TMS Template
                                            if (!Convert.ToBoolean(dtMailbox.Rows[i]["Save_Email_To_TMS"].ToString()))
                                            {
                                                //check tracker ticket id from email subject and attached to the same email to the ticket.
                                                if (isTicketIdExists(sTrackerTicketId, FunctionClassObj.StringToInt(Process)))
                                                {
                                                    //if tracking id exists update it in message master
                                                    updateTicketId(sTrackerTicketId, SrNo, Process);
                                                }
                                                else
                                                {
                                                    //if not save it as new email
                                                    //generate teacker ticket id
                                                    sTrackerTicketId = generateNewTicketId(Process);
                                                    //save to message master
                                                    updateMessageMaster(SrNo, sTrackerTicketId, Process);
                                                    // send auto reply email for new email and update ticket log
                                                    if ((enableAutoReply && dtMailbox.Rows[i]["isAutoResponse"].ToString() == "True" && FunctionClassObj.StringToInt(dtMailbox.Rows[i]["Auto_Response_EMail"].ToString()) > 0))
                                                    {
                                                        // Template reply: ##Ticket_Id## is filled in the
                                                        // subject and body, and ##Orignal_Mail## gets the
                                                        // received body. HtmlDecode runs after the
                                                        // replacements, so entities in the inserted body are
                                                        // decoded too. The reply is only stored as an "Out"
                                                        // row with status "NONE"; no mail is sent here.
                                                        saveReplyEmail(Process, sTrackerTicketId, "Auto Reply Email", dtMailbox.Rows[i]["Account_Id"].ToString(), dtMailbox.Rows[i]["Email_Id"].ToString(), mm.From.ToString(), dtMailbox.Rows[i]["Email_Subject"].ToString().Replace("##Ticket_Id##", sTrackerTicketId), System.Net.WebUtility.HtmlDecode(dtMailbox.Rows[i]["Template_Body"].ToString().Replace("##Ticket_Id##", sTrackerTicketId).Replace("##Orignal_Mail##", emailbody)), "NONE");
                                                    }
                                                    else if ((enableAutoReply && dtMailbox.Rows[i]["isAutoResponse"].ToString() == "True"))
                                                    {
                                                        // With auto-reply on but no template id, the stored
                                                        // reply echoes the received body under a "Re:Ticket
                                                        // Id:-<id>" subject.
                                                        saveReplyEmail(Process, sTrackerTicketId, "Auto Reply Email", dtMailbox.Rows[i]["Account_Id"].ToString(), dtMailbox.Rows[i]["Email_Id"].ToString(), mm.From.ToString(), "Re:Ticket Id:-" + sTrackerTicketId + " " + replySubject, emailbody, "NONE");
                                                    }
                                                }
                                            }
                                            //USING TMS Template
                                            else
                                            {
                                                // Looks up the active TMS queues tied to this
                                                // process; only the first row's Queue_Id is used
                                                // below. With no rows the message stays in the
                                                // per-process table with no ticket.
                                                DataTable dtTMSQueueMaster = FunctionClassObj.GetData("SELECT TMS_Queue_Master.Queue_Id,TMS_Email_Accounts.Account_Id,Display_Name Account_Name ," +
                                                "Email_Id,User_Name,Email_Password,POP3_Server,POP3_Port,POP3_isSSl,SMTP_Server,SMTP_Port,SMTP_isSSL,TMS_Queue_Master.Default_Account_Id,TMS_Template_Master.Email_Subject,TMS_Template_Master.Template_Body,TMS_Queue_Master.Auto_Reply_Email,Auto_Email_To " +
                                                "FROM TMS_Queue_Master JOIN TMS_Queue_EmailAccount ON TMS_Queue_Master.Queue_Id = TMS_Queue_EmailAccount.Queue_Id " +
                                                "JOIN TMS_Email_Accounts ON TMS_Queue_EmailAccount.Account_Id = TMS_Email_Accounts.Account_Id " +
                                                "LEFT JOIN TMS_Template_Master ON TMS_Template_Master.Template_Id = TMS_Queue_Master.Auto_Reply_Email " +
                                                "WHERE TMS_Queue_Master.isActive = 1 AND Process_Id=" + Process);
                                                // Save TMS Ticket.
                                                if (dtTMSQueueMaster.Rows.Count > 0)
                                                {
                                                    // ORDER BY Order_No makes the lowest-ordered active
                                                    // initial status the one returned, assuming
                                                    // ExecuteScalarString reads the first row.
                                                    string sInitialStatus = FunctionClassObj.ExecuteScalarString("SELECT Status_Id FROM TMS_Status_Master WHERE Status_Type = 'Initial Status' AND isActive = 1 ORDER BY Order_No");
                                                    string sInitialStatusName = FunctionClassObj.ExecuteScalarString("SELECT Status_Name FROM TMS_Status_Master WHERE Status_Type = 'Initial Status' AND isActive = 1 ORDER BY Order_No");
                                                    string sFinalStatus = FunctionClassObj.ExecuteScalarString("SELECT Status_Id FROM TMS_Status_Master WHERE Status_Type = 'Final Status' AND isActive = 1 ORDER BY Order_No DESC");
                                                    // Stores a second copy of the message in
                                                    // TMS_Conversation_Master under the initial status
                                                    // and the first queue; iTmsSrNo gets the new
                                                    // Conversation_Id, or 0 if the insert fails.
                                                    saveEmailToTMS(FunctionClassObj.StringToInt(dtMailbox.Rows[i]["Account_Id"].ToString()), dtMailbox.Rows[i]["Account_Name"].ToString(), sNewUniqueMailEmailId, mm, emailbody, sInitialStatus, dtTMSQueueMaster.Rows[0]["Queue_Id"].ToString(), out iTmsSrNo);
                                                    // This overload checks TMS_Ticket_Master, so an id
                                                    // quoted in the subject only counts if that TMS
                                                    // ticket exists.
                                                    if (isTicketIdExists(sTrackerTicketId))
                                                    {
                                                        //update email to ticket id
                                                        updateTicketId(sTrackerTicketId, SrNo, Process);
                                                        //update ticket no to conversation master
                                                        updateTicketId(sTrackerTicketId, iTmsSrNo);

                                                        // Records the new message against the existing
                                                        // ticket with user id 0.
                                                        FunctionClassObj.TicketActionLog(FunctionClassObj.StringToInt(sTrackerTicketId), 0, "Incoming Email", "New email received");
                                                    }
                                                    else
                                                    {
                                                        //generate new ticket Id
                                                        sTrackerTicketId = generateNewTicketId(dtTMSQueueMaster.Rows[0]["Queue_Id"].ToString(), mm.From.ToString(), mm.GetTo(0) ?? "", mm.Subject, mm.Body, mm.From.ToString(), sInitialStatus, Process);
                                                        //update new ticked id to email master
                                                        updateTicketId(sTrackerTicketId, SrNo, Process);
                                                        //update new ticket no to lead generation outcome
                                                        updateMessageMaster(iTmsSrNo, sTrackerTicketId, "New", "None");
                                                        // Logged only for newly created tickets; replies on
                                                        // existing tickets are logged above as "Incoming
                                                        // Email".
                                                        FunctionClassObj.TicketActionLog(FunctionClassObj.StringToInt(sTrackerTicketId), 0, "New Ticket", "New ticket generated from incoming email");
                                                        // Same auto-reply choice as the non-TMS path: a
                                                        // template when Auto_Response_EMail is a positive
                                                        // id, otherwise an echo of the message.
                                                        if (enableAutoReply && dtMailbox.Rows[i]["isAutoResponse"].ToString() == "True" && FunctionClassObj.StringToInt(dtMailbox.Rows[i]["Auto_Response_EMail"].ToString()) > 0)
                                                        {
                                                            // The reply row goes to the per-process table, not
                                                            // to TMS_Conversation_Master, even on the TMS path.
                                                            saveReplyEmail(Process, sTrackerTicketId, "Auto Reply Email", dtMailbox.Rows[i]["Account_Id"].ToString(), dtMailbox.Rows[i]["Email_Id"].ToString(), mm.From.ToString(), dtMailbox.Rows[i]["Email_Subject"].ToString().Replace("##Ticket_Id##", sTrackerTicketId), System.Net.WebUtility.HtmlDecode(dtMailbox.Rows[i]["Template_Body"].ToString().Replace("##Ticket_Id##", sTrackerTicketId).Replace("##Orignal_Mail##", emailbody)), "NONE");
                                                        }
                                                        else if ((enableAutoReply && dtMailbox.Rows[i]["isAutoResponse"].ToString() == "True"))
                                                        {
                                                            // Echo reply without a template, stored in the
                                                            // per-process table with status "NONE".
                                                            saveReplyEmail(Process, sTrackerTicketId, "Auto Reply Email", dtMailbox.Rows[i]["Account_Id"].ToString(), dtMailbox.Rows[i]["Email_Id"].ToString(), mm.From.ToString(), "Re:Ticket Id:-" + sTrackerTicketId + " " + replySubject, emailbody, "NONE");
                                                        }
                                                    }
                                                }

                                            }
                                        }
                                        //Delete email from telecallingi email server.
                                        if (enableAutoDeleteEmail)
                                            deleteEmailFromMailBox(arMailBox[i], iTotalEmailNo - noOfEmails + 1);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // one email that fails is left on the server and the others are still read
                                    traceWithTime("Error :" + ex.Message);
                                }
                                // Counted even when the try block threw, so a message that fails
                                // is not fetched again in this pass.
                                noOfEmails--;
                                // Convert.ToInt32 is exact here because stepValue was already
                                // floored.
                                updateProgressBar(Convert.ToInt32(stepValue));
                            }
                            else if (bWaitForStart && arMailBox[i].IsPop3Connected)
                            {
                                // Runs on each loop pass while the pause lasts, but disconnects
                                // only while the mailbox is still connected.
                                disconnectMailBox(ref arMailBox[i]);
                            }
                        }
                        // Adds the share left over by flooring, so each connected mailbox adds
                        // exactly mainstepValue in all (less any skipped bounces).
                        updateProgressBar(Convert.ToInt32(remainder));
                    }
                    // Ends the POP3 session after every mailbox, whether it connected or not;
                    // disconnectMailBox only logs if it is already disconnected.
                    if (arMailBox[i] != null)
                        disconnectMailBox(ref arMailBox[i]);
                    // Moves to the next row and array slot; they stay in step because both use i.
                    i++;
                }

                // Waits one second after the last mailbox before clearing the flag and closing.
                Thread.Sleep(1000);
                Program.isReceivingEmail = false;
                // Invoked onto the UI thread, since the window cannot be closed from this worker
                // thread.
                closeThisForm();
            }
            catch (Exception ex)
            {
                // Errors outside the per-message try end the whole read here; the window is not
                // closed and isReceivingEmail stays true.
                traceWithTime("Error :" + ex.Message);
            }
        }
        /// <summary>
        /// Ends the POP3 session when one is open and logs either way. It is called from readEmail
        /// and also from EMailBox_Trace on another thread; the ref only lets it reach the array
        /// slot directly.
        /// </summary>
        public void disconnectMailBox(ref Chilkat.MailMan paraEMailBox)
        {
            traceWithTime(paraEMailBox.PopUsername + " : Disconnecting MailBox(" + paraEMailBox.MailHost + ") at : " + paraEMailBox.PopUsername);
            if (paraEMailBox.IsPop3Connected)
            {
                try
                {
                    // Pop3EndSession closes the session; exceptions are logged and not passed to
                    // the caller.
                    paraEMailBox.Pop3EndSession();
                    traceWithTime(paraEMailBox.PopUsername + " : MailBox(" + paraEMailBox.PopUsername + ") at : " + paraEMailBox.MailHost + " : Disconnected successfully");

                }
                catch (Exception ex)
                {
                    traceWithTime(paraEMailBox.PopUsername + " : Error Disconnecting MailBox(" + paraEMailBox.PopUsername + ") at : " + paraEMailBox.MailHost + System.Environment.NewLine + "Error :" + ex.Message);
                }
            }
            else
            {
                traceWithTime(paraEMailBox.PopUsername + " : MailBox(" + paraEMailBox.PopUsername + ") at : " + paraEMailBox.MailHost + " : Already Disconnected ");
            }
        }


        /// <summary>
        ///  Use to connect to a mail box.
        /// </summary>
        /// <param name="iMailBoxId">mail Account id</param>
        /// <param name="sMailBoxName">mail Account name</param>
        /// <param name="sIncomingMailServer">mail server address</param>
        /// <param name="iPortNo">port no</param>
        /// <param name="bUseSsl">Ssl use yes no</param>
        /// <param name="sMailBoxUserName">user name</param>
        /// <param name="sMailBoxPasswod">password</param>
        /// <returns>Pop3MimeClient object</returns>
        public Pop3MimeClient connectToMailBox(int iMailBoxId, string sMailBoxName, string sIncomingMailServer, int iPortNo, bool bUseSsl, string sMailBoxUserName, string sMailBoxPasswod)
        {
            // Builds and connects a Pop3MimeClient. It always returns the client, even when
            // Connect throws, so the caller has to check its connection state.
            traceWithTime(sIncomingMailServer + " : Connecting to  MailBox(" + iMailBoxId + ") at : " + sIncomingMailServer);
            Pop3MimeClient pop = new Pop3MimeClient(iMailBoxId, sMailBoxName, sIncomingMailServer, iPortNo, bUseSsl, sMailBoxUserName, sMailBoxPasswod);
            // Routes this client's trace lines to EMailBox_Trace, which can pause the MailMan
            // reading when it sees a negative response.
            pop.Trace += new TraceHandler(EMailBox_Trace);
            // The timeout is in milliseconds here (60 seconds), unlike the MailMan ReadTimeout set
            // in readEmail.
            pop.ReadTimeout = 60000;
            pop.IsAutoReconnect = true;
            try
            {
                pop.Connect();
                traceWithTime(sIncomingMailServer + " : Connected to Mail box(" + iMailBoxId + ") at : " + sIncomingMailServer);
            }
            catch (Exception ex)
            {
                traceWithTime(sIncomingMailServer + " : Error connecting Mail box(" + iMailBoxId + ") at :" + sIncomingMailServer + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return pop;
        }
        /// <summary>
        /// Use to re connect to mail box
        /// </summary>
        /// <param name="paraEMailBox"> Take POP 3 object as parameter </param>
        public void reConnectToMailBox(ref Pop3MimeClient paraEMailBox)
        {
            // Connects only when the client is not already Connected; failures are logged and the
            // client is left as it was.
            traceWithTime(paraEMailBox.ClientName + " : Connecting to  MailBox(" + paraEMailBox.ClientId + ") at : " + paraEMailBox.PopServer);
            if (paraEMailBox.Pop3ConnectionState != Pop3ConnectionStateEnum.Connected)
            {
                try
                {
                    paraEMailBox.Connect();
                    traceWithTime(paraEMailBox.ClientName + " : Connected to  MailBox(" + paraEMailBox.ClientId + ") at : " + paraEMailBox.PopServer);
                }
                catch (Exception ex)
                {
                    traceWithTime(paraEMailBox.ClientName + " : Error Connecting to  MailBox(" + paraEMailBox.ClientId + ") at : " + paraEMailBox.PopServer + System.Environment.NewLine + "Error :" + ex.Message);
                }
            }
            else
            {
                traceWithTime(paraEMailBox.ClientName + " : Already Connected to  MailBox(" + paraEMailBox.ClientId + ") at : " + paraEMailBox.PopServer);
            }

        }
        /// <summary>
        /// Use to disconnect mail box
        /// </summary>
        /// <param name="paraEMailBox">take POP 3 object as parameter</param>
        public void disconnectMailBox(ref Pop3MimeClient paraEMailBox)
        {
            // Disconnects unless the client already reports Disconnected, so any other state still
            // tries Disconnect.
            traceWithTime(paraEMailBox.ClientName + " : Disconnecting MailBox(" + paraEMailBox.ClientId + ") at : " + paraEMailBox.PopServer);
            if (paraEMailBox.Pop3ConnectionState != Pop3ConnectionStateEnum.Disconnected)
            {
                try
                {
                    paraEMailBox.Disconnect();
                    traceWithTime(paraEMailBox.ClientName + " : MailBox(" + paraEMailBox.ClientId + ") at : " + paraEMailBox.PopServer + " : Disconnected successfully");

                }
                catch (Exception ex)
                {
                    traceWithTime(paraEMailBox.ClientName + " : Error Disconnecting MailBox(" + paraEMailBox.ClientId + ") at : " + paraEMailBox.PopServer + System.Environment.NewLine + "Error :" + ex.Message);
                }
            }
            else
            {
                traceWithTime(paraEMailBox.ClientName + " : MailBox(" + paraEMailBox.ClientId + ") at : " + paraEMailBox.PopServer + " : Already Disconnected ");
            }
        }
        /// <summary>
        /// use to get total no of email is their in mail box
        /// </summary>
        /// <param name="paraMailBox">Pop 3 object</param>
        /// <returns></returns>
        public int getNoOfEmailsinMailBox(Pop3MimeClient paraMailBox)
        {
            // Returns 0 when the stats call throws, so a mailbox that errors looks empty to the
            // caller.
            int noOfEmail = 0;
            int mailBoxSize = 0;
            try
            {
                traceWithTime(paraMailBox.ClientName + " : Getting Total Emails and MailBox Size");
                // GetMailboxStats also returns the total size in bytes; here it is only logged.
                paraMailBox.GetMailboxStats(out noOfEmail, out mailBoxSize);
                traceWithTime(paraMailBox.ClientName + " : MailBox of Size " + mailBoxSize + " Byte(s) with total " + noOfEmail + " email(s) found(s).");
            }
            catch (Exception ex)
            {
                traceWithTime(paraMailBox.ClientName + " : Error getting total emails " + System.Environment.NewLine + "Error : " + ex.Message);
            }
            return noOfEmail;
        }
        /// <summary>
        /// use to get email unique id to avoid saveing duplicate email
        /// </summary>
        /// <param name="paraMailBox"> Pop 3 Object</param>
        /// <param name="paraEmailNo">Email No</param>
        /// <returns></returns>
        public string getEmailUniqueId(Pop3MimeClient paraMailBox, int paraEmailNo)
        {
            // Always returns a string: empty on failure or when the server gives none.
            string emailUniqueId = "";
            try
            {
                traceWithTime(paraMailBox.ClientName + " : Getting Email Unique Id for email no. :" + paraEmailNo);
                paraMailBox.GetEmailUniqueId(paraEmailNo, ref emailUniqueId);
                if (string.IsNullOrEmpty(emailUniqueId)) emailUniqueId = "";
                traceWithTime(paraMailBox.ClientName + " : Unique Id " + emailUniqueId + " for email no.  " + paraEmailNo + " found.");
            }
            catch (Exception ex)
            {
                traceWithTime(paraMailBox.ClientName + " : Error getting Unique Id for email no. " + paraEmailNo + System.Environment.NewLine + "Error : " + ex.Message);
            }
            return emailUniqueId;
        }

        /// <summary>
        /// Returns a new, empty RxMailMessage when fetching fails, so the result is never null and
        /// the caller cannot tell failure from an empty message.
        /// </summary>
        public Pop3.RxMailMessage readEmail(Pop3MimeClient paraMailBox, int paraEmailNo)
        {
            Pop3.RxMailMessage mailMessage = new Pop3.RxMailMessage();
            try
            {
                traceWithTime(paraMailBox.ClientName + " : Getting Email email no. :" + paraEmailNo);
                paraMailBox.GetEmail(paraEmailNo, out mailMessage);
                traceWithTime(paraMailBox.ClientName + " : Email no. " + paraEmailNo + " found.");
            }
            catch (Exception ex)
            {
                traceWithTime(paraMailBox.ClientName + " : Error reading email no. " + paraEmailNo + System.Environment.NewLine + "Error : " + ex.Message);
            }
            return mailMessage;
        }

        /// <summary>
        /// Returns the message text as the server sent it, or "" if fetching throws.
        /// </summary>
        public string getRawEmail(Pop3MimeClient paraMailBox, int paraEmailNo)
        {
            string rawEmailContent = "";
            try
            {
                traceWithTime(paraMailBox.ClientName + " : Getting raw email content for email no. :" + paraEmailNo);
                paraMailBox.GetRawEmail(paraEmailNo, out rawEmailContent);
                traceWithTime(paraMailBox.ClientName + " : raw content for email no. " + paraEmailNo + " found.");
            }
            catch (Exception ex)
            {
                traceWithTime(paraMailBox.ClientName + " : Error reading raw content for email no. " + paraEmailNo + System.Environment.NewLine + "Error : " + ex.Message);
            }
            return rawEmailContent;
        }
        /// <summary>
        /// Walks the MIME tree depth first. A leaf with no content disposition, or an "inline" one,
        /// and a known media type gives its body. Later parts overwrite earlier ones, so for a
        /// text/plain part followed by a text/html part the HTML text is returned. The caller's
        /// emailBody comes back unchanged when no leaf qualifies.
        /// </summary>
        public string getEmailBody(RxMailMessage mailMessage, string emailBody)
        {

            string contantDisposition = "null";
            if (mailMessage.Entities.Count == 0)
            {

                // "inline" is treated the same as no disposition by mapping both to the "null"
                // marker string; "attachment" and others stop the body being taken.
                contantDisposition = ((mailMessage.ContentDisposition == null) ? "null" : ((mailMessage.ContentDisposition.ToString() == "inline") ? "null" : mailMessage.ContentDisposition.ToString()));


                if (contantDisposition == "null" && mailMessage.MediaMainType != null && mailMessage.MediaSubType != null)
                {
                    if (!string.IsNullOrEmpty(mailMessage.Body))
                        emailBody = mailMessage.Body;
                }
            }
            else
            {
                for (int i = 0; i < mailMessage.Entities.Count; i++)
                {
                    // Each entity gets the running result and can replace it, which is why the
                    // last matching part wins.
                    emailBody = getEmailBody(mailMessage.Entities[i], emailBody);
                }
            }
            return emailBody;
        }

        /// <summary>
        /// Checks Email_Conversation_Master for the Message-ID; a null id is searched as "". Errors
        /// give false, so the caller then treats the message as new.
        /// </summary>
        public bool isEmailExist(string sEmailId)
        {
            bool returnValue = false;
            try
            {
                traceWithTime("Checking email unique id exists in database  Message id :" + sEmailId);
                // LIKE with no wildcard characters in the id acts as an equality test; a '%' or
                // '_' inside an id would act as a pattern.
                int iTotalRecord = FunctionClassObj.ExecuteScalar("SELECT Count(Email_UId) FROM Email_Conversation_Master WHERE  Email_Message_Id LIKE '" + (sEmailId ?? "").Replace("'", "''") + "'");
                if (iTotalRecord > 0)
                {
                    returnValue = true;
                    traceWithTime("Email with Message Id " + sEmailId + " already exist");
                }
                else
                    traceWithTime("Email with Message Id " + sEmailId + " not found in database");
            }
            catch (Exception ex)
            {
                traceWithTime("checking email Message Id :" + sEmailId + " error" + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// Same check, but in Email_&lt;process&gt;_Master, so the same message can be stored once
        /// for each process.
        /// </summary>
        public bool isEmailExist(string sEmailId, string sProcessId)
        {
            bool returnValue = false;
            try
            {
                traceWithTime("Checking email unique id exists in database Message id :" + sEmailId);
                int iTotalRecord = FunctionClassObj.ExecuteScalar("SELECT Count(Email_UId) FROM Email_" + sProcessId + @"_Master WHERE Email_Message_Id LIKE '" + (sEmailId ?? "").Replace("'", "''") + "'");
                if (iTotalRecord > 0)
                {
                    returnValue = true;
                    traceWithTime("Email with Message Id " + sEmailId + " already exist");
                }
                else
                    traceWithTime("Email with Message Id " + sEmailId + " not found in database");
            }
            catch (Exception ex)
            {
                traceWithTime("checking email Message Id :" + sEmailId + " error" + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// Inserts the incoming message as an "In" row and returns its new Conversation_Id through
        /// SrNo, which is 0 if anything throws. readEmail uses SrNo, not the bool.
        /// </summary>
        public bool saveEmail(int iMailBoxId, string sMailBoxName, string sEmailUniqueId, Chilkat.Email mailMailMessage, string sRawEmailContent, string sProcess, out int SrNo)
        {
            bool returnValue = false;
            SrNo = 0;
            try
            {
                traceWithTime("saving email with unique id : " + sEmailUniqueId);
                // From is reduced to bare addresses and To keeps only the first recipient. The
                // subject is decoded, and the body chosen by readEmail goes into both Conversation
                // and Email_RawContent. SELECT SCOPE_IDENTITY() returns the identity created by
                // this insert.
                SrNo = FunctionClassObj.ExecuteScalar(@"INSERT INTO Email_" + sProcess + @"_Master(Conversation_Sub_Type,Conversation_Date,Account_Id,Email_UId,Email_Message_Id,[From],[To],Bcc,Cc,Subject,Conversation,Email_RawContent,Conversation_Type,Email_Status,No_Of_Try,Process_Id)Values('In',GETDATE(),'" + iMailBoxId + @"','" + sEmailUniqueId.Replace("'", "''") + @"','" + mailMailMessage.GetHeaderField("Message-ID").Replace("'", "''") + @"',N'" + FilterEmailAddress(mailMailMessage.From.ToString().Replace("'", "''")) + @"',N'" + (mailMailMessage.GetTo(0) ?? "").Replace("'", "''") + @"',N'" + GETccBcc(mailMailMessage, "BCC").Replace("'", "''") + @"',N'" + GETccBcc(mailMailMessage, "CC").Replace("'", "''") + @"',N'" + decodeSubject(mailMailMessage.Subject).Replace("'", "''") + @"',N'" + sRawEmailContent.Replace("'", "''") + @"',N'" + sRawEmailContent.Replace("'", "''") + @"','Incoming Email','None',0," + FunctionClassObj.StringToInt(sProcess) + @");SELECT SCOPE_IDENTITY()");
                traceWithTime("email with unique id : " + sEmailUniqueId + " saved successfully");
                returnValue = true;
            }
            catch (Exception ex)
            {
                traceWithTime("Error email saving unique id : " + sEmailUniqueId + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// Makes an attachment name usable as a single file name. "..\..\x.exe" and "../a/b.txt"
        /// become "x.exe" and "b.txt", and "C:evil" becomes "evil". Characters that are not allowed
        /// in file names turn into '_'. A name made only of dots and spaces such as ".." becomes
        /// "__", and null becomes "".
        /// </summary>
        private static string attachmentFileName(string sName)
        {
            string fileName = sName ?? "";
            // Everything up to the last slash, backslash or colon is dropped, so no folder part
            // from the sender's name reaches the save path.
            int idx = fileName.LastIndexOfAny(new[] { '\\', '/', ':' });
            if (idx >= 0) fileName = fileName.Substring(idx + 1);
            foreach (char c in Path.GetInvalidFileNameChars())
                fileName = fileName.Replace(c, '_');
            // Only a non-empty name that is nothing but dots and spaces is changed here; an empty
            // name is returned empty.
            if (fileName.Length > 0 && fileName.Trim('.', ' ').Length == 0)
                fileName = fileName.Replace('.', '_');
            return fileName;
        }
        /// <summary>
        /// Joins the CC or BCC addresses with commas. sType must be exactly "CC" or "BCC"; any
        /// other value gives "".
        /// </summary>
        public string GETccBcc(Chilkat.Email mailMailMessage, string sType)
        {
            string sCCBCC = "";
            if (sType == "CC")
            {
                for (int i = 0; mailMailMessage.NumCC > i; i++)
                {
                    if (sCCBCC == "") sCCBCC += mailMailMessage.GetCC(i);
                    else sCCBCC += "," + mailMailMessage.GetCC(i);

                }
            }
            if (sType == "BCC")
            {
                for (int i = 0; mailMailMessage.NumBcc > i; i++)
                {
                    if (sCCBCC == "") sCCBCC += mailMailMessage.GetBcc(i);
                    else sCCBCC += "," + mailMailMessage.GetBcc(i);

                }
            }
            return sCCBCC;
        }
        /// <summary>
        /// Like saveEmail, but it writes TMS_Conversation_Master with a status and queue. From and
        /// subject are stored as received, neither filtered nor decoded.
        /// </summary>
        public bool saveEmailToTMS(int iMailBoxId, string sMailBoxName, string sEmailUniqueId, Chilkat.Email mailMailMessage, string sRawEmailContent, string sStatus, string sQueue, out int SrNo)
        {
            bool returnValue = false;
            SrNo = 0;
            try
            {
                traceWithTime("saving email with unique id : " + sEmailUniqueId);
                // sStatus and sQueue go into the SQL unquoted as numbers; an empty status makes
                // the statement invalid, which is caught and leaves SrNo at 0.
                SrNo = FunctionClassObj.ExecuteScalar(@"INSERT INTO TMS_Conversation_Master(Conversation_Date,Account_Id,Email_UId,Email_Message_Id,[From],[To],Bcc,Cc,Subject,Conversation,Email_RawContent,Status_Id,Queue_Id,Priority_Id,Login_Id,Conversation_Type,Email_Status,No_Of_Try)Values(GETDATE(),'" + iMailBoxId + @"','" + sEmailUniqueId.Replace("'", "''") + @"','" + mailMailMessage.GetHeaderField("Message-ID").Replace("'", "''") + @"','" + mailMailMessage.From.ToString().Replace("'", "''") + @"','" + (mailMailMessage.GetTo(0) ?? "").Replace("'", "''") + @"','" + GETccBcc(mailMailMessage, "BCC").Replace("'", "''") + @"','" + GETccBcc(mailMailMessage, "CC").Replace("'", "''") + @"','" + mailMailMessage.Subject.Replace("'", "''") + @"','" + sRawEmailContent.Replace("'", "''") + @"','" + sRawEmailContent.Replace("'", "''") + @"'," + sStatus + @"," + sQueue + @",0,0,'Incoming Email','None',0);SELECT SCOPE_IDENTITY()");
                traceWithTime("email with unique id : " + sEmailUniqueId + " saved successfully");
                returnValue = true;
            }
            catch (Exception ex)
            {
                traceWithTime("Error email saving unique id : " + sEmailUniqueId + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return returnValue;
        }

        /// <summary>
        /// Reduces each comma-separated recipient to its address. "Jane Roe &lt;jr@host&gt;" gives
        /// "jr@host"; text with no angle brackets is kept as it is. A display name that itself
        /// holds a comma is split too, so "Roe, Jane &lt;jr@host&gt;" gives "Roe,jr@host".
        /// </summary>
        public string FilterEmailAddress(string sRawEmailAddress)
        {
            string filteredEmailAddress = string.Empty;

            // split multiple recipients
            string[] recipients = sRawEmailAddress.Split(',');

            // process each single string
            foreach (var recipient in recipients)
            {
                // Needs whitespace before '<' and the '>' at the very end; otherwise the whole
                // recipient string is kept.
                Match match = Regex.Match(recipient,
                    @"^(?<Name>.*)\s\<(?<Email>.*)\>$");
                string email = match.Groups["Email"].Value;
                string name = match.Groups["Name"].Value;

                // no mail was parsed, so add whole string as mail
                if (string.IsNullOrEmpty(email))
                {
                    email = recipient;
                }

                if (string.IsNullOrEmpty(filteredEmailAddress))
                {
                    filteredEmailAddress = email;
                }
                else
                {
                    filteredEmailAddress += "," + email;
                }
            }

            // return the fixed string
            return filteredEmailAddress;
        }

        /// <summary>
        /// Decodes MIME encoded-word subjects. If the subject contains a UTF-8 B or Q marker, each
        /// space-separated word goes through DecodeQuotedPrintables and every '=' left over is
        /// removed. A null subject throws at ToLower.
        /// </summary>
        public string decodeSubject(string encodedString)
        {
            if (encodedString.ToLower().Contains("?utf-8?b?") || encodedString.ToLower().Contains("?utf-8?q?"))
            {
                string decodedString = string.Empty;
                foreach (string encodedSub in encodedString.Split(' '))
                {
                    // Removing '=' deals with the "=" that a B-encoded word leaves at each end
                    // ("=?utf-8?B?<data>?=" comes back as "=<text>="), but it also removes any '='
                    // in the decoded text.
                    decodedString += DecodeQuotedPrintables(encodedSub, "").Replace("=", "");
                }

                return decodedString;
            }
            else
            {
                // Any other subject is used as the name of an empty System.Net.Mail attachment,
                // and that attachment's Name is what is returned.
                System.Net.Mail.Attachment subject = System.Net.Mail.Attachment.CreateAttachmentFromString("", encodedString);
                return subject.Name;
            }
        }

        /// <summary>
        /// Decodes Q-encoded bytes in the given charset, then UTF-8 B-encoded words, then removes
        /// soft line breaks. With an empty charSet, the charset is taken from a
        /// "=?&lt;charset&gt;?Q?" prefix when there is one.
        /// </summary>
        private static string DecodeQuotedPrintables(string input, string charSet)
        {
            if (string.IsNullOrEmpty(charSet))
            {
                // The match is greedy, so with two Q-encoded words in one input it runs to the
                // last "?Q?"; decodeSubject passes one word at a time.
                Regex regex = new Regex(@"=\?.*\?Q\?", RegexOptions.IgnoreCase);
                MatchCollection matchesCharSet = regex.Matches(input);
                foreach (Match m in matchesCharSet)
                {
                    charSet = m.Groups[0].Value.Replace("=?", "").Replace("?Q?", "");
                    input = input.Replace(m.Groups[0].Value, "").Replace("?=", "");
                }
            }

            // ASCII is used when no charset is given or the named one is not known to
            // Encoding.GetEncoding.
            Encoding enc = new ASCIIEncoding();
            if (!string.IsNullOrEmpty(charSet))
            {
                try
                {
                    enc = Encoding.GetEncoding(charSet);
                }
                catch
                {
                    enc = new ASCIIEncoding();
                }
            }

            //find all qouted printable chars in the string 
            Regex regex2 = new Regex(@"(=[0-9A-Z]{2})+", RegexOptions.Multiline);
            // Each match is a run of "=XX" groups with uppercase hex digits only; lowercase hex is
            // left as it is.
            MatchCollection matchesInput = regex2.Matches(input);
            foreach (Match m in matchesInput)
            {
                try
                {
                    // a character may take several bytes (UTF-8), so each run of bytes is decoded together
                    byte[] b = new byte[m.Groups[1].Captures.Count];
                    // Turns "=C3=A9" into the bytes 0xC3 0xA9, which the UTF-8 encoding then reads
                    // as one character, é.
                    for (int k = 0; k < b.Length; k++) b[k] = byte.Parse(m.Groups[1].Captures[k].Value.Substring(1), System.Globalization.NumberStyles.AllowHexSpecifier);
                    // The run is replaced everywhere it occurs in the input; a run that fails to
                    // parse is left unchanged because the catch does nothing.
                    input = input.Replace(m.Groups[0].Value, enc.GetString(b));
                }
                catch
                {
                }
            }

            // Greedy up to the last '?', which for "=?utf-8?B?<data>?=" takes "?utf-8?B?<data>?"
            // and leaves the '=' on both sides.
            Regex regex3 = new Regex(@"\?utf-8\?B\?.*\?", RegexOptions.IgnoreCase);
            MatchCollection matchesBase64 = regex3.Matches(input);
            foreach (Match m in matchesBase64)
            {
                // Only the "utf-8" and "UTF-8" spellings of the prefix are removed; invalid base64
                // throws out of this method, because this loop has no catch.
                byte[] b = Convert.FromBase64String(m.Groups[0].Value.Replace("?utf-8?B?", "").Replace("?UTF-8?B?", "").Replace("?", ""));
                string charBase64 = Encoding.UTF8.GetString(b);
                input = input.Replace(m.Groups[0].Value, charBase64);
            }

            // Removes quoted-printable soft line breaks, which join lines the encoder split.
            return input.Replace("=\r\n", "");
        }
        /// <summary>
        /// Returns the message's Attachments collection and its count through the out value; on
        /// error it returns null with a count of 0.
        /// </summary>
        public System.Net.Mail.AttachmentCollection getEmailAttachements(Pop3MimeClient paraMailBox, Pop3.RxMailMessage paraMailMessage, int paraEmailNo, out int iTotalEmailAttachements)
        {
            iTotalEmailAttachements = 0;
            System.Net.Mail.AttachmentCollection mailAttachements = null;
            try
            {
                traceWithTime(paraMailBox.ClientName + " : Counting Email attachements for email no. : " + paraEmailNo);
                iTotalEmailAttachements = paraMailMessage.Attachments.Count;
                mailAttachements = paraMailMessage.Attachments;
                traceWithTime(paraMailBox.ClientName + " : For email no. " + paraEmailNo + " " + iTotalEmailAttachements + " attachement(s) found.");
            }
            catch (Exception ex)
            {
                traceWithTime(paraMailBox.ClientName + " : Error counting attachements for email no. " + paraEmailNo + System.Environment.NewLine + "Error : " + ex.Message);
            }
            return mailAttachements;
        }
        /// <summary>
        /// Deletes through a Pop3MimeClient and logs failures rather than throwing them.
        /// </summary>
        public void deleteEmailFromMailBox(Pop3MimeClient paraMailBox, int paraEmailNo)
        {
            try
            {
                traceWithTime(paraMailBox.ClientName + " : deleteing Email No. " + paraEmailNo);
                paraMailBox.DeleteEmail(paraEmailNo);
                traceWithTime(paraMailBox.ClientName + " : Email No. " + paraEmailNo + " deleted from Mail Box");
            }
            catch (Exception ex)
            {
                traceWithTime(paraMailBox.ClientName + " : deleteing Email No. " + paraEmailNo + System.Environment.NewLine + "Error : " + ex.Message);
            }
        }
        /// <summary>
        /// to verify email subject contain ticket id
        /// </summary>
        /// <param name="sValue">email subject</param>
        /// <param name="sTicketId"> return ticket id if exists</param>
        /// <param name="sReplySubject">reply mail subject</param>
        /// <returns></returns>
        public bool retriveTicketId(string sValue, out string sTicketId, out string sReplySubject)
        {
            bool returnValue = false;
            sTicketId = "";
            sReplySubject = sValue;
            try
            {
                traceWithTime("Retriving Ticket Id from  \"" + sValue + "\" ");
                if (sValue.Contains("Ticket Id:-"))
                {
                    // 11 is the length of "Ticket Id:-", so the substring starts at the first
                    // character after the marker.
                    sValue = sValue.Substring(sValue.IndexOf("Ticket Id:-") + 11);
                    // Stops at the first non-digit, so "Ticket Id:-12a" yields "12".
                    foreach (char c in sValue)
                    {
                        if (c >= '0' && c <= '9')
                            sTicketId += c;
                        else break;
                    }
                }
                if (!string.IsNullOrEmpty(sTicketId))
                {
                    traceWithTime(sTicketId + " Ticket Id found in  \"" + sValue + "\" ");
                    returnValue = true;
                    if (!sReplySubject.Contains("Ticket Id:-")) sReplySubject = "Re:Ticket Id:-" + sTicketId + " " + sValue;
                }
                else
                {
                    traceWithTime("No Ticket Id found in  \"" + sValue + "\" ");
                }
            }
            catch (Exception ex)
            {
                traceWithTime("Error reterving Ticket Id in " + sValue + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// use to verify ticket id exitsts or not
        /// </summary>
        /// <param name="sTicketId"></param>
        /// <returns></returns>
        public bool isTicketIdExists(string sTicketId)
        {
            bool returnValue = false;
            try
            {
                traceWithTime("Checking Ticket Id :- " + sTicketId + " in database.");
                // The id goes in as a number, so a value like "" goes in as whatever StringToInt
                // makes of it.
                int iTotalRecord = FunctionClassObj.ExecuteScalar("SELECT Count(Ticket_Id) FROM TMS_Ticket_Master WHERE Ticket_Id = " + FunctionClassObj.StringToInt(sTicketId));
                if (iTotalRecord > 0)
                {
                    traceWithTime(sTicketId + " Ticket Id found in  database");
                    returnValue = true;
                }
                else
                    traceWithTime("Ticket Id not found");
            }
            catch (Exception ex)
            {
                traceWithTime("Error checking Ticket Id " + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// On the per-process path a ticket exists when any row of Email_&lt;process&gt;_Master
        /// carries that Ticket_Id.
        /// </summary>
        public bool isTicketIdExists(string sTicketId, int iProcessId)
        {
            bool returnValue = false;
            try
            {
                traceWithTime("Checking Ticket Id :- " + sTicketId + " in database.");
                int iTotalRecord = FunctionClassObj.ExecuteScalar("SELECT Count(Ticket_Id) FROM Email_" + iProcessId + "_Master WHERE Ticket_Id = " + FunctionClassObj.StringToInt(sTicketId));
                if (iTotalRecord > 0)
                {
                    traceWithTime(sTicketId + " Ticket Id found in database");
                    returnValue = true;
                }
                else
                    traceWithTime("Ticket Id not found");
            }
            catch (Exception ex)
            {
                traceWithTime("Error checking Ticket Id " + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// Counts the ticket in Ticket_Master only while its Status does not match sFinalStatus, so
        /// a closed ticket counts as missing.
        /// </summary>
        public bool isTicketIdExists(string sTicketId, string sFinalStatus)
        {
            bool returnValue = false;
            try
            {
                traceWithTime("Checking Ticket Id :- " + sTicketId + " in database.");
                int iTotalRecord = FunctionClassObj.ExecuteScalar("SELECT Count(Ticket_Id) FROM Ticket_Master WHERE Ticket_Id = " + FunctionClassObj.StringToInt(sTicketId) + " AND Status NOT LIKE '" + sFinalStatus + "'");
                if (iTotalRecord > 0)
                {
                    traceWithTime(sTicketId + " Ticket Id found in  database");
                    returnValue = true;
                }
                else
                    traceWithTime("Ticket Id not found");
            }
            catch (Exception ex)
            {
                traceWithTime("Error checking Ticket Id " + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// use to generate new ticket in tms tables
        /// </summary>
        /// <param name="sQueue"></param>
        /// <param name="sFrom"></param>
        /// <param name="sTo"></param>
        /// <param name="sSubject"></param>
        /// <param name="sBodyText"></param>
        /// <param name="sReplyTo"></param>
        /// <param name="sInitialStatus"></param>
        /// <returns></returns>
        public string generateNewTicketId(string sQueue, string sFrom, string sTo, string sSubject, string sBodyText, string sReplyTo, string sInitialStatus, string Pid)
        {
            string sTicketId = "";
            try
            {
                traceWithTime("generating new Ticket Id TMS");
                string sql;
                sql = "INSERT INTO TMS_Ticket_Master ([Ticket_Prefix],[Ticket_Suffix],[Customer_Id],Process_Id,[Subject],[Body_Text],[Start_Date],[From],[To],[Start_Mode],Status_Id,Queue_id,Priority_Id,Login_Id,[Last_Updated_By],[Last_Updated_On],[isChecked],[Checked_By],[Checked_On],[isAssigned],[Assigned_To],[Assigned_By],[Assigned_On]) " +
                       "VALUES('','',0," + FunctionClassObj.StringToInt(Pid) +",'" + sSubject.Replace("'", "").Trim() + "','" + sBodyText.Replace("'", "''").Trim() + "',GETDATE(),'" + sFrom.Replace("'", "").Trim() + "','" + sTo.Replace("'", "").Trim() + "','Incoming Mail'," + FunctionClassObj.StringToInt(sInitialStatus) + "," + FunctionClassObj.StringToInt(sQueue) + ",1,0,0,GETDATE(),0,0,NULL,0,0,0,NULL);SELECT SCOPE_IDENTITY()";
                // The INSERT ends with SELECT SCOPE_IDENTITY(), so the scalar read back is the new
                // Ticket_Id.
                sTicketId = FunctionClassObj.ExecuteScalarString(sql);
                if (FunctionClassObj.StringToInt(sTicketId) > 0)
                    traceWithTime("TMS Ticket Id " + sTicketId + " generated successfully.");
                else
                    traceWithTime("Error generating Ticket Id");
            }
            catch (Exception ex)
            {
                traceWithTime("Error generating new Ticket Id " + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return sTicketId;
        }
        /// <summary>
        /// Gives the next per-process ticket number as MAX(Ticket_Id)+1 over
        /// Email_&lt;process&gt;_Master. readEmail calls it after saving the message, so that row,
        /// whose Ticket_Id is still NULL, counts as 0: the first ticket of a process is 1, and
        /// after 41 comes 42.
        /// </summary>
        public string generateNewTicketId(string sProcessId)
        {
            string sTicketId = "";
            try
            {
                traceWithTime("generating new Ticket Id With Process ");
                // ISNULL applies row by row; on a table with no rows at all MAX returns NULL, so
                // the query returns NULL.
                sTicketId = FunctionClassObj.ExecuteScalarString("SELECT Max(ISNULL(Ticket_Id,0))+1 FROM Email_" + sProcessId + "_Master");
                if (FunctionClassObj.StringToInt(sTicketId) > 0)
                    traceWithTime("Ticket Id " + sTicketId + " generated successfully.");
                else
                    traceWithTime("Error generating Ticket Id");
            }
            catch (Exception ex)
            {
                traceWithTime("Error generating new Ticket Id " + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return sTicketId;
        }
        /// <summary>
        /// Copies the ticket's Ticket_Id, status, priority, queue and login onto one TMS
        /// conversation row through an UPDATE ... FROM join; no row changes if the ticket does not
        /// exist.
        /// </summary>
        public string updateTicketId(string sTicketId, int iConversationId)
        {
            try
            {
                int j;
                traceWithTime("Updating Ticket Id ");
                j = FunctionClassObj.ExecuteCommand("UPDATE TMS_Conversation_Master SET Ticket_Id = TMS_Ticket_Master.Ticket_Id,Status_Id = TMS_Ticket_Master.Status_Id,Priority_Id = TMS_Ticket_Master.Priority_Id,Queue_Id = TMS_Ticket_Master.Queue_Id,Login_Id = TMS_Ticket_Master.Login_Id FROM TMS_Ticket_Master WHERE TMS_Ticket_Master.Ticket_Id = " + sTicketId + " AND Conversation_Id = " + iConversationId);
                if (j > 0)
                    traceWithTime("Ticket Id " + sTicketId + " updated successfully.");
                else
                    traceWithTime("Error updating Ticket Id");
            }
            catch (Exception ex)
            {
                traceWithTime("Error updating new Ticket Id " + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return sTicketId;
        }

        /// <summary>
        /// Writes the ticket number onto one message row of the per-process table; sTicketId goes
        /// in unquoted, so it has to be numeric.
        /// </summary>
        public string updateTicketId(string sTicketId, int iConversationId, string sProcessId)
        {
            try
            {
                int j;
                traceWithTime("Updating Ticket Id ");
                j = FunctionClassObj.ExecuteCommand("UPDATE Email_"+ sProcessId + "_Master SET Ticket_Id="+ sTicketId + " WHERE Conversation_Id=" + iConversationId);
                if (j > 0)
                    traceWithTime("Ticket Id " + sTicketId + " updated successfully.");
                else
                    traceWithTime("Error updating Ticket Id");
            }
            catch (Exception ex)
            {
                traceWithTime("Error updating new Ticket Id " + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return sTicketId;
        }


        /// <summary>
        /// Reads the ticket's current Status and Agent_Name into the out values, then resets the
        /// status to sInitialStatus and clears isChecked. The "updated" trace depends only on the
        /// id being positive, not on rows changed.
        /// </summary>
        public string updateTicketId(string sTicketId, string sInitialStatus, out string sLatestStatus, out string sAgentName)
        {
            sLatestStatus = "";
            sAgentName = "";
            try
            {
                traceWithTime("Updating Ticket Id ");
                // With no matching ticket both out values stay "".
                DataTable dtTicketStatus = FunctionClassObj.GetData("SELECT Status,Agent_Name FROM Ticket_Master WHERE Ticket_Id = " + sTicketId);
                if (dtTicketStatus.Rows.Count > 0)
                {
                    sLatestStatus = dtTicketStatus.Rows[0]["Status"].ToString();
                    sAgentName = dtTicketStatus.Rows[0]["Agent_Name"].ToString();
                }
                FunctionClassObj.ExecuteCommand("UPDATE Ticket_Master SET Status = '" + sInitialStatus + "',isChecked = 0,Last_Updated_On = GETDATE() WHERE Ticket_Id =" + sTicketId);
                if (FunctionClassObj.StringToInt(sTicketId) > 0)
                    traceWithTime("Ticket Id " + sTicketId + " updated successfully.");
                else
                    traceWithTime("Error updating Ticket Id");
            }
            catch (Exception ex)
            {
                traceWithTime("Error updating new Ticket Id " + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return sTicketId;
        }
        /// <summary>
        /// update tms ticket id
        /// </summary>
        /// <param name="iSrNo"></param>
        /// <param name="sTicketId"></param>
        public void updateMessageMaster(int iSrNo, string sTicketId, string sStatus, string sAgentName)
        {
            try
            {
                traceWithTime("updateing Ticket Id ");
                int j;
                j = FunctionClassObj.ExecuteCommand("UPDATE TMS_Conversation_Master SET Ticket_Id = " + sTicketId + " WHERE Conversation_Id = " + iSrNo);
                if (j > 0)
                    traceWithTime("Ticket Id updated successfully.");
                else
                    traceWithTime("Error updating Ticket Id");
            }
            catch (Exception ex)
            {
                traceWithTime("Error updating Ticket Id " + System.Environment.NewLine + "Error :" + ex.Message);
            }
        }

        /// <summary>
        /// Sets the ticket number and puts it in front of the stored subject, so "Printer" becomes
        /// "Ticket Id:-42 Printer". That is the marker retriveTicketId looks for when a reply comes
        /// back.
        /// </summary>
        public void updateMessageMaster(int iSrNo, string sTicketId, string sProcessId)
        {
            try
            {
                traceWithTime("updateing Ticket Id ");
                int j;
                // The prefix is added on every call, so calling twice for one row would add it
                // twice.
                j = FunctionClassObj.ExecuteCommand("UPDATE Email_"+ sProcessId + "_Master SET Ticket_Id = "+ sTicketId + ",Subject='Ticket Id:-" + sTicketId + " ' + Subject  WHERE Conversation_Id = " + iSrNo);
                if (j > 0)
                    traceWithTime("Ticket Id updated successfully.");
                else
                    traceWithTime("Error updating Ticket Id");
            }
            catch (Exception ex)
            {
                traceWithTime("Error updating Ticket Id " + System.Environment.NewLine + "Error :" + ex.Message);
            }
        }
        /// <summary>
        /// use to update email size.
        /// </summary>
        /// <param name="iSrNo"></param>
        /// <param name="sTicketId"></param>
        /// <param name="paraMailBox"></param>
        /// <param name="paraEmailNo"></param>
        public void updateEmailSize(int iSrNo, string sTicketId, Pop3MimeClient paraMailBox, int paraEmailNo)
        {
            try
            {
                traceWithTime("updateing Email Size");
                // Comes from the Pop3MimeClient for the message number, so it must be called while
                // that session is still open.
                int emailSize = paraMailBox.GetEmailSize(paraEmailNo);
                int j;
                j = FunctionClassObj.ExecuteCommand("UPDATE Email_Conversation_Master SET Email_Size = '" + emailSize + @"' WHERE Conversation_Id = " + iSrNo);
                if (j > 0)
                {
                    traceWithTime("Email Size in master updated  successfully.");
                    j = FunctionClassObj.ExecuteCommand("UPDATE TMS_Ticket_Master SET Email_Size = '" + emailSize + @"' WHERE Ticket_Id = " + sTicketId);
                    if (j > 0)
                        traceWithTime("Email Size updated  successfully.");
                    else
                        traceWithTime("Error updating Email Size");
                }
                else
                    traceWithTime("Error updating Email Size in master");
            }
            catch (Exception ex)
            {
                traceWithTime("Error updating Email Size Ticket Id " + sTicketId + System.Environment.NewLine + "Error :" + ex.Message);
            }
        }
        /// <summary>
        ///  generate Ticket Log For Auto Response
        /// </summary>
        /// <param name="sProcessId">Process Id</param>
        /// <param name="sProcessName">Process Name</param>
        /// <param name="sTicketId">Ticket Id</param>
        /// <param name="sEmailFrom">Email From</param>
        /// <param name="sEmailTo">Email To</param>
        /// <param name="sEmailCC">Email CC</param>
        /// <param name="sEmailBcc">Email Bcc</param>
        /// <param name="sEmailSubject">Email sub</param>
        /// <param name="sEmailContent">Email Body</param>
        /// <param name="sStatus">Current status</param>
        /// <param name="sAgentName">Current Agent</param>
        /// <param name="sEMailSentStatus">Email send sucess</param>
        public void generateTicketLogForAutoResponse(string sProcessId, string sProcessName, string sTicketId, string sEmailFrom, string sEmailTo, string sEmailCC, string sEmailBcc, string sEmailSubject, string sEmailContent, string sStatus, string sAgentName, string sEMailSentStatus)
        {
            int j;
            try
            {
                traceWithTime("Generating Ticket Log For Auto Response Ticket Id :" + sTicketId);
                j = FunctionClassObj.ExecuteCommand("INSERT INTO Message_Master Values(NULL,NULL,GETDATE(),"
                                                    + sTicketId + "," + sProcessId + ",'" + sProcessName + @"','" + (sEmailFrom ?? "").Replace("'", "''") + @"','" + (sEmailTo ?? "").Replace("'", "''") + @"',NULL,NULL,'"
                                                    + (sEmailSubject ?? "").Replace("'", "''") + @"','" + (sEmailContent ?? "").Replace("'", "''") + @"',NULL,'" + sStatus + @"','None','None','"
                                                    + sAgentName + @"','Auto Response','" + sEMailSentStatus + "',1)");
                if (j > 0)
                    traceWithTime("Ticket Log generated successfully For Auto Response Ticket Id :" + sTicketId);
                else
                    traceWithTime("Error generating Ticket Log For Auto Response  Ticket Id :" + sTicketId);
            }
            catch (Exception ex)
            {
                traceWithTime("Error generating Ticket Log For Auto Response  Ticket Id :" + sTicketId + System.Environment.NewLine + "Error :" + ex.Message);
            }
        }
        /// <summary>
        /// use to delete email from  mail box 
        /// </summary>
        /// <param name="paraMailBox"></param>
        /// <param name="paraEmailNo"></param>
        public void deleteEmailFromMailBox(Chilkat.MailMan paraMailBox, int paraEmailNo)
        {
            try
            {
                traceWithTime(paraMailBox.MailHost + " : deleteing Email No. " + paraEmailNo);
                paraMailBox.DeleteByMsgnum(paraEmailNo);
                traceWithTime(paraMailBox.MailHost + " : Email No. " + paraEmailNo + " deleted from Mail Box");
            }
            catch (Exception ex)
            {
                traceWithTime(paraMailBox.MailHost + " : deleteing Email No. " + paraEmailNo + System.Environment.NewLine + "Error : " + ex.Message);
            }
        }
        /// <summary>
        /// use to save reply email.
        /// </summary>
        /// <param name="sTicketId"></param>
        /// <param name="sEmailType"></param>
        /// <param name="sMailBoxId"></param>
        /// <param name="sEmailFrom"></param>
        /// <param name="sEmailTo"></param>
        /// <param name="sSubject"></param>
        /// <param name="sConversation"></param>
        /// <param name="sStatus"></param>
        /// <param name="sStatus_Id"></param>
        /// <param name="sPriority_Id"></param>
        /// <param name="sQueue_Id"></param>
        /// <param name="sLogin_Id"></param>
        /// <returns></returns>
        public bool saveReplyEmail(string sTicketId, string sEmailType, string sMailBoxId, string sEmailFrom, string sEmailTo, string sSubject, string sConversation, string sStatus, string sStatus_Id, string sPriority_Id, string sQueue_Id, string sLogin_Id)
        {
            bool returnValue = false;
            try
            {
                traceWithTime("saving " + sEmailType + " for ref. no. : " + sTicketId);
                FunctionClassObj.ExecuteCommand("INSERT INTO Email_Conversation_Master(Conversation_Date,Conversation_Type,Ticket_Id,Account_Id,Email_UId,Email_Message_Id,[From],[To],Bcc,Cc,Subject,Conversation,Email_RawContent,Status_Id,Priority_Id,Queue_Id,Login_Id,Email_Status,No_Of_Try)Values(GETDATE(),'" + sEmailType + "'," + sTicketId + @",'" + sMailBoxId + @"',NULL,NULL,'" + (sEmailFrom ?? "").Replace("'", "''") + @"','" + (sEmailTo ?? "").Replace("'", "''") + @"',NULL,NULL,'" + (sSubject ?? "").Replace("'", "''") + @"','" + (sConversation ?? "").Replace("'", "''") + @"',NULL,'" + sStatus_Id + @"','" + sPriority_Id + @"','" + sQueue_Id + @"','" + sLogin_Id + @"','" + sStatus + @"',0);");
                traceWithTime(sEmailType + " for ticket id : " + sTicketId + " saved successfully.");
                returnValue = true;
            }
            catch (Exception ex)
            {
                traceWithTime("Error saving " + sEmailType + " for ticket id : " + sTicketId + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return returnValue;
        }
        /// <summary>
        /// use to save reply email
        /// </summary>
        /// <param name="sTicketId"></param>
        /// <param name="sEmailType"></param>
        /// <param name="sMailBoxId"></param>
        /// <param name="sEmailFrom"></param>
        /// <param name="sEmailTo"></param>
        /// <param name="sSubject"></param>
        /// <param name="sConversation"></param>
        /// <param name="sStatus"></param>
        /// <returns></returns>
        public bool saveReplyEmail(string sProcessId,string sTicketId, string sEmailType, string sMailBoxId, string sEmailFrom, string sEmailTo, string sSubject, string sConversation, string sStatus)
        {
            bool returnValue = false;
            try
            {
                traceWithTime("saving auto reply to " + sEmailTo);
                FunctionClassObj.ExecuteCommand("INSERT INTO Email_"+ sProcessId + "_Master(Ticket_Id,Conversation_Date,Conversation_Type,Conversation_Sub_Type,Account_Id,Email_UId,Email_Message_Id,[From],[To],Bcc,Cc,Subject,Conversation,Email_RawContent,Email_Status,No_Of_Try,Process_Id)Values(" + FunctionClassObj.StringToInt(sTicketId) + ",GETDATE(),'" + sEmailType + "',"+"'Out',"+@"'" + sMailBoxId + @"',NULL,NULL,'" + (sEmailFrom ?? "").Replace("'", "''") + @"','" + (sEmailTo ?? "").Replace("'", "''") + @"',NULL,NULL,'" + (sSubject ?? "").Replace("'", "''") + @"','" + (sConversation ?? "").Replace("'", "''") + @"',NULL,'" + sStatus + @"',0," + FunctionClassObj.StringToInt(sProcessId) + ");");
                traceWithTime("Auto reply to " + sEmailTo + " saved successfully!!");
                returnValue = true;
            }
            catch (Exception ex)
            {
                traceWithTime("Error sending auto reply to " + sEmailTo + " " + System.Environment.NewLine + "Error :" + ex.Message);
            }
            return returnValue;
        }
        #endregion

        #region Supportive Function
        /// <summary>
        /// Trace handler for Pop3MimeClient. The text goes to the label and to a separate
        /// InboxSub&lt;ddMMyyyy&gt;.txt log. A "negative response for email" line pauses the
        /// MailMan worker: the flag is set, every connected mailbox is disconnected, and the flag
        /// clears after two seconds.
        /// </summary>
        public void EMailBox_Trace(string TraceText)
        {
            traceMessage(TraceText);
            if (enableTracingToFile)
                File.AppendAllText(sTracingFolder + "\\InboxSub" + DateTime.Now.ToString("ddMMyyyy") + ".txt", TraceText + System.Environment.NewLine);

            if (TraceText.Contains("negative response for email"))
            {
                // Set before disconnecting so readEmail stops fetching at its next pass instead of
                // fetching from a connection that is being closed.
                bWaitForStart = true;
                // call function to disconnect 
                for (int i = 0; i < iTotalMailBox; i++)
                {
                    if (arMailBox[i] != null && arMailBox[i].IsPop3Connected)
                        disconnectMailBox(ref arMailBox[i]);
                }
                // The sleep blocks whichever thread raised the trace, and holds the flag on for
                // the whole pause.
                Thread.Sleep(2000); // 2 sec sleep
                bWaitForStart = false;
            }
        }
        /// <summary>
        /// Shows the message on the status label and, when tracing is on, adds it with a time stamp
        /// to Inbox&lt;ddMMyyyy&gt;.txt in the trace folder. "hh" is a 12-hour clock with no AM/PM
        /// marker. If writing fails the user sees a message box and the application exits.
        /// </summary>
        public void traceWithTime(string message)
        {
            try
            {
                string traceMessageText = DateTime.Now.ToString("hh:mm:ss ") + message;
                // The label gets the text without the time stamp; only the file line carries it.
                traceMessage(message);
                if (enableTracingToFile)
                    File.AppendAllText(sTracingFolder + "\\Inbox" + DateTime.Now.ToString("ddMMyyyy") + ".txt", traceMessageText + System.Environment.NewLine);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Application Error:" + ex.Message);
                Application.Exit();
            }
        }

        public delegate void traceMessagedelegate(string strMessage);
        /// <summary>
        /// Called from both the worker and the UI thread; Invoke runs the update on the UI thread
        /// and makes the worker wait until it is done.
        /// </summary>
        private void traceMessage(string strMessage)
        {
            if (lblStatus.InvokeRequired)
            {
                lblStatus.Invoke(new traceMessagedelegate(traceMessage), new object[] { strMessage });
            }
            else
                lblStatus.Text = strMessage;
        }

        public delegate void updateProgressBardelegate(int value);
        /// <summary>
        /// Adds to the current value rather than setting it; with the default 0 to 100 range, a
        /// total above 100 would make ProgressBar.Value throw. readEmail's per-mailbox shares add
        /// up to at most 100.
        /// </summary>
        private void updateProgressBar(int value)
        {
            if (progressBar1.InvokeRequired)
            {
                progressBar1.Invoke(new updateProgressBardelegate(updateProgressBar), new object[] { value });
            }
            else
                progressBar1.Value += value;
        }
        public delegate void closeFormdelegate();
        /// <summary>
        /// Marshals Close onto the UI thread when called from the worker, and closes directly
        /// otherwise.
        /// </summary>
        private void closeThisForm()
        {
            if (this.InvokeRequired)
                this.Invoke(new closeFormdelegate(closeThisForm));
            else
                Close();
        }

        /// <summary>
        /// Runs for every way the window closes, so the receiving flag is cleared even when the
        /// worker stopped early.
        /// </summary>
        private void ReceiveEmail_FormClosing(object sender, FormClosingEventArgs e)
        {
            Program.isReceivingEmail = false;
            traceWithTime("Receiving Email Closed");
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // a running read stops after the current email and closes this window itself
            if (tReadEmail != null && tReadEmail.IsAlive) StopIncoming = true;
            else Close();
        }
        #endregion
    }
}
