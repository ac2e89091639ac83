using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mono.Data.Sqlite;

namespace QuabeNix.Data.SQLite
{
    /// <summary>
    /// An open connection to the database file. Parameters are positional (@0, @1...) and converted
    /// by DbValue. Commands issued while a transaction is open run inside it. A thread that asks for
    /// a connection while it holds one gets the same one back, so code called inside a transaction
    /// reads and writes within it instead of waiting for it.
    /// </summary>
    public sealed class SqliteConnection : IDisposable
    {
        [ThreadStatic]
        private static SqliteConnection _threadConnection;

        private readonly Mono.Data.Sqlite.SqliteConnection _connection;
        private readonly string _fileName;
        private int _users = 1;

        private SqliteConnection(string fileName)
        {
            _fileName = fileName;
            _connection = new Mono.Data.Sqlite.SqliteConnection("Data Source={0};Default Timeout=30;Journal Mode=WAL".FormatWith(fileName));
            Run(() => { _connection.Open(); return 0; });
        }

        internal static SqliteConnection Open(string fileName)
        {
            var current = _threadConnection;
            if (current == null)
            {
                return _threadConnection = new SqliteConnection(fileName);
            }
            if (current._fileName != fileName)
            {
                return new SqliteConnection(fileName);
            }
            current._users++;
            return current;
        }

        public static void ClearAllPools()
        {
            Mono.Data.Sqlite.SqliteConnection.ClearAllPools();
        }

        /// <summary>
        /// Disposing the transaction without Commit rolls it back.
        /// </summary>
        public SqliteTransaction BeginTransaction()
        {
            return Run(() => _connection.BeginTransaction());
        }

        public void Execute(string sql, params object[] args)
        {
            Run(() =>
            {
                using (var command = Command(sql, args))
                {
                    return command.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// False when there is no row.
        /// </summary>
        public bool QueryBoolean(string sql, params object[] args)
        {
            return DbValue.FromDb<bool>(Scalar(sql, args));
        }

        /// <summary>
        /// Null when there is no row.
        /// </summary>
        public string QueryString(string sql, params object[] args)
        {
            return DbValue.FromDb<string>(Scalar(sql, args));
        }

        /// <summary>
        /// 0 when there is no row.
        /// </summary>
        public int QueryInt(string sql, params object[] args)
        {
            return DbValue.FromDb<int>(Scalar(sql, args));
        }

        public List<DataRow> Query(string sql, params object[] args)
        {
            var table = new DataTable();
            Run(() =>
            {
                using (var command = Command(sql, args))
                using (var adapter = new SqliteDataAdapter(command))
                {
                    adapter.Fill(table);
                }
                return 0;
            });
            return table.Rows.Cast<DataRow>().ToList();
        }

        public void Insert(string table, string columns, params object[] values)
        {
            var parameters = string.Join(", ", values.Select((item, index) => "@" + index));
            Execute("insert into {0} ({1}) values ({2})".FormatWith(table, columns, parameters), values);
        }

        public long GetLastInsertLong()
        {
            return DbValue.FromDb<long>(Scalar("select last_insert_rowid()"));
        }

        public void Dispose()
        {
            if (--_users > 0)
            {
                return;
            }
            _connection.Dispose();
            if (_threadConnection == this)
            {
                _threadConnection = null;
            }
        }

        private object Scalar(string sql, params object[] args)
        {
            return Run(() =>
            {
                using (var command = Command(sql, args))
                {
                    return command.ExecuteScalar();
                }
            });
        }

        private SqliteCommand Command(string sql, object[] args)
        {
            var command = _connection.CreateCommand();
            command.CommandText = sql;
            for (var index = 0; index < args.Length; index++)
            {
                command.Parameters.AddWithValue("@" + index, DbValue.ToDb(args[index]));
            }
            return command;
        }

        /// <summary>
        /// A file that stays locked past the timeout surfaces as SqliteBusyException.
        /// </summary>
        private static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException ex)
            {
                if (ex.ErrorCode == SQLiteErrorCode.Busy || ex.ErrorCode == SQLiteErrorCode.Locked)
                {
                    throw new SqliteBusyException(ex);
                }
                throw;
            }
        }
    }
}
