/*
 * Every two hours updates the package library from its server, and raises ConsolePerformUpdate
 * whenever the update leaves an error.
 */
namespace QuabeNix.ZALVOTODeploy
{
    using System;
    using QuabeNix.ZALVOTODeploy.Library;
    using QuabeNix.Service;

    internal class UpdatePackageLibrary : ServiceThread
    {
        public UpdatePackageLibrary( )
            : base(TimeSpan.FromHours(2))
        {}

        protected override void Execute( )
        {
            PackageLibraryServer.Current.Update();
            if(LibrarySettings.Current.UpdateError.IsNotEmpty )
            {
                LibrarySettings.Current.ConsolePerformUpdate=true;
            }
        }
    }
}
