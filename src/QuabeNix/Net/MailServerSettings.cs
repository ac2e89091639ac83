/*
 * Exposes the mail server's settings as read-only properties over SettingsBase. Each property
 * calls Get, so every read queries the Settings table afresh and nothing is cached. A missing row
 * gives the setting's default. Row names join the class name and property name, so Host is stored
 * under "MailServerSettings.Host".
 */
using QuabeNix.Data;

namespace QuabeNix.Net
{
    /// <summary>
    /// Whether deployments send their notification mail: never, always, or as each report
    /// definition decides (its SendOnlyOnChange).
    /// </summary>
    public enum SendDeploymentNotificationMode
    {
        DoNotSend,
        Always,
        PerDefinition
    }

    /// <summary>
    /// The SMTP server mail goes through, and the sender it goes out as.
    /// </summary>
    public sealed class MailServerSettings : SettingsBase
    {
        /// <summary>
        /// With a null default and no row, Host returns null. Each name passed here must match a
        /// property of this class, since Setting.Property looks the property up by this name.
        /// </summary>
        public static readonly Setting<string> HostSetting = new Setting<string>(typeof(MailServerSettings), "Host", null);
        public static readonly Setting<bool> EnableSSLSetting = new Setting<bool>(typeof(MailServerSettings), "EnableSSL", false);
        public static readonly Setting<string> UserSetting = new Setting<string>(typeof(MailServerSettings), "User", null);
        public static readonly Setting<string> PasswordSetting = new Setting<string>(typeof(MailServerSettings), "Password", null);
        public static readonly Setting<string> SenderSetting = new Setting<string>(typeof(MailServerSettings), "Sender", null);
        /// <summary>
        /// Without a stored row the mode is PerDefinition, so each report definition's
        /// SendOnlyOnChange decides.
        /// </summary>
        public static readonly Setting<SendDeploymentNotificationMode> SendDeploymentNotificationModeSetting = new Setting<SendDeploymentNotificationMode>(typeof(MailServerSettings), "SendDeploymentNotificationMode", SendDeploymentNotificationMode.PerDefinition);

        /// <summary>
        /// One shared instance; since every get reads the database, it holds no state of its own.
        /// </summary>
        private static readonly MailServerSettings _current = new MailServerSettings();

        public static MailServerSettings Current
        {
            get { return _current; }
        }

        /// <summary>
        /// "name" or "name:port"; empty sends no mail.
        /// </summary>
        public string Host
        {
            get { return Get(HostSetting); }
        }

        public bool EnableSSL
        {
            get { return Get(EnableSSLSetting); }
        }

        public string User
        {
            get { return Get(UserSetting); }
        }

        public string Password
        {
            get { return Get(PasswordSetting); }
        }

        public string Sender
        {
            get { return Get(SenderSetting); }
        }

        public SendDeploymentNotificationMode SendDeploymentNotificationMode
        {
            get { return Get(SendDeploymentNotificationModeSetting); }
        }
    }
}
