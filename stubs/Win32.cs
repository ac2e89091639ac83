// Stand-in for the mpr.dll call that opens a connection to a share on a Windows computer, which
// can't be had here: it accepts every connection.
namespace QuabeNix
{
    public static class Win32
    {
        public enum ResourceType
        {
            Any
        }

        public sealed class NetResource
        {
            public ResourceType ResourceType { get; set; }

            public string LocalName { get; set; }

            public string RemoteName { get; set; }
        }

        /// <summary>
        /// 0 (success), as WNetAddConnection2 returns for a connection it opened.
        /// </summary>
        public static int WNetAddConnection2(NetResource resource, string password, string userName, int flags)
        {
            return 0;
        }
    }
}
