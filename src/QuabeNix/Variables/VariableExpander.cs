using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using QuabeNix.Data;

namespace QuabeNix.Variables
{
    /// <summary>
    /// Replaces $(Name) by its value, the name without case; an unknown name stays.
    /// </summary>
    public static class VariableExpander
    {
        /// <summary>
        /// A custom variable wins over a system one of its name.
        /// </summary>
        public static Dictionary<string, string> Load()
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var connection = DatabaseManager.Current.Connect())
            {
                new[] { "SystemVariables", "CustomVariables" }.ForEach(table => connection.Query("select Name, Value from " + table)
                    .ForEach(row => result[row.Get<string>("Name")] = row.Get<string>("Value")));
            }
            return result;
        }

        public static string Expand(string text, IDictionary<string, string> values)
        {
            return Regex.Replace(text, @"\$\(([^)]*)\)", match => values.GetValue(match.Groups[1].Value) ?? match.Value);
        }
    }
}
