/*
 * Runs auto-deploy approval on the package library server, but only under an enterprise license;
 * without one it clears the stored approval error instead. CanExecute allows a run once more than
 * a minute has passed since _lastExecute. Inserted or updated schedule packages, or the approval
 * error being cleared, reset that timestamp to MinValue so the next check passes at once.
 */
using System;
using System.ComponentModel;
using QuabeNix.License;
using QuabeNix.ZALVOTODeploy.Library;
using QuabeNix.Service;

namespace QuabeNix.ZALVOTODeploy
{
  internal class AutoDeployVersionApproval : ServiceThread
  {
    private DateTime _lastExecute = DateTime.MinValue;

    protected override bool CanExecute()
    {
      return _lastExecute.Elapsed() > TimeSpan.FromMinutes(1);
    }

    protected override void Execute()
    {
      if (!((AAProductLicense)ProductLicense.Current).IsEnterpriseMode) {
        LibrarySettings.Current.AutoDeployApprovalError = Error.Empty;
        return;
      }

      PackageLibraryServer.Current.AutoDeployApproval();
      if (LibrarySettings.Current.AutoDeployApprovalError.IsNotEmpty) {
        LibrarySettings.Current.ConsolePerformAutoDeployApproval = true;
      }
      // The timestamp is set only on the enterprise path, so the non-enterprise branch runs again
      // on every check.
      _lastExecute = DateTime.Now;
    }

    public AutoDeployVersionApproval() : base(TimeSpan.FromSeconds(1))
    {
      SchedulePackage.Inserted.Published += item => ShortcutStart();
      SchedulePackage.Updated.Published += item => ShortcutStart();
      LibrarySettings.Current.PropertyChanged.Published += ShortcutStart;
    }

    private void ShortcutStart(object sender, PropertyChangedEventArgs e)
    {
      if (e.HasProperty(LibrarySettings.AutoDeployApprovalErrorSetting.Property.Name)) {
        if (LibrarySettings.Current.AutoDeployApprovalError.IsEmpty) {
          ShortcutStart();
        }
      }
    }

    private void ShortcutStart()
    {
      _lastExecute = DateTime.MinValue;
    }
  }
}
