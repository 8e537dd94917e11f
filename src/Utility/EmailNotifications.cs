using System;
using System.Net;
using System.Net.Mail;

namespace Calranex.Utility
{
    /// <summary>
    /// Notification mail over SMTP.
    /// </summary>
    public static class EmailNotifications
    {
        public static bool IsEmailAddressValid(string pEmailAddress)
        {
            try
            {
                return new MailAddress(pEmailAddress).Address == pEmailAddress.Trim();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one message to the comma or semicolon separated addresses in pToAddresses. An empty login sends
        /// without authentication; an empty pAttachmentPath sends no attachment. pDetails holds the outcome.
        /// </summary>
        public static bool SendMail(string pServerName, string pLoginName, string pLoginPw, int pPort, string pToAddresses, string pSubject,
                                    string pBody, string pFromAddress, string pAttachmentPath, out string pDetails, bool pUseSsl, bool pIsBodyHtml = false)
        {
            Logger.Log("[debug] Entering SendMail in EmailNotifications.cs", true, false, false, true);
            try
            {
                using (var message = new MailMessage())
                using (var client = new SmtpClient(pServerName, pPort))
                {
                    message.From = new MailAddress(pFromAddress);
                    foreach (string address in pToAddresses.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        message.To.Add(address.Trim());
                    }
                    message.Subject = pSubject;
                    message.Body = pBody;
                    message.IsBodyHtml = pIsBodyHtml;
                    if (!string.IsNullOrEmpty(pAttachmentPath))
                    {
                        message.Attachments.Add(new Attachment(pAttachmentPath));
                    }
                    client.EnableSsl = pUseSsl;
                    if (!string.IsNullOrEmpty(pLoginName))
                    {
                        client.Credentials = new NetworkCredential(pLoginName, pLoginPw);
                    }
                    client.Send(message);
                }
                pDetails = "Mail sent to " + pToAddresses;
                Logger.Log($"Notification mail sent to {pToAddresses} through {pServerName}:{pPort}");
                return true;
            }
            catch (Exception ex)
            {
                pDetails = ex.InnerException == null ? ex.Message : ex.Message + " " + ex.InnerException.Message;
                Logger.Log($"(error) sending mail through {pServerName}:{pPort} in SendMail on EmailNotifications.cs:{pDetails}");
                return false;
            }
        }
    }
}
