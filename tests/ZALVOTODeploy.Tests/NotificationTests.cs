/*
 * Tests DeploymentNotify's report mails against a minimal SMTP sink on a loopback TCP port. The
 * constructor starts the listener and its background thread, points the mail host and sender
 * settings at it, and adds one package definition and one report definition. Notify creates a
 * deployment with the given computers, queues it as a RunningDeployment, runs one pass and tells
 * whether a mail arrived. Report decodes the report attached to that mail. The sink thread and the
 * tests share _mails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using QuabeNix.License;
using QuabeNix.Net;
using QuabeNix.ZALVOTODeploy.Packages;
using Xunit;

namespace QuabeNix.ZALVOTODeploy.Tests
{
    public class NotificationTests : TestSupport
    {
        private readonly TcpListener _sink = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Filled by the sink thread with each received message body, lines joined by "\n". Notify
        /// clears it first.
        /// </summary>
        private readonly List<string> _mails = new List<string>();

        public NotificationTests()
        {
            License(AALicenseMode.Pro);
            _sink.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            WriteSetting(MailServerSettings.HostSetting, "127.0.0.1:" + ((IPEndPoint) _sink.LocalEndpoint).Port);
            WriteSetting(MailServerSettings.SenderSetting, "s@x.org");
            Sql("insert into PackageDefinitions default values");
            // The body uses the variable once in mixed case and once in lower case. The first test
            // shows both are filled in and the literal <b> is kept.
            Sql("insert into DetailReportDefinitions (Recipients, CcRecipients, Subject, EmailBody, FileFormat) values ('a@x.org, b@x.org', 'c@x.org', 'Done', 'Status $(RunningDeployment:Status) $(runningdeployment:successrate) <b>', 'Csv')");
        }

        [Fact]
        public void AFinishedDeploymentMailsItsReport()
        {
            // One computer succeeds and one fails, which gives "Partially Failed" and "50%" in the
            // body.
            Assert.True(Notify("a", "b!"));
            Assert.Matches("From: s@x.org\nTo: a@x.org, b@x.org\nCc: c@x.org\nSubject: Done\n(.*\n)*.*html.*\n.*\n\nStatus Partially Failed 50% <b>\n", _mails[0]);
            Assert.Matches("\"a\".*\n.*\"b\"", Report());
        }

        [Fact]
        public void NoMailWithoutRecipientsComputersChangeModeOrHost()
        {
            Sql("update DetailReportDefinitions set Recipients = null, CcRecipients = ''");
            // No To or Cc recipients means no mail.
            Assert.False(Notify("a"));
            Sql("update DetailReportDefinitions set BccRecipients = 'd@x.org', ComputerFilter = 'Successful'");
            // A Bcc recipient alone is not enough here. The filter keeps only successful
            // computers, and the only computer failed.
            Assert.False(Notify("a!"));
            // Moves all earlier deployments to package 2, so package 1 has no earlier result to
            // compare against when SendOnlyOnChange is set.
            Sql("update Deployments set PackageId = 2");
            Sql("update DetailReportDefinitions set ComputerFilter = 'Failed', ComputerSort = 'Elapsed', ComputerSortAscending = 0, SendOnlyOnChange = 1, DoNotSendForRetryQueue = 1");
            // Computer n ran n minutes. The failed ones, a (0 min) and c (2 min), are sorted by
            // elapsed time, descending, which puts c first.
            Assert.True(Notify("a!", "b", "c!"));
            Assert.Matches("\"c\".*\n.*\"a\".*\n$", Report());
            // Same failures as before, with "A" differing from "a" only in case, so
            // SendOnlyOnChange sends nothing.
            Assert.False(Notify("A!", "b", "c!"));
            Assert.True(Notify("a", "b", "c!"));
            // Marks every deployment as a retry after each insert, so DoNotSendForRetryQueue
            // blocks the mail.
            Sql("create trigger Retry after insert on Deployments begin update Deployments set IsRetryDeployment = 1; end");
            Assert.False(Notify("a!", "b", "c!"));
            WriteSetting(MailServerSettings.SendDeploymentNotificationModeSetting, SendDeploymentNotificationMode.DoNotSend);
            Assert.False(Notify("d!"));
            WriteSetting(MailServerSettings.SendDeploymentNotificationModeSetting, SendDeploymentNotificationMode.Always);
            WriteSetting(MailServerSettings.HostSetting, null);
            Assert.False(Notify("d!"));
        }

        [Fact]
        public void FreeModeSendsNoMail()
        {
            License(AALicenseMode.Free);
            Assert.False(Notify("a"));
        }

        /// <summary>
        /// DeploymentNotify's pass on a new deployment; true when it mails. "x!" failed (its row is
        /// Finished, so RunningDeployment fails it too); computer n ran n minutes.
        /// </summary>
        private bool Notify(params string[] computers)
        {
            _mails.Clear();
            var now = DateTime.Now;
            Sql("insert into Deployments (PackageId, PackageDefinitionId, SendNotify) values (1, 1, 1)");
            var id = Deployment.GetIdsByStatus(DeploymentStatus.Pending).Last();
            for (var n = 0; n < computers.Length; n++)
            {
                var failed = computers[n].EndsWith("!");
                // Failed computers are Finished with an error and the others are Ready. Ended is
                // Started plus n minutes.
                Sql("insert into DeploymentComputers (DeploymentId, Name, Stage, Error, Started, Ended) values (@0, @1, @2, @3, @4, @5)", id, computers[n].TrimEnd('!'), failed ? "Finished" : "Ready", failed ? "Failed" : null, now, now.AddMinutes(n));
            }
            DeploymentNotify.Add(new RunningDeployment(Deployment.Open(id), PackageDefinition.Open(1.AsRowId<PackageDefinitionId>())));
            Pass(Create<DeploymentNotify>());
            return _mails.Count > 0;
        }

        private string Report()
        {
            // Splits the first mail at blank lines and decodes the fifth block from base64 as
            // UTF-8 text.
            return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(_mails[0].Split(new[] { "\n\n" }, StringSplitOptions.None)[4]));
        }

        /// <summary>
        /// Minimal SMTP responder: greets with 220, answers every command with 250 and answers DATA
        /// with 354. It collects lines up to a lone "." as one mail. A session ends on QUIT or when
        /// the client closes.
        /// </summary>
        private void Serve()
        {
            while (true)
            {
                using (var stream = _sink.AcceptTcpClient().GetStream())
                {
                    var reader = new StreamReader(stream);
                    var writer = new StreamWriter(stream) { AutoFlush = true };
                    writer.Write("220 x\r\n");
                    for (var line = reader.ReadLine(); line != null && line != "QUIT"; line = reader.ReadLine())
                    {
                        if (line == "DATA")
                        {
                            writer.Write("354 x\r\n");
                            var mail = string.Empty;
                            while ((line = reader.ReadLine()) != ".")
                            {
                                mail += line + "\n";
                            }
                            _mails.Add(mail);
                        }
                        writer.Write("250 x\r\n");
                    }
                }
            }
        }
    }
}
