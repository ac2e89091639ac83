using System.Data;
using System.Linq;
using QuabeNix.Data;
using QuabeNix.Remote;

namespace QuabeNix.ZALVOTODeploy.Packages
{
    public sealed class PackageId : RowId
    {
    }

    public sealed class PackageVersionId : RowId
    {
    }

    /// <summary>
    /// A stored package (Packages): its name, its folder path in the console and its current
    /// definition.
    /// </summary>
    public sealed class Package
    {
        private Package(DataRow row)
        {
            Id = row.Get<PackageId>("PackageId");
            Name = row.Get<string>("Name");
            Path = row.Get<string>("Path");
            PackageDefinitionId = row.Get<PackageDefinitionId>("PackageDefinitionId");
        }

        public PackageId Id { get; private set; }

        public string Name { get; private set; }

        public string Path { get; private set; }

        public PackageDefinitionId PackageDefinitionId { get; private set; }

        /// <summary>
        /// Null when there is no such package.
        /// </summary>
        public static Package Open(PackageId id)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return connection.Query("select * from Packages where PackageId = @0", id).Select(row => new Package(row)).FirstOrDefault();
            }
        }

        /// <summary>
        /// The package's own run-as; null when it has none.
        /// </summary>
        public static RunAsMode? GetRunAs(PackageId id)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                return DbValue.FromDb<RunAsMode?>(connection.QueryString("select RunAs from Packages where PackageId = @0", id));
            }
        }
    }
}
