/*
 * Builds and emails deployment detail report notifications. SendNotification first asks
 * CanSendNotification, which weighs the license mode, whether any recipients exist, the global
 * mail-server mode and, when the definition requests it, a comparison with other deployments of
 * the same package. It then loads the mail settings into the static MailSender and filters and
 * sorts the computers. Next it substitutes $(name) variables into the HTML body, exports the
 * report to a temp file as an attachment and sends the mail. Export and send failures are logged
 * as warnings rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using QuabeNix.Authentication;
using QuabeNix.Diagnostics;
using QuabeNix.License;
using QuabeNix.Net;
using QuabeNix.Output;
using QuabeNix.ZALVOTODeploy.Reports;
using QuabeNix.Preferences;
using QuabeNix.Reports.DevEx;

namespace QuabeNix.ZALVOTODeploy
{
  internal static class Notification
  {
    /// <summary>
    /// Cheap checks come first: free license, all three recipient lists empty, then the global
    /// mode. Only after those does it reopen the deployment and query the package's other
    /// deployments.
    /// </summary>
    internal static bool CanSendNotification([NotNull]RunningDeployment runningDeployment, [NotNull] DeploymentDetailReportNotificationDefinition definition)
    {
      if (((AAProductLicense)ProductLicense.Current).IsFreeMode) {
        return false;
      }

      // do not send notifications if there are no recipients
      if (definition.Recipients.IsEmpty() && definition.CcRecipients.IsEmpty() && definition.BccRecipients.IsEmpty()) {
        return false;
      }

      // Modes other than DoNotSend and Always fall through to the definition's own
      // SendOnlyOnChange rule.
      switch (MailServerSettings.Current.SendDeploymentNotificationMode) {
        case SendDeploymentNotificationMode.DoNotSend:
          return false;

        case SendDeploymentNotificationMode.Always:
          return true;
      }

      if (!definition.SendOnlyOnChange) {
        return true;
      }
      
      // The deployment is reopened by id to read its package id and retry flag; with no stored
      // record or no package there is nothing to compare against, so nothing is sent.
      var deployment = Deployment.Open(runningDeployment.Deployment.Id);
      if (deployment == null || deployment.PackageId == null) {
        return false;
      }

      if (deployment.IsRetryDeployment && definition.DoNotSendForRetryQueue) {
        return false;
      }

      // get a list of all other deployments for the same package that aren't this one
      bool sendExists = false;
      // The query is deferred, so Any and every ForEach below re-run the filter and sort.
      var deployments =
          Deployment.OpenAllForPackage(deployment.PackageId)
            .Where(item => item != null && item.Id != deployment.Id)
            .OrderBy(item => Assert.NotNull(item).Created);

      // check to see if there are no other deployments; if not, we need to send (this is the first one executing)
      if (!deployments.Any()) {
        sendExists = true;
      } else {
        // Each computer here is matched by name, ignoring case, against the computers of every
        // other deployment. For example, PC1 failing now but succeeding in another deployment sets
        // sendExists. A computer found in no other deployment also sets it, and the loop stops at
        // the first computer that does.
        foreach (var thisComputer in deployment.OpenComputers().ToList()) {
          bool anyPreviousDeployments = false;
          deployments.ForEach(item => item.OpenComputers().Where(previous => previous.Name.EqualsIgnoreCase(thisComputer.Name)).ForEach(previous => {
            anyPreviousDeployments = true;
            if (previous.IsFailed != thisComputer.IsFailed) {
              sendExists = true;
            }
          }));

          // a computer that wasn't in any previous deployment of the package - send an email.
          if (!anyPreviousDeployments) {
            sendExists = true;
          }

          if (sendExists) {
            break;
          }
        }
      }
      return sendExists;
    }

    [NotNull]
    private static string EncodeHtml([NotNull] string value)
    {
      // Ampersands are replaced first so the entities added by the later replacements are not
      // escaped a second time.
      return value.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
    }


    /// <summary>
    /// Writes the report in the definition's format to a unique file under the temp
    /// DeploymentReports folder, creating the folder first. An unhandled format is logged and
    /// returns an empty string instead of a path.
    /// </summary>
    private static string Export(DevExpress.XtraReports.UI.XtraReport report, string reportName, DeploymentDetailReportNotificationDefinition definition)
    {
      var filename = GetUniqueFileName(GetSafeFileName(reportName, definition.FileFormat));
      FileSystem.CreateFullPath(new FileInfo(filename).DirectoryName.AsString());

      switch (definition.FileFormat) {
        case OutputFileFormat.Csv:
          report.ExportToCsv(filename);
          break;

        case OutputFileFormat.Html:
          report.ExportToHtml(filename);
          break;

        case OutputFileFormat.Image:
          report.ExportToImage(filename);
          break;

        case OutputFileFormat.Mht:
          report.ExportToMht(filename);
          break;

        case OutputFileFormat.Pdf:
          report.ExportToPdf(filename);
          break;

        case OutputFileFormat.Rtf:
          report.ExportToRtf(filename);
          break;

        case OutputFileFormat.Text:
          report.ExportToText(filename);
          break;

        case OutputFileFormat.Xls:
          report.ExportToXls(filename);
          break;

        case OutputFileFormat.Xlsx:
          report.ExportToXlsx(filename);
          break;

        default:
          Log.Current.Debug("File format {0} not defined for export.".FormatWith(definition.FileFormat));
          return string.Empty;
      }

      return filename;
    }

    /// <summary>
    /// Each stored computer is wrapped in a view model, and only successful or only unsuccessful
    /// ones are kept when the filter is not All. With no definition or sort None, the order is by
    /// lower-cased name; a chosen sort replaces that ordering rather than adding to it.
    /// </summary>
    [NotNull]
    private static IEnumerable<DeploymentComputerViewModel> GetComputers(DeploymentDetailReportNotificationDefinition deploymentReport, DeploymentViewModel deploymentViewModel)
    {
      var computers = deploymentViewModel.Model.OpenComputers().Select(item => new DeploymentComputerViewModel(deploymentViewModel, item)).ToList();
      
      if (deploymentReport != null && deploymentReport.ComputerFilter != DeploymentDetailReportComputerFilter.All) {
        var getSuccessful = deploymentReport.ComputerFilter == DeploymentDetailReportComputerFilter.Successful;
        computers = computers.Where(item => item.IsSuccessful == getSuccessful).ToList();
      }

      var sortedComputers = computers.OrderBy(item => item.Name.ToLower());
      if (deploymentReport != null && deploymentReport.ComputerSort != DeploymentDetailReportComputerSort.None) {
        switch (deploymentReport.ComputerSort) {
          case DeploymentDetailReportComputerSort.Started:
            if (deploymentReport.ComputerSortAscending) {
              sortedComputers = computers.OrderBy(item => item.Started);
            } else {
              sortedComputers = computers.OrderByDescending(item => item.Started);
            }
            break;

          case DeploymentDetailReportComputerSort.Ended:
            if (deploymentReport.ComputerSortAscending) {
              sortedComputers = computers.OrderBy(item => item.Ended);
            } else {
              sortedComputers = computers.OrderByDescending(item => item.Ended);
            }
            break;

          case DeploymentDetailReportComputerSort.Elapsed:
            if (deploymentReport.ComputerSortAscending) {
              sortedComputers = computers.OrderBy(item => (item.Ended - item.Started));
            } else {
              sortedComputers = computers.OrderByDescending(item => (item.Ended - item.Started));
            }
            break;
        }
      }
      // IsFailed only breaks ties between computers equal on the main key, with false sorting
      // before true.
      sortedComputers = sortedComputers.ThenBy(item => item.IsFailed);
      return sortedComputers;
    }

    /// <summary>
    /// Null entries count toward the total but never as failed; three computers with one failed
    /// give Partially Failed, and three of three give Failed.
    /// </summary>
    private static string GetDeploymentStatus([NotNull] RunningDeployment deployment)
    {
      var failedComputers = deployment.Computers.Count(item => item != null && item.IsFailed);
      var totalComputers = deployment.Computers.Count();
      if (totalComputers == 0) {
        return "(no computers)";
      }

      if (failedComputers == totalComputers) {
        return "Failed";
      }

      if (failedComputers >= 1) {
        return "Partially Failed";
      }

      return "Successful";
    }

    /// <summary>
    /// Builds temp\DeploymentReports\&lt;random folder&gt;\&lt;report name&gt;
    /// &lt;timestamp&gt;.&lt;extension&gt;, so each export gets its own folder.
    /// </summary>
    private static string GetSafeFileName(string reportName, OutputFileFormat outputFormat)
    {
      // get a random path
      var randomPath = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
      // A GUID's 16 bytes encode to 24 Base64 characters ending in two padding characters. Those
      // are cut and any slash or plus removed, so the text can serve as a folder name.
      randomPath = randomPath.Length > 2 ? randomPath.Substring(0, randomPath.Length - 2).Replace("/", "").Replace("+", "") : randomPath;
      var outputFilename = "{0}\\DeploymentReports\\{1}\\{2} {3}.{4}".FormatWith(TempPath.Current.GetTempPath, randomPath, reportName, DateTime.Now.ToString("yyyy-MM-dd_hhmm"), outputFormat.GetDisplayShort());
      var driveletter = FileSystem.GetDriveLetter(outputFilename);
      if (driveletter.IsEmpty()) {
        return FileSystem.MakeSafeFileName(outputFilename, false);
      }
      // The text after the drive letter and the character following it is made safe on its own,
      // then rejoined behind the letter with a colon.
      return "{0}:{1}".FormatWith(driveletter, FileSystem.MakeSafeFileName(outputFilename.Substring((driveletter.Length + 1)), false));
    }

    private static string GetSuccessRate([NotNull] RunningDeployment deployment)
    {
      var successfulComputers = deployment.Computers.Count(item => item != null && !item.IsFailed);
      var totalComputers = deployment.Computers.Count();
      if (totalComputers != 0) {
        // Integer division truncates, so 2 of 3 successful gives 200 / 3 = 66%. Null entries count
        // only in the total.
        return "{0}%".FormatWith(successfulComputers * 100 / totalComputers);
      }
      return "n/a";
    }

    /// <summary>
    /// Returns the name unchanged if no such file exists. Otherwise it appends a number in
    /// parentheses and counts up until the name is free: with a.pdf taken it tries a (1).pdf, then
    /// a (2).pdf. If the name already holds a parenthesised number, counting starts from that
    /// number and the text from the parenthesis on is dropped; a failed parse leaves number at 0.
    /// </summary>
    private static string GetUniqueFileName(string originalFilename)
    {
      if (!File.Exists(originalFilename)) {
        return originalFilename;
      }

      var directory = Path.GetDirectoryName(originalFilename);
      var basefilename = Path.GetFileNameWithoutExtension(originalFilename).AsString();
      var extension = Path.GetExtension(originalFilename);
      int number = 1;

      if (basefilename.Contains("(") && basefilename.Contains(")")) {
        var openParen = basefilename.IndexOf('(');
        var closedParen = basefilename.IndexOf(')', openParen);
        if (closedParen > openParen) {
          if (int.TryParse(basefilename.Substring(openParen + 1, closedParen - openParen - 1), out number)) {
            basefilename = basefilename.Left(openParen);
          }
        }
      }

      // The directory and extension placeholders are added only when present, while FormatWith
      // always receives all four values.
      var sbFormatString = new StringBuilder();
      if (!directory.IsEmpty()) {
        sbFormatString.Append("{0}\\");
      }
      sbFormatString.Append("{1} ({2})");
      if (!extension.IsEmpty()) {
        sbFormatString.Append("{3}");
      }

      var newFilename = sbFormatString.ToString().FormatWith(directory, basefilename, number, extension);
      while (File.Exists(newFilename)) {
        number++;
        newFilename = sbFormatString.ToString().FormatWith(directory, basefilename, number, extension);
      }
      return newFilename;
    }
    
    /// <summary>
    /// Every $(name) occurrence is replaced, ignoring case, with the HTML-encoded value;
    /// Regex.Escape makes the dollar sign and parentheses match literally.
    /// </summary>
    [NotNull]
    private static string ReplaceVariable([NotNull] string message, string name, object value)
    {
      var regex = Regex.Escape("$({0})".FormatWith(name));
      return Regex.Replace(message, regex, EncodeHtml(value.AsString()), RegexOptions.IgnoreCase);
    }

    public static void SendNotification([NotNull] RunningDeployment deployment)
    {
      var deploymentReport = QuabeNix.Reports.DetailReportDefinition.Open(deployment.Deployment.SendNotify) as DeploymentDetailReportNotificationDefinition;
      if (deploymentReport == null || !CanSendNotification(deployment, deploymentReport)) {
        return;
      }

      // MailSender is static, so each call reloads these from the current mail server settings
      // before sending.
      MailSender.Host = MailServerSettings.Current.Host;
      MailSender.EnableSSL = MailServerSettings.Current.EnableSSL;
      MailSender.UserName = MailServerSettings.Current.User;
      MailSender.Password = MailServerSettings.Current.Password;

      if (MailSender.Host.IsEmpty()) {
        // no host, don't bother trying
        return;
      }

      var reportViewModel = new DeploymentViewModel(deployment.Deployment, null);

      /*--------------- Computer filter ----------------*/
      var computers = GetComputers(deploymentReport, reportViewModel).ToList();

      // A filter that leaves no computers means no mail is sent at all.
      if (!computers.Any()) {
        return;
      }

      /*-------- Replace Variables in Message --------*/
      var message = deploymentReport.EmailBody;
      message = ReplaceVariable(message, "runningdeployment:status", GetDeploymentStatus(deployment));
      message = ReplaceVariable(message, "runningdeployment:packagepath", deployment.Deployment.PackagePath);
      // An empty deployment user name is shown as "(default) " followed by the default
      // credentials' user name.
      message = ReplaceVariable(message, "runningdeployment:username", deployment.Deployment.UserName.IfEmpty("(default) " + Credentials.OpenDefault().UserName));
      message = ReplaceVariable(message, "runningdeployment:successrate", GetSuccessRate(deployment));
      message = ReplaceVariable(message, "runningdeployment:successcount", deployment.Computers.Count(item => item != null && !item.IsFailed));
      message = ReplaceVariable(message, "runningdeployment:computercount", deployment.Computers.Count());
      message = ReplaceVariable(message, "runningdeployment:startdatetime", deployment.StartTime);
      // The finish time is the moment of sending, and elapsed runs from start to now with
      // milliseconds stripped.
      message = ReplaceVariable(message, "runningdeployment:finishdatetime", DateTime.Now);
      message = ReplaceVariable(message, "runningdeployment:elapsed", deployment.StartTime.Elapsed().StripMilliseconds());

      /*-------- Send Enhanced Data Email --------*/

      // add the attachments - the deployment detail report is exported and attached.
      var attachments = new List<Attachment>();

      // An export or attachment failure is only logged, so the mail still goes out, possibly
      // without its report.
      try {
        AAXRColors.IsInColor = PrintingSettings.Current.IsInColor;
        using (var report = new DeploymentsXtraReport(new[] { reportViewModel })) {
          report.Margins = OutputManager.Current.Margins;
          report.UseDefinition(new DeploymentDetailReportNotificationDefinitionViewModel(deploymentReport));
          var exportFilename = Export(report, deployment.Deployment.PackageName, deploymentReport);
          attachments.Add(new Attachment(exportFilename));
        }
      } catch (Exception ex) {
        Log.Current.Warning(ex);
      }

      try {
        var fromAddress = MailServerSettings.Current.Sender;
        // Each recipient list is split on commas and empty entries are dropped, so "one,,two"
        // yields two recipients.
        MailSender.SendHtml(fromAddress, deploymentReport.Recipients.Split(new[] { ',' }).Where(item => item.IsNotEmpty()).ToArray(), deploymentReport.CcRecipients.Split(new[] { ',' }).Where(item => item.IsNotEmpty()).ToArray(), deploymentReport.BccRecipients.Split(new[] { ',' }).Where(item => item.IsNotEmpty()).ToArray(), deploymentReport.Subject, message, attachments);
      } catch(Exception error) {
        Log.Current.Warning(error);
      }

      // The substituted body is logged at debug level whether or not sending succeeded.
      Log.Current.Debug(message);
    }
  }
}
