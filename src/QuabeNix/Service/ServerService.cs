using System;
using QuabeNix.Data;

namespace QuabeNix.Service
{
    /// <summary>
    /// The account the service should run as: a setting whose default is the account it runs as now.
    /// </summary>
    public sealed class ServerService : SettingsBase
    {
        public static readonly Setting<string> UserNameSetting = new Setting<string>(typeof(ServerService), "UserName", Environment.UserName);

        private static readonly ServerService _current = new ServerService();

        public static ServerService Current
        {
            get { return _current; }
        }

        public string UserName
        {
            get { return Get(UserNameSetting); }
        }

        /// <summary>
        /// True when the name differs from the account the service runs as now.
        /// </summary>
        public bool IsUserNameDifferent(string userName)
        {
            return !userName.EqualsIgnoreCase(Environment.UserName);
        }

        /// <summary>
        /// Records the account for the next start.
        /// </summary>
        public void SetUserName(string userName)
        {
            Set(UserNameSetting, userName);
        }
    }
}
