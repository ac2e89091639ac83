namespace QuabeNix.Reports.DevEx
{
    public static class AAXRColors
    {
        public static bool IsInColor { set { throw new System.NotImplementedException("Deployment notification mail: DeploymentNotify and Notification send the report of a finished deployment"); } }
    }
}
