// Stand-in for the vendor's licence server, which can't be had here: it refuses every key, so the
// product runs in free mode. Tests begin behind the checks through ProductLicense.SetModeForTests.
namespace QuabeNix.License
{
    internal static class LicenseServer
    {
        /// <summary>
        /// The mode a licence key grants, or null when the key is refused.
        /// </summary>
        public static AALicenseMode? Validate(string key)
        {
            return null;
        }
    }
}
