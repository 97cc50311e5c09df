/*
 * Builds and sends one SMTP message from the SMTPParams given at construction, and reports the
 * outcome as an SMTPParamsError code. The parameters are validated first. Then recipients, sender
 * and every attachment path that exists on disk are added. Paths that are missing are counted into
 * a warning appended to the body. The SmtpClient's TLS and credentials are set from the same
 * parameters before a single Send, and validation or send failures are logged through StatusLogger
 * and returned rather than thrown.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Net;
using System.Net.Mime;
using System.Net.Security;
using CuPrinterStatusMonitorServiceCDll;
using Custom.CuPrinterStatusMonitorService;
using Logging;

namespace CuPrinterStatusMonitorService.Email
{
    public class SendEmail
    {
        /// <summary>
        /// Assigned once in the constructor and read on every call to SendEmailMessage, so one
        /// instance can send repeatedly with the same settings.
        /// </summary>
        private SMTPParams ep;

        /// <summary>
        /// Mono has no default credentials (setting UseDefaultCredentials to true throws
        /// NotImplementedException): there the client sends none, as a server that asks for none
        /// gets on Windows.
        /// </summary>
        private static readonly bool DefaultCredentials = Type.GetType("Mono.Runtime") == null;


        public SendEmail(SMTPParams _smtpparam)
        {

            ep = _smtpparam;

        }

        public SMTPParams.SMTPParamsError SendEmailMessage(string strSubjectExtra, string strMailBodyExtra)
        {

            string strWarning = "";

            // Validation runs before any MailMessage or SmtpClient exists, so an invalid parameter
            // set returns its own error code and nothing needs disposing.
            SMTPParams.SMTPParamsError paramsError = ep.Validate();
            if (paramsError != SMTPParams.SMTPParamsError.ERR_NO)
            {
                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, "SMTP parameters error " + paramsError + " (" + GenericFunctions.ToDescription(paramsError) + ")");
                return paramsError;
            }

            var mail = new MailMessage();

            // Every entry becomes a To recipient and is logged, so three addresses give one
            // message with three To entries.
            for (int i = 0; i < ep.ReceiverMailID.Length; i++)
            {
  
                var to = new MailAddress(ep.ReceiverMailID[i]);
                mail.To.Add(to);
                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "Added ID " + ep.ReceiverMailID[i]);
            }    

            MailAddress from;
            if (string.IsNullOrEmpty(ep.SenderName))
                from = new MailAddress(ep.SenderMailID);
            else
                from = new MailAddress(ep.SenderMailID, ep.SenderName);
            mail.From = from;

            // A path that does not exist is counted, not raised: with paths {a, b, c} and b
            // missing, a and c are attached and the body ends with "Warning: 1 attachment(s) not
            // found."
            int missingAttachments = 0;
            for (int i = 0; i < ep.MailAttachments.Length; i++)
            {

               
                if (System.IO.File.Exists(ep.MailAttachments[i])) 
                    {

                        Attachment data = new Attachment(ep.MailAttachments[i], MediaTypeNames.Application.Octet);
                        ContentDisposition disposition = data.ContentDisposition;
                        // The file's creation, write and access times are copied into the
                        // attachment's Content-Disposition header.
                        disposition.CreationDate = System.IO.File.GetCreationTime(ep.MailAttachments[i]);
                        disposition.ModificationDate = System.IO.File.GetLastWriteTime(ep.MailAttachments[i]);
                        disposition.ReadDate = System.IO.File.GetLastAccessTime(ep.MailAttachments[i]);
                        mail.Attachments.Add(data);
                    
                    }
                else
                    missingAttachments++;
            }

            if (missingAttachments != 0)
                strWarning = "\nWarning: " + missingAttachments + " attachment(s) not found.";

            // The caller's text is prepended to the configured subject, so "ALERT " plus "Printer"
            // gives "ALERT Printer".
            mail.Subject = strSubjectExtra + ep.MailSubject;
            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "Mail subject " + mail.Subject);
            // The body is the configured opening, a newline, the caller's text, then the warning,
            // which carries its own leading newline.
            mail.Body = ep.MailBodyBegin + "\n" + strMailBodyExtra + strWarning;

            var smtp = new SmtpClient(ep.ServerName, ep.ServerPort);

            // Explicit NetworkCredential is only set when SSL is on and UseDefaultCredential is
            // off. Without SSL the configured username and password are never used.
            if (ep.EnableSSL)
            {
                smtp.EnableSsl = true;
                if (ep.UseDefaultCredential)
                {
                    smtp.UseDefaultCredentials = DefaultCredentials;
                }
                else
                {
                    smtp.UseDefaultCredentials = false;
                    smtp.Credentials = new NetworkCredential(ep.CredentialUsername, ep.CredentialPassword);
                }
            }
            else
            {
                smtp.EnableSsl = false;
                smtp.UseDefaultCredentials = DefaultCredentials;

            }

            // This is a static, process-wide setting on ServicePointManager, so it is reassigned
            // before every send and also governs other TLS connections made through it.
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;

            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "Email subject " + mail.Subject);
            // Only Send is guarded. Its exceptions are logged and turned into a return code rather
            // than reaching the caller. Either way the message, with its attached files, and the
            // client are released.
            try
            {
                smtp.Send(mail);            

            }
            catch (Exception eSendSMTP)
            {
              
              
                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, "SendEmail:" + eSendSMTP);
                // The finally block still runs after this return, so resources are released on
                // failure too.
                return SMTPParams.SMTPParamsError.ERR_SENDING_EMAIL;
            }
            finally
            {
                // Mono's MailMessage.Dispose leaves the attachments open, so they go first.
                mail.Attachments.Dispose();
                mail.Dispose();
                smtp.Dispose();
            }

            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "email successfully");
            return SMTPParams.SMTPParamsError.ERR_NO;

        }

        /// <summary>
        /// A certificate is accepted only with no policy errors. A name mismatch or an untrusted
        /// chain returns false, Send throws, and the caller gets ERR_SENDING_EMAIL.
        /// </summary>
        static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslErr)
        {
            return sslErr == SslPolicyErrors.None;
        }


    }
}
