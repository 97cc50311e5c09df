/*
 * Sends mail with SendEmail to a local SMTP server that each test starts in its folder and stops
 * on Dispose, then checks the message that arrives: recipients, subject, body and attachments.
 * Settings go into the registry and come back through RegistryKeysReadEmailParams, the way the
 * service reads them. Invalid settings and a port without the server come back as SMTPParamsError
 * codes instead of exceptions.
 */
using System.IO;
using CuPrinterStatusMonitorService.Email;
using CuPrinterStatusMonitorServiceCDll;
using Microsoft.Win32;
using Xunit;

namespace CuPrinterStatusMonitorService.Tests
{
    public class SendEmailTests : ServiceTestBase
    {
        private readonly SmtpServer smtp;

        public SendEmailTests()
        {
            smtp = new SmtpServer(Folder);
        }

        public override void Dispose()
        {
            // The server is stopped before the base class cleans up.
            smtp.Dispose();
            base.Dispose();
        }

        /// <summary>The mail settings as the service reads them from the registry.</summary>
        private SMTPParams MailSettings(int port, params string[] to)
        {
            RegistryKeys keys = new RegistryKeys();
            // The first read creates the mail key with its defaults; the values below overwrite
            // them, and the second read returns them.
            keys.RegistryKeysReadEmailParams();
            Registry.SetValue(MailKey, "ServerName", "127.0.0.1");
            Registry.SetValue(MailKey, "ServerPort", port);
            Registry.SetValue(MailKey, "Address From", "monitor@example.com");
            Registry.SetValue(MailKey, "Address To", to, RegistryValueKind.MultiString);
            Registry.SetValue(MailKey, "MailSubject", "Printer P1");
            Registry.SetValue(MailKey, "MailBody", "Printer P1 needs you.");
            return keys.RegistryKeysReadEmailParams();
        }

        [Fact]
        public void AMailReachesEveryRecipientWithItsAttachment()
        {
            string log = Path.Combine(Folder, "attached.txt");
            File.WriteAllText(log, "attached text");
            SMTPParams settings = MailSettings(smtp.Port, "one@example.com", "two@example.com");
            // One attachment exists and one doesn't; the missing one is noted in the message
            // instead of failing the send.
            settings.Attachments = new[] { log, Path.Combine(Folder, "missing.txt") };

            Assert.Equal(SMTPParams.SMTPParamsError.ERR_NO, new SendEmail(settings).SendEmailMessage("[Notice] ", "Paper out."));

            string message = smtp.WaitForMessage();
            Assert.Contains("X-RcptTo: one@example.com, two@example.com", message);
            // The prefix passed in goes before the stored subject, and both the stored body and
            // the passed text appear.
            Assert.Contains("Subject: [Notice] Printer P1", message);
            Assert.Contains("Printer P1 needs you.", message);
            Assert.Contains("Paper out.", message);
            Assert.Contains("Warning: 1 attachment(s) not found.", message);
            Assert.Contains("filename=attached.txt", message);
            // The attachment is sent base64-encoded.
            Assert.Contains(System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("attached text")), message);
            // Once sent, the attached file is released.
            new FileStream(log, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void AnInvalidSettingIsReportedAndNothingIsSent()
        {
            SMTPParams settings = MailSettings(smtp.Port, "not an address");

            // The receiver address is rejected first; with a good address, the empty server name
            // is reported next, and neither call reaches the server.
            Assert.Equal(SMTPParams.SMTPParamsError.ERR_RECEIVER_ADDRESS, new SendEmail(settings).SendEmailMessage("", ""));
            settings.ReceiverMailID = new[] { "one@example.com" };
            settings.ServerName = "";
            Assert.Equal(SMTPParams.SMTPParamsError.ERR_SERVER_NAME, new SendEmail(settings).SendEmailMessage("", ""));

            Assert.Empty(smtp.Messages());
        }

        [Fact]
        public void ARefusedConnectionIsASendingError()
        {
            // With the port from FreePort, the connection is refused and the send reports
            // ERR_SENDING_EMAIL.
            SMTPParams settings = MailSettings(SmtpServer.FreePort(), "one@example.com");

            Assert.Equal(SMTPParams.SMTPParamsError.ERR_SENDING_EMAIL, new SendEmail(settings).SendEmailMessage("", ""));
        }
    }
}
