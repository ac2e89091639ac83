/*
 * Provides one shared instance. Its ServiceExecutable is the file path of the assembly that
 * contains AppDetails, read from Assembly.Location on every access.
 */
namespace QuabeNix.ZALVOTODeploy
{
    /// <summary>
    /// Facts about this program's files.
    /// </summary>
    public sealed class AppDetails
    {
        private static readonly AppDetails _default = new AppDetails();

        public static AppDetails Default
        {
            get { return _default; }
        }

        public string ServiceExecutable
        {
            get { return typeof(AppDetails).Assembly.Location; }
        }
    }
}
