/*
 * Hosts the server as a Windows service: Start runs the ServiceBase loop, OnStart starts Server
 * and rethrows after logging so a failed start is reported, and OnStop stops it.
 */
using System;
using System.ServiceProcess;
using QuabeNix.Diagnostics;

namespace QuabeNix.ZALVOTODeploy
{
  sealed class Service : ServiceBase
  {
    protected override void OnStart(string[] args)
    {
      try {
        Server.Start();
      } catch (Exception error) {
        Log.Current.Error(error, "Error starting ZALVOTO Deploy Service");
        throw;
      }
    }

    protected override void OnStop()
    {
      Server.Stop();
    }

    public static void Start()
    {
      Run(new Service());
    }
  }
}
