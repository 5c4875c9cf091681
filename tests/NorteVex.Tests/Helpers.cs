using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorteVex.Tests
{
    /// <summary>
    /// What the tests share: the program's own FunctionClass on the test database, the POP3 mailbox and
    /// the SMTP server's maildir that test.sh starts, and the windows' trace files.
    /// </summary>
    static class Helpers
    {
        public static readonly FunctionClass Db = new FunctionClass();
        public static readonly string MailDir = Environment.GetEnvironmentVariable("NV_MAIL");
        public static readonly string SentDir = Environment.GetEnvironmentVariable("NV_SENT");
        public const int SmtpPort = 12525, ClosedPort = 12526, Pop3Port = 11110;

        /// <summary>Empties the tables, the mailbox, the trace files and the run flags.</summary>
        public static void Reset()
        {
            foreach (string sTable in Db.GetData("SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()))
                Db.ExecuteCommand("DELETE FROM " + sTable);
            foreach (string sFile in Directory.GetFiles(MailDir, "*", SearchOption.AllDirectories).Where(f => f.Contains("/new/") || f.Contains("/cur/")))
                File.Delete(sFile);
            foreach (string sFile in Directory.GetFiles(".", "*box*.txt"))
                File.Delete(sFile);
            Program.isReceivingEmail = Program.isSendingEmail = false;
        }

        /// <summary>Sets a setting that the window read from App.config when it was made.</summary>
        public static T WithSetting<T>(this T frmWindow, string sSetting, bool bValue) where T : Form
        {
            typeof(T).GetField(sSetting, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(frmWindow, bValue);
            return frmWindow;
        }

        /// <summary>Adds process iProcessId with one enabled mailbox account on the local servers; returns its id.</summary>
        public static int AddAccount(int iProcessId, int iSmtpPort = SmtpPort)
        {
            Db.ExecuteCommand("INSERT INTO Process(Pid,Save_Email_To_TMS) VALUES(" + iProcessId + ",0)");
            return Db.ExecuteScalar("INSERT INTO Email_Accounts(Display_Name,Email_Id,User_Name,[Password],POP3_Server,POP3_Port,POP3_isSSl,SMTP_Server,SMTP_Port,SMTP_isSSL,isAutoResponse,Auto_Response_EMail,Process_Id,Enable_Incoming_Email) " +
                "VALUES('Support','support@localhost','nv','secret','localhost'," + Pop3Port + ",0,'localhost'," + iSmtpPort + ",0,1,0," + iProcessId + ",1);SELECT SCOPE_IDENTITY()");
        }

        /// <summary>Puts a message into the POP3 mailbox (with no To header when sTo is null); messages are numbered in the order they are put.</summary>
        public static void PutMail(string sMessageId, string sSubject, string sBodyPart, string sTo = "support@localhost")
        {
            string sMessage = "From: Alice <alice@example.com>\r\n" + (sTo == null ? "" : "To: " + sTo + "\r\n") + "Cc: bob@example.com\r\nSubject: " + sSubject +
                "\r\nMessage-ID: " + sMessageId + "\r\nMIME-Version: 1.0\r\n" + sBodyPart;
            File.WriteAllText(Path.Combine(MailDir, "new", DateTime.Now.Ticks + "." + sMessageId.Trim('<', '>') + ".test"), sMessage.Replace("\r\n", "\n"));
            Thread.Sleep(20);
        }

        public const string TextBody = "Content-Type: text/plain\r\n\r\nMy printer is broken.\r\n";
        public const string BodyWithAttachment = "Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n--b1\r\nContent-Type: text/plain\r\n\r\nSee the note.\r\n" +
            "--b1\r\nContent-Type: text/plain; name=\"note.txt\"\r\nContent-Disposition: attachment; filename=\"note.txt\"\r\n\r\nnote text\r\n--b1--\r\n";

        /// <summary>Runs the window's message loop until bDone holds or 30 seconds pass.</summary>
        public static bool Pump(Func<bool> bDone)
        {
            DateTime dtEnd = DateTime.Now.AddSeconds(30);
            while (!bDone())
            {
                if (DateTime.Now > dtEnd) return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static string Status(Form frmWindow)
        {
            return frmWindow.Controls["lblStatus"].Text;
        }

        /// <summary>Shows a Receiving Email window, which creates the per-process tables of the enabled
        /// accounts and then stops at the licence check.</summary>
        public static ReceiveEmail OpenReceiveWindow()
        {
            ReceiveEmail frmReceive = new ReceiveEmail();
            frmReceive.Show();
            Assert.True(Pump(() => Status(frmReceive).StartsWith("Error in Key")), Status(frmReceive));
            return frmReceive;
        }

        /// <summary>Shows a Sending Email window and waits until its run closes it.</summary>
        public static void RunSendWindow(SendEmail frmSend)
        {
            frmSend.Show();
            Assert.True(Pump(() => frmSend.IsDisposed));
        }

        /// <summary>The text of every message that reached the SMTP server.</summary>
        public static string SentMail()
        {
            return string.Concat(Directory.GetFiles(SentDir, "*", SearchOption.AllDirectories).Select(File.ReadAllText));
        }

        public static string TraceFile(string sPrefix)
        {
            return File.ReadAllText(sPrefix + DateTime.Now.ToString("ddMMyyyy") + ".txt");
        }
    }
}
