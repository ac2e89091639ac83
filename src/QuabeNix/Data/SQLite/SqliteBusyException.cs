using System;

namespace QuabeNix.Data.SQLite
{
    /// <summary>
    /// The database file stayed locked by another connection.
    /// </summary>
    public sealed class SqliteBusyException : Exception
    {
        public SqliteBusyException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
