/*
 * Exception whose message names the package version that has no auto deploy package. The name is
 * looked up in the database while the exception is constructed.
 */
using System;
using QuabeNix.Data;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy.Library
{
    public sealed class AutoDeployNoPackageException : Exception
    {
        public AutoDeployNoPackageException(PackageVersionId versionId)
            : base("No auto deploy package for {0}".FormatWith(GetName(versionId)))
        {
        }

        private static string GetName(PackageVersionId versionId)
        {
            using (var connection = DatabaseManager.Current.Connect())
            {
                // SQLite's || joins name and version, so Foo and 2.1 give No auto deploy package
                // for Foo 2.1. When no row matches, the message says an unapproved version.
                return connection.QueryString("select Name || ' ' || Version from PackageVersions where PackageVersionId = @0", versionId) ?? "an unapproved version";
            }
        }
    }
}
