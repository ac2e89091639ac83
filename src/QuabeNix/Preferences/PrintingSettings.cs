namespace QuabeNix.Preferences
{
    public sealed class PrintingSettings
    {
        public static PrintingSettings Current { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public bool IsInColor { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
    }
}
