/*
 * Tests for the ServiceThread base class using Probe, a subclass that counts Execute calls, can
 * veto or throw, and records when Stopping runs. Each test starts a probe, waits or sleeps, and
 * then stops all threads with ServiceThread.StopAll. A further test checks that running
 * UpdateSchema again on a ready database keeps existing rows.
 */
using System;
using System.Threading;
using QuabeNix.Data;
using QuabeNix.Service;
using Xunit;

namespace QuabeNix.ZALVOTODeploy.Tests
{
    public class FrameworkTests : TestSupport
    {
        [Fact]
        public void AThreadWhoseExecuteThrowsGoesOn()
        {
            // Execute throws on every run, so reaching two runs shows the loop survives the
            // exception; Stopped then shows StopAll still calls Stopping.
            var probe = new Probe(TimeSpan.FromMilliseconds(20)) { Throws = true };
            probe.StartThread();
            WaitFor(() => probe.Runs >= 2);
            ServiceThread.StopAll();
            Assert.True(probe.Stopped);
        }

        [Fact]
        public void CanExecuteFalseSkipsExecute()
        {
            var probe = new Probe(TimeSpan.FromMilliseconds(20)) { Allows = false };
            probe.StartThread();
            // 300 ms spans many 20 ms intervals, yet no run may happen while CanExecute returns
            // false.
            Thread.Sleep(300);
            ServiceThread.StopAll();
            Assert.Equal(0, probe.Runs);
        }

        [Fact]
        public void RunImmediatelyDoesNotWaitForTheInterval()
        {
            // With a one-hour interval, only RunImmediately can produce a run within the wait.
            var probe = new Probe(TimeSpan.FromHours(1));
            probe.StartThread();
            probe.Wake();
            WaitFor(() => probe.Runs == 1, 5);
            ServiceThread.StopAll();
        }

        [Fact]
        public void SchemaIsCreatedOnce()
        {
            Sql("insert into Settings (Name, Value) values ('Test', 'kept')");
            Assert.False(DatabaseManager.Current.IsNotReady);
            DatabaseManager.Current.UpdateSchema();
            Assert.Equal("kept", Value("select Value from Settings where Name = 'Test'"));
        }

        /// <summary>
        /// Test double whose Allows, Throws, Runs and Stopped properties expose each ServiceThread
        /// hook to the tests.
        /// </summary>
        private sealed class Probe : ServiceThread
        {
            public Probe(TimeSpan interval)
                : base(interval)
            {
                Allows = true;
            }

            public bool Allows { get; set; }

            public bool Throws { get; set; }

            public int Runs { get; private set; }

            public bool Stopped { get; private set; }

            public void Wake()
            {
                RunImmediately();
            }

            protected override bool CanExecute()
            {
                return Allows;
            }

            protected override void Execute()
            {
                Runs++;
                if (Throws)
                {
                    throw new InvalidOperationException("probe");
                }
            }

            protected override void Stopping()
            {
                Stopped = true;
            }
        }
    }
}
