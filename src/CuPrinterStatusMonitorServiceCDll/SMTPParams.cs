using System;
using System.ComponentModel;
using System.Net.Mail;

namespace CuPrinterStatusMonitorServiceCDll
{
    /// <summary>
    /// The e-mail settings of the notices. Several settings have two names, one used where the
    /// registry is read and written and one where the mail is built; both names are one value.
    /// A new instance holds the defaults.
    /// </summary>
    public class SMTPParams
    {
        public enum SMTPParamsError
        {
            [Description("No error")]
            ERR_NO = 0,
            [Description("Error sending the e-mail")]
            ERR_SENDING_EMAIL = 1,
            [Description("No SMTP server name")]
            ERR_SERVER_NAME = 2,
            [Description("SMTP server port out of range")]
            ERR_SERVER_PORT = 3,
            [Description("Sender address missing or not valid")]
            ERR_SENDER_ADDRESS = 4,
            [Description("No recipient address, or one not valid")]
            ERR_RECEIVER_ADDRESS = 5
        }

        public string SmtpServerDefault { get { return "localhost"; } }
        public int PortDefault { get { return 25; } }
        public string MailSubjectDefault { get { return "Printer status notification"; } }
        public string MailBodyDefault { get { return "A monitored printer needs attention."; } }
        public bool EnableSSLDefault { get { return false; } }
        public string UsernameDefault { get { return ""; } }
        public string PasswordDefault { get { return ""; } }
        public bool UseDefaultCredentialDefault { get { return true; } }
        public string AddressFromDefault { get { return ""; } }
        public string AddressFromDescriptionDefault { get { return ""; } }
        public string[] AddressToDefault { get { return new string[0]; } }
        public string[] AttachmentsDefault { get { return new string[0]; } }

        private string smtpServer;
        private int port;
        private string mailSubject;
        private string mailBody;
        private string username;
        private string password;
        private string addressFrom;
        private string addressFromDescription;
        private string[] addressTo;
        private string[] attachments;

        public bool EnableSSL { get; set; }
        public bool UseDefaultCredential { get; set; }

        public string SmtpServer { get { return smtpServer; } set { smtpServer = value; } }
        public string ServerName { get { return smtpServer; } set { smtpServer = value; } }

        public int Port { get { return port; } set { port = value; } }
        public int ServerPort { get { return port; } set { port = value; } }

        public string MailSubject { get { return mailSubject; } set { mailSubject = value; } }
        public string Subject { get { return mailSubject; } set { mailSubject = value; } }

        public string MailBody { get { return mailBody; } set { mailBody = value; } }
        public string MailBodyBegin { get { return mailBody; } set { mailBody = value; } }
        public string Body { get { return mailBody; } set { mailBody = value; } }

        public string Username { get { return username; } set { username = value; } }
        public string CredentialUsername { get { return username; } set { username = value; } }

        public string Password { get { return password; } set { password = value; } }
        public string CredentialPassword { get { return password; } set { password = value; } }

        public string AddressFrom { get { return addressFrom; } set { addressFrom = value; } }
        public string SenderMailID { get { return addressFrom; } set { addressFrom = value; } }

        public string AddressFromDescription { get { return addressFromDescription; } set { addressFromDescription = value; } }
        public string SenderName { get { return addressFromDescription; } set { addressFromDescription = value; } }

        public string[] AddressTo { get { return addressTo; } set { addressTo = value; } }
        public string[] ReceiverMailID { get { return addressTo; } set { addressTo = value; } }

        public string[] Attachments { get { return attachments; } set { attachments = value; } }
        public string[] MailAttachments { get { return attachments; } set { attachments = value; } }

        public SMTPParams()
        {
            SmtpServer = SmtpServerDefault;
            Port = PortDefault;
            MailSubject = MailSubjectDefault;
            MailBody = MailBodyDefault;
            EnableSSL = EnableSSLDefault;
            Username = UsernameDefault;
            Password = PasswordDefault;
            UseDefaultCredential = UseDefaultCredentialDefault;
            AddressFrom = AddressFromDefault;
            AddressFromDescription = AddressFromDescriptionDefault;
            AddressTo = AddressToDefault;
            Attachments = AttachmentsDefault;
        }

        /// <summary>
        /// Checks what a mail needs before it is built: a server name, a port from 1 to 65535, a
        /// sender address and at least one recipient, every address well formed. Returns the first
        /// error found, or ERR_NO.
        /// </summary>
        public SMTPParamsError Validate()
        {
            if (string.IsNullOrEmpty(ServerName))
            {
                return SMTPParamsError.ERR_SERVER_NAME;
            }
            if (ServerPort < 1 || ServerPort > 65535)
            {
                return SMTPParamsError.ERR_SERVER_PORT;
            }
            if (!IsAddress(SenderMailID))
            {
                return SMTPParamsError.ERR_SENDER_ADDRESS;
            }
            if (ReceiverMailID == null || ReceiverMailID.Length == 0 || !Array.TrueForAll(ReceiverMailID, IsAddress))
            {
                return SMTPParamsError.ERR_RECEIVER_ADDRESS;
            }
            return SMTPParamsError.ERR_NO;
        }

        private static bool IsAddress(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return false;
            }
            try
            {
                new MailAddress(address);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
