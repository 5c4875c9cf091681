using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Net;
using System.Net.Mail;

namespace NorteVex
{
    /// <summary>
    /// The program's data and mail class. SQL errors are thrown to the callers, whose catch blocks
    /// trace them.
    /// </summary>
    public class FunctionClass
    {
        private string sConnectionString = ConfigurationManager.ConnectionStrings["NorteVex"].ConnectionString;

        public DataTable GetData(string sQuery)
        {
            DataTable dtData = new DataTable();
            RunCommand(sQuery, cmd => new SqlDataAdapter(cmd).Fill(dtData));
            return dtData;
        }

        /// <summary>Returns the number of rows changed.</summary>
        public int ExecuteCommand(string sQuery)
        {
            return RunCommand(sQuery, cmd => cmd.ExecuteNonQuery());
        }

        /// <summary>The first column of the first row as int; 0 when there is none or it is NULL.</summary>
        public int ExecuteScalar(string sQuery)
        {
            object oValue = RunCommand(sQuery, cmd => cmd.ExecuteScalar());
            return (oValue == null || oValue == DBNull.Value) ? 0 : Convert.ToInt32(oValue);
        }

        /// <summary>The first column of the first row as text; "" when there is none.</summary>
        public string ExecuteScalarString(string sQuery)
        {
            return Convert.ToString(RunCommand(sQuery, cmd => cmd.ExecuteScalar()));
        }

        /// <summary>0 for null, empty or not a number.</summary>
        public int StringToInt(string sValue)
        {
            int iValue;
            return int.TryParse(sValue, out iValue) ? iValue : 0;
        }

        public bool IsTableExist(string sTableName)
        {
            return Convert.ToInt32(RunCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @Table_Name", cmd => cmd.ExecuteScalar(), new SqlParameter("@Table_Name", sTableName))) > 0;
        }

        public void CreateTable(string sTableName, string sColumns)
        {
            ExecuteCommand("CREATE TABLE " + sTableName + "(" + sColumns + ")");
        }

        public void TicketActionLog(int iTicketId, int iLoginId, string sAction, string sDescription)
        {
            RunCommand("INSERT INTO Ticket_Action_Log(Ticket_Id,Login_Id,Action_Name,Action_Description,Action_Date) VALUES(@Ticket_Id,@Login_Id,@Action_Name,@Action_Description,GETDATE())", cmd => cmd.ExecuteNonQuery(),
                new SqlParameter("@Ticket_Id", iTicketId), new SqlParameter("@Login_Id", iLoginId), new SqlParameter("@Action_Name", sAction), new SqlParameter("@Action_Description", sDescription));
        }

        /// <summary>
        /// Sends one HTML message; sTo may hold several addresses separated by commas. Returns
        /// "E-Mail has been sent successfully." when sent, else the error's message.
        /// </summary>
        public string SendMail(string sTo, string sFrom, string sSubject, string sBody, string sSmtpServer, string sUserName, string sPassword, string sPort, bool bSsl)
        {
            try
            {
                using (MailMessage mailMessage = new MailMessage())
                using (SmtpClient smtpClient = new SmtpClient(sSmtpServer, StringToInt(sPort)))
                {
                    mailMessage.From = new MailAddress(sFrom);
                    mailMessage.To.Add(sTo);
                    mailMessage.Subject = sSubject;
                    mailMessage.Body = sBody;
                    mailMessage.IsBodyHtml = true;
                    smtpClient.Credentials = new NetworkCredential(sUserName, sPassword);
                    smtpClient.EnableSsl = bSsl;
                    smtpClient.Send(mailMessage);
                }
                return "E-Mail has been sent successfully.";
            }
            catch (Exception x)
            {
                return x.Message;
            }
        }

        private T RunCommand<T>(string sQuery, Func<SqlCommand, T> fnRun, params SqlParameter[] arParameters)
        {
            using (SqlConnection sqlConnection = new SqlConnection(sConnectionString))
            using (SqlCommand sqlCommand = new SqlCommand(sQuery, sqlConnection))
            {
                sqlCommand.Parameters.AddRange(arParameters);
                sqlConnection.Open();
                return fnRun(sqlCommand);
            }
        }
    }
}
