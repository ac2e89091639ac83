using System;
using System.Linq;
using QuabeNix.Data;

namespace QuabeNix.Stats
{
    /// <summary>
    /// Usage statistics: rows of the Stats table with a kind, a time and comma-separated values.
    /// </summary>
    public sealed class StatsDataManager
    {
        private static readonly StatsDataManager _current = new StatsDataManager();

        public static StatsDataManager Current
        {
            get { return _current; }
        }

        public void Save(string kind, DateTime time, params object[] values)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                connection.Insert("Stats", "Kind, Time, Data", kind, time, string.Join(",", values.Select(item => item.AsString())));
            }
        }
    }
}
