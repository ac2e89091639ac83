namespace QuabeNix
{
    public sealed class TempPath
    {
        public static TempPath Current { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
        public string GetTempPath { get { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
    }
}
