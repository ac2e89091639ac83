using System.Collections.Generic;
using System.Net.Mail;

namespace QuabeNix.Net
{
    public static class MailSender
    {
        public static string Host { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } set { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public static bool EnableSSL { set { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public static string UserName { set { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public static string Password { set { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public static void SendHtml(string from, string[] to, string[] cc, string[] bcc, string subject, string body, IEnumerable<Attachment> attachments) { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); }
    }
}
