using System;
using System.IO;

namespace QuabeNix.Data
{
    /// <summary>
    /// The schema this program creates: the embedded script and its version.
    /// </summary>
    public sealed class DatabaseSchema
    {
        public Version Version
        {
            get { return new Version(1, 0); }
        }

        public string Script
        {
            get
            {
                using (var reader = new StreamReader(typeof(DatabaseSchema).Assembly.GetManifestResourceStream("Schema.sql")))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
