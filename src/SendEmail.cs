/*
 * Finds queued outgoing emails in the database, sends them over SMTP on a background thread, and
 * writes each result back to the row's source table while showing progress. The window's timer
 * fires once after it opens: the tick handler builds a query over the TMS table and one mail table
 * per process, loads the rows, and starts sendEmail on a worker thread. The worker reports through
 * traceWithTime, updateProgressBar and closeThisForm, which marshal onto the UI thread with
 * Invoke. StopOutGoing is shared by the Cancel button, the tick handler and the worker loop.
 * Program.isSendingEmail is raised on the tick and lowered when sending ends or the form closes.
 */
using System;
using System.Configuration;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace NorteVex
{
    public partial class SendEmail : Form
    {
        FunctionClass FunctionClassObj = new FunctionClass();
        /// <summary>
        /// These delegate types let the worker thread call back into the UI-thread helpers through
        /// Invoke.
        /// </summary>
        public delegate void updateProgressBardelegate (int value);
        public delegate void traceMessagedelegate(string strMessage);
        public delegate void closeFormdelegate();
        private System.ComponentModel.IContainer components = null;       
        /// <summary>
        /// Filled once by timer1_Tick and then read by the worker thread in sendEmail.
        /// </summary>
        DataTable dtMailOutbox = new DataTable();

        int iTotalMailBox = 0;
        string sAttachementFolder;
        string sTracingFolder;
        /// <summary>
        /// Per-email progress step and the remainder that brings the bar to 100; see the worked
        /// example in timer1_Tick.
        /// </summary>
        decimal mainstepValue;
        decimal mainstepDifference;
        string sQueryEmailOut = "";
        Thread tSendEmail;

        bool enableTracingToFile = true;
        /// <summary>
        /// Starts true, so emails are sent only when the StopOutGoing setting turns it off; Cancel
        /// sets it back to true to stop the worker loop.
        /// </summary>
        bool StopOutGoing = true;
        bool SendTMSEmailAlso = false;
        /// <summary>
        /// Rows in ERROR are retried while No_Of_Try is at most this value; it is 10 unless the
        /// noOfMaxTry setting is given.
        /// </summary>
        int  noOfMaxTry  = 10;

        public SendEmail()
        {
            try
            {
                InitializeComponent();

                // Trace files go to the working directory unless the TracingFolder setting
                // overrides it.
                sTracingFolder = Directory.GetCurrentDirectory();

                // Each optional setting is applied only when present and non-empty; otherwise the
                // field default stays.
                if (!String.IsNullOrEmpty(Convert.ToString(ConfigurationManager.AppSettings["enableTracingToFile"]))) enableTracingToFile = Convert.ToBoolean(ConfigurationManager.AppSettings["enableTracingToFile"].ToString());
                if (!String.IsNullOrEmpty(Convert.ToString(ConfigurationManager.AppSettings["noOfMaxTry"]))) noOfMaxTry = FunctionClassObj.StringToInt(ConfigurationManager.AppSettings["noOfMaxTry"].ToString());
                if (!String.IsNullOrEmpty(Convert.ToString(ConfigurationManager.AppSettings["TracingFolder"]))) sTracingFolder = ConfigurationManager.AppSettings["TracingFolder"].ToString();
                if (!String.IsNullOrEmpty(Convert.ToString(ConfigurationManager.AppSettings["StopOutGoing"]))) StopOutGoing = Convert.ToBoolean(ConfigurationManager.AppSettings["StopOutGoing"].ToString());
                if (!String.IsNullOrEmpty(Convert.ToString(ConfigurationManager.AppSettings["SendTMSEmailAlso"]))) SendTMSEmailAlso = Convert.ToBoolean(ConfigurationManager.AppSettings["SendTMSEmailAlso"].ToString());                

                // AttachementFolder has no default; if it is missing, ToString throws, the catch
                // below traces the error, and the folder is not created.
                sAttachementFolder = ConfigurationManager.AppSettings["AttachementFolder"].ToString();
                if (!Directory.Exists(sAttachementFolder + "\\attachement")) Directory.CreateDirectory(sAttachementFolder + "\\attachement");

            }
            catch (Exception x)
            {
                traceWithTime("Erorr Initialisation Outgoing Email : " + x.Message);
            }
        }

        private void SendEmail_Load(object sender, EventArgs e)
        {
        }

        public void sendEmail()
        {
            try
            {
                // Runs on the worker thread; StopOutGoing is rechecked before each row, so Cancel
                // takes effect after the current email finishes.
                foreach (DataRow dr in dtMailOutbox.Rows)
                {
                    if (StopOutGoing) break;
                    string sStatus = "ERROR";

                    try
                    {
                        traceWithTime(dr["Account_Name"].ToString() + " : Sending email to" + dr["To"].ToString());

                        // Only the To result sets the status; Cc and Bcc are sent as separate
                        // messages with the same content, and their results are ignored.
                        sStatus = FunctionClassObj.SendMail(dr["To"].ToString(), dr["From"].ToString(), dr["Subject"].ToString(), dr["Conversation"].ToString(), dr["SMTP_Server"].ToString(), dr["User_Name"].ToString(), dr["Email_Password"].ToString(), dr["SMTP_Port"].ToString(), Convert.ToBoolean(dr["SMTP_isSSL"].ToString()));
                        if (!String.IsNullOrEmpty(dr["Cc"].ToString())) FunctionClassObj.SendMail(dr["Cc"].ToString(), dr["From"].ToString(), dr["Subject"].ToString(), dr["Conversation"].ToString(), dr["SMTP_Server"].ToString(), dr["User_Name"].ToString(), dr["Email_Password"].ToString(), dr["SMTP_Port"].ToString(), Convert.ToBoolean(dr["SMTP_isSSL"].ToString()));
                        if (!String.IsNullOrEmpty(dr["Bcc"].ToString())) FunctionClassObj.SendMail(dr["Bcc"].ToString(), dr["From"].ToString(), dr["Subject"].ToString(), dr["Conversation"].ToString(), dr["SMTP_Server"].ToString(), dr["User_Name"].ToString(), dr["Email_Password"].ToString(), dr["SMTP_Port"].ToString(), Convert.ToBoolean(dr["SMTP_isSSL"].ToString()));
                                                
                        // The string returned by SendMail must match this exact text to count as
                        // sent; anything else is traced and stored as ERROR.
                        if (sStatus == "E-Mail has been sent successfully.")
                        {
                            sStatus = "SEND";
                            traceWithTime(dr["Account_Name"].ToString() + " : Email send successfully to " + dr["To"].ToString());
                        }
                        else
                        {
                            traceWithTime(dr["Account_Name"].ToString() + " : Error sending email.Error : " + sStatus);
                            sStatus = "ERROR";
                        }
                    }
                    catch (Exception x)
                    {
                        sStatus = "ERROR";
                        traceWithTime(dr["Account_Name"].ToString() + " : Error sending email.Error : " + x.Message);
                    }
                    finally
                    {
                        // Runs whether sending succeeded or threw, so every attempted row gets its
                        // status written and its try count raised, which is what eventually ends
                        // retries. TMS rows carry Process_Id 0 from the query and go to
                        // TMS_Conversation_Master; others go to their per-process table.
                        if (FunctionClassObj.StringToInt(dr["Process_Id"].ToString()) > 0)
                        {
                            FunctionClassObj.ExecuteCommand("UPDATE Email_" + dr["Process_Id"].ToString() + "_Master SET Email_Status = '" + sStatus + "',No_Of_Try = No_Of_Try + 1 WHERE Conversation_Id = " + dr["Conversation_Id"].ToString());
                        }
                        else //TMS_Conversation_Master
                            FunctionClassObj.ExecuteCommand("UPDATE TMS_Conversation_Master SET Email_Status = '" + sStatus + "',No_Of_Try = No_Of_Try + 1 WHERE Conversation_Id = " + dr["Conversation_Id"].ToString());
                    }
                    // Added for failed rows too; with 3 rows each one adds 33.
                    updateProgressBar((int) mainstepValue);
                }
            }
            catch (Exception x)
            {
                traceWithTime("Error in Outgoing Email Server : " + x.Message);
            }
            finally
            {
                // Cleared even if the loop throws.
                Program.isSendingEmail = false;
            }
            // Tops up the bar with the rounding remainder, for example 1 when 3 rows reached 99.
            updateProgressBar((int)mainstepDifference);

            // Pause so the finished bar and the last message stay visible before the window
            // closes.
            System.Threading.Thread.Sleep(1000);
            closeThisForm();
        }

        public void EMailBox_Trace(string TraceText)
        {
        }

        public void traceWithTime(string message)
        {
            try
            {
                // The label shows the bare message, while the file line gets the hh:mm:ss prefix;
                // there is one file per day, named Outbox plus ddMMyyyy.
                string traceMessageText = DateTime.Now.ToString("hh:mm:ss ") + message;
                traceMessage(message);

                if (enableTracingToFile) File.AppendAllText(sTracingFolder + "\\" + "Outbox" + DateTime.Now.ToString("ddMMyyyy") + ".txt", traceMessageText + Environment.NewLine);
            }
            catch (Exception x)
            {
                // A tracing failure, such as an unwritable folder, ends the whole application.
                MessageBox.Show("Application Error:" + x.Message);
                Application.Exit();
            }
        }

        private void traceMessage(string strMessage)
        {
            // Called from both threads; from the worker it re-enters itself on the UI thread via
            // Invoke, which blocks until the label is set.
            if (lblStatus.InvokeRequired)
            {
                this.lblStatus.Invoke(new traceMessagedelegate(traceMessage), new object[] {strMessage});
            }
            else lblStatus.Text = strMessage;
           
        }

        private void updateProgressBar(int value)
        {
            // Adds to the current value rather than setting it, so the steps accumulate toward the
            // bar's default range of 0 to 100.
            if (progressBar1.InvokeRequired)
            {
                progressBar1.Invoke(new updateProgressBardelegate(updateProgressBar), new object[] { value });
            }
            else progressBar1.Value = progressBar1.Value + value;
        }

        /// <summary>
        /// Marshals Close onto the UI thread when the worker finishes.
        /// </summary>
        private void closeThisForm()
        {
            if (this.InvokeRequired)
                this.Invoke(new closeFormdelegate(closeThisForm));            
            else
                this.Close();
        }

        private void SendEmail_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close path, including Cancel, an empty outbox and the end of sending.
            Program.isSendingEmail = false;
            traceWithTime("Outgoing Email Closed");
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // a running send stops after the current row and closes this window itself
            if (tSendEmail != null && tSendEmail.IsAlive) StopOutGoing = true;
            else this.Close();
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Disabled first so the load runs only once per window, even though this handler
            // blocks for several seconds.
            timer1.Enabled = false;

            Program.isSendingEmail = true;
            traceWithTime("Start Sending Email");

            // One Process_Id for each distinct process with incoming email enabled; each names its
            // own Email_ id _Master table below.
            DataTable dt = FunctionClassObj.GetData("SELECT DISTINCT Process_Id FROM Email_Accounts LEFT JOIN Email_Template ON Email_Template.Email_Template_Id = Email_Accounts.Auto_Response_EMail WHERE Enable_Incoming_Email=1 ");

            // The TMS part, when enabled, comes first and selects a literal 0 as Process_Id so
            // sendEmail can route its updates.
            if (SendTMSEmailAlso) sQueryEmailOut = "SELECT 0 Process_Id,Conversation_Id,TMS_Conversation_Master.Account_Id Account_Id,Display_Name Account_Name,[From],[To],[Cc],[Bcc],[Subject],REPLACE([Conversation],'##Ticket_Id##',Ticket_Id) [Conversation],Email_Id,[User_Name],Email_Password ,SMTP_Server,SMTP_Port,SMTP_isSSL FROM TMS_Conversation_Master JOIN TMS_Email_Accounts ON TMS_Conversation_Master.Account_Id = TMS_Email_Accounts.Account_Id WHERE Email_Status = 'NEW' OR (Email_Status = 'ERROR' AND No_Of_Try <= " + noOfMaxTry + ") ";
            
            foreach (DataRow dr in dt.Rows)
            {
                // The first fragment starts the query and later ones are appended with UNION ALL,
                // so all tables yield one result set with the same columns.
                if (string.IsNullOrEmpty(sQueryEmailOut)) sQueryEmailOut = sQueryEmailOut + "SELECT Email_Conversation_Master.Process_Id,Conversation_Id,Email_Conversation_Master.Account_Id Account_Id,Display_Name Account_Name,[From],[To],[Cc],[Bcc],[Subject],REPLACE([Conversation],'##Ref_No##',ISNULL(Master_Id,0)) [Conversation],Email_Id,[User_Name],Password Email_Password ,SMTP_Server,SMTP_Port,SMTP_isSSL FROM Email_" + dr["Process_Id"].ToString() + "_Master Email_Conversation_Master LEFT JOIN Email_Accounts ON Email_Accounts.Account_Id=Email_Conversation_Master.Account_Id WHERE Conversation_Sub_Type='OUT' AND (Email_Status = 'NEW' OR (Email_Status = 'ERROR' AND No_Of_Try <= " + noOfMaxTry + "))";
                else sQueryEmailOut = sQueryEmailOut + "UNION ALL SELECT Email_Conversation_Master.Process_Id,Conversation_Id,Email_Conversation_Master.Account_Id Account_Id,Display_Name Account_Name,[From],[To],[Cc],[Bcc],[Subject],REPLACE([Conversation],'##Ref_No##',ISNULL(Master_Id,0)) [Conversation],Email_Id,[User_Name],Password Email_Password ,SMTP_Server,SMTP_Port,SMTP_isSSL FROM Email_" + dr["Process_Id"].ToString() + "_Master Email_Conversation_Master LEFT JOIN Email_Accounts ON Email_Accounts.Account_Id=Email_Conversation_Master.Account_Id WHERE Conversation_Sub_Type='OUT' AND (Email_Status = 'NEW' OR (Email_Status = 'ERROR' AND No_Of_Try <= " + noOfMaxTry + "))";
            }
            
            if (!string.IsNullOrEmpty(sQueryEmailOut))
            {
                dtMailOutbox = FunctionClassObj.GetData(sQueryEmailOut);
                iTotalMailBox = dtMailOutbox.Rows.Count;
                traceWithTime("Total : " + iTotalMailBox + " Email(s) found in Outbox.");

                lblStatus.Refresh();
                // Blocks the UI thread for five seconds after repainting the label so the count
                // stays readable.
                System.Threading.Thread.Sleep(5000);

                if (StopOutGoing == false)
                {
                    if (iTotalMailBox > 0)
                    {
                        // calculate the initial value and difference
                        mainstepValue = Math.Floor(100 / Convert.ToDecimal(iTotalMailBox));
                        // Example: 3 emails give a step of floor(100/3) = 33 and a remainder of
                        // 100 - 99 = 1, which sendEmail adds at the end.
                        mainstepDifference = 100 - (mainstepValue * iTotalMailBox);
                        try
                        {
                            // Without a connection nothing is sent, and the rows keep their status
                            // for a later run.
                            if (Internet.CheckConnection.IsConnectedToInternet())
                            {
                                tSendEmail = new Thread(new ThreadStart(sendEmail));
                                tSendEmail.Start();
                            }
                            else
                            {
                                traceWithTime("No internet connection found!!");
                                this.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            traceWithTime("Error : " + ex.Message);
                        }

                    }
                    else this.BeginInvoke((MethodInvoker)delegate()
                    {
                        // Posted through BeginInvoke, so the form closes after this tick handler
                        // has returned.
                        this.Close();
                    });
                }
                else
                {
                    // Reached when StopOutGoing is still true, which is the default when the
                    // setting is absent.
                    traceWithTime("Outgoing email has been stoped.");
                    this.BeginInvoke((MethodInvoker)delegate()
                    {
                        this.Close();
                    });
                }

            }
            else this.BeginInvoke((MethodInvoker)delegate()
            {
                this.Close();
            });
        }
    }
}
