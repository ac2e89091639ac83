using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

namespace QuabeNix.Net
{
    /// <summary>
    /// Sends mail through the SMTP server Host: "name" or "name:port" (port 25 when none).
    /// </summary>
    public static class MailSender
    {
        public static string Host { get; set; }

        public static bool EnableSSL { private get; set; }

        /// <summary>
        /// Empty: the server is used without credentials.
        /// </summary>
        public static string UserName { private get; set; }

        public static string Password { private get; set; }

        /// <summary>
        /// Disposes the attachments once the mail is sent.
        /// </summary>
        public static void SendHtml(string from, string[] to, string[] cc, string[] bcc, string subject, string body, IEnumerable<Attachment> attachments)
        {
            var host = Host.Split(':');
            using (var message = new MailMessage { From = new MailAddress(from), Subject = subject, Body = body, IsBodyHtml = true })
            using (var client = new SmtpClient(host[0], host.Length > 1 ? int.Parse(host[1]) : 25) { EnableSsl = EnableSSL })
            {
                to.ForEach(message.To.Add);
                cc.ForEach(message.CC.Add);
                bcc.ForEach(message.Bcc.Add);
                attachments.ForEach(message.Attachments.Add);
                if (UserName.IsNotEmpty())
                {
                    client.Credentials = new NetworkCredential(UserName, Password);
                }
                client.Send(message);
            }
        }
    }
}
