using QuabeNix.Data;

namespace QuabeNix.Net
{
    public enum SendDeploymentNotificationMode
    {
        DoNotSend,
        Always,
        PerDefinition
    }

    public sealed class MailServerSettings : SettingsBase
    {
        public static MailServerSettings Current { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public SendDeploymentNotificationMode SendDeploymentNotificationMode { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public string Host { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public bool EnableSSL { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public string User { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public string Password { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public string Sender { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
    }
}
