/*
 * Sets the refresh flags in FileDetails that FileDetail reads and clears, each statement on its
 * own connection.
 */
using System.Linq;
using QuabeNix.Data;
using QuabeNix.Variables;

namespace QuabeNix.ZALVOTODeploy.Packages
{
    /// <summary>
    /// Marks file details for FileDetailsRefresh to read again.
    /// </summary>
    public sealed class FileDetailDataManager
    {
        private static readonly FileDetailDataManager _current = new FileDetailDataManager();

        public static FileDetailDataManager Current
        {
            get { return _current; }
        }

        public void RequestRefreshAllExists()
        {
            // Flags every row, so the next existence pass rechecks every tracked file.
            Execute("update FileDetails set NeedsExistsRefresh = 1");
        }

        public void RequestRefreshDetails(SystemVariable variable)
        {
            RequestRefreshDetails(variable.Name);
        }

        public void RequestRefreshDetails(CustomVariable variable)
        {
            RequestRefreshDetails(variable.Name);
        }

        /// <summary>
        /// Compares the share of each expanded path ignoring case and runs one update per matching
        /// row.
        /// </summary>
        public static void RequestRefreshShareExists(string serverShare)
        {
            FileDetail.OpenAll().Where(item => FileSystem.GetServerShare(item.ExpandedFilePath).EqualsIgnoreCaseOrdinal(serverShare))
                .ForEach(item => Execute("update FileDetails set NeedsExistsRefresh = 1 where FileDetailId = @0", item.Id));
        }

        private static void RequestRefreshDetails(string name)
        {
            // Matches any stored path containing "$(Name)" ignoring case, e.g. name Foo flags
            // "$(foo)\setup.exe"; instr gives 0 when absent, so other rows keep their flag.
            Execute("update FileDetails set NeedsDetailsRefresh = 1 where instr(lower(FilePath), lower(@0))", "$({0})".FormatWith(name));
        }

        /// <summary>
        /// Internal so FileDetail can share it; each call opens and disposes its own connection.
        /// </summary>
        internal static void Execute(string sql, params object[] args)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                connection.Execute(sql, args);
            }
        }
    }
}
