using System;
using QuabeNix.ZALVOTODeploy.Packages;

namespace QuabeNix.ZALVOTODeploy.Library
{
    public sealed class AutoDeployNoPackageException : Exception
    {
        public AutoDeployNoPackageException(PackageVersionId versionId) { throw new System.NotImplementedException("Package library and Auto Deploy: library updates, version approval, auto deploy schedules"); }
    }
}
