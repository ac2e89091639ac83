using System;
using System.Linq;
using System.Security;
using QuabeNix.Data;

namespace QuabeNix.Authentication
{
    public sealed class UserId : RowId
    {
    }

    /// <summary>
    /// A stored account (Credentials table); the row marked IsDefault is the default one.
    /// </summary>
    public sealed class Credentials
    {
        private Credentials(string userName, string password)
        {
            UserName = userName;
            Password = new SecureString();
            password.AsString().ToList().ForEach(Password.AppendChar);
            Password.MakeReadOnly();
        }

        public string UserName { get; private set; }

        public SecureString Password { get; private set; }

        /// <summary>
        /// Null when the user has no stored credentials.
        /// </summary>
        public static Credentials Open(UserId userId)
        {
            return userId == null ? null : Read("select UserName, Password from Credentials where UserId = @0", userId);
        }

        /// <summary>
        /// The default credentials, else the account this program runs as, without a password.
        /// </summary>
        public static Credentials OpenDefault()
        {
            return Read("select UserName, Password from Credentials where IsDefault = 1 order by UserId limit 1") ?? new Credentials(Environment.UserName, null);
        }

        private static Credentials Read(string sql, params object[] args)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return connection.Query(sql, args).Select(row => new Credentials(row.Get<string>("UserName"), row.Get<string>("Password"))).FirstOrDefault();
            }
        }
    }
}
