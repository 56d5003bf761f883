/*
 * Tests the shared helper classes directly: exception chains, timed locking, enum parsing,
 * periodic timing, local network lookups, the Windows service monitor and SQL Server probes. The
 * lock and monitor tests coordinate threads through ManualResetEventSlim and SpinWait. The network
 * and SQL tests depend on the machine they run on.
 */
using System;
using System.Diagnostics;
using System.Threading;
using MitaRel.Common.Helpers;
using MitaRel.Common.Helpers.Monitoring;
using MitaRel.Common.Helpers.SqlServer;
using Xunit;

namespace BelsaNex.Tests.MitaRel
{
    public class HelperTests
    {
        /// <summary>
        /// Stands in for the diagnostics sink so a test can read the last message passed in. Every
        /// Log and HandleException overload only overwrites Message, and ShouldLog accepts every
        /// severity.
        /// </summary>
        class RecordingDiagnostics : ITsDiagnostics
        {
            /// <summary>
            /// Only the three-argument WrapAndHandleException sets this, and the four-argument
            /// overload forwards to it, so a waiting test wakes only on wrapped errors.
            /// </summary>
            public readonly ManualResetEventSlim Handled = new ManualResetEventSlim();
            public string Message;

            public void Log(TraceEventType sevirity, string message) { Message = message; }
            public void Log(TraceEventType sevirity, string message, string logCategory) { Message = message; }
            public bool ShouldLog(TraceEventType sevirity) { return true; }
            public void HandleException(object sender, Exception e) { Message = e.Message; }
            public void HandleException(object sender, Exception e, string exceptionPolicy) { Message = e.Message; }
            public void WrapAndHandleException(object sender, string newExceptionMessage, Exception innerException, string exceptionPolicy)
            {
                WrapAndHandleException(sender, newExceptionMessage, innerException);
            }
            public void WrapAndHandleException(object sender, string newExceptionMessage, Exception innerException)
            {
                Message = newExceptionMessage;
                Handled.Set();
            }
        }

        enum Color { Red = 1, Green = 2 }

        [Fact]
        public void ExceptionMessagesJoinOuterToInner()
        {
            var ex = new Exception("outer", new Exception("middle", new InvalidOperationException("inner")));

            // Messages are joined with "->" from the outermost exception inward, and the innermost
            // message is the one at the end of the InnerException chain.
            Assert.Equal("outer->middle->inner", TsExceptionHelpers.GetExceptionMessages(ex));
            Assert.Equal("inner", TsExceptionHelpers.GetMostInnerExceptionMessage(ex));
            // The whole chain is searched, so the InvalidOperationException two levels down
            // counts, while no ArgumentException appears anywhere in it.
            Assert.True(TsExceptionHelpers.ContainsInnerExceptionOf<InvalidOperationException>(ex));
            Assert.False(TsExceptionHelpers.ContainsInnerExceptionOf<ArgumentException>(ex));
        }

        [Fact]
        public void LockHelperTimesOutWhileAnotherThreadHoldsTheLock()
        {
            object locker = new object();
            using (var held = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                // The holder takes the lock, signals held and then blocks on release, so the lock
                // stays taken for as long as the test needs it.
                var holder = new Thread(() => { lock (locker) { held.Set(); release.Wait(); } });
                holder.Start();
                // Waiting for held makes sure the lock is already taken before the timed attempt;
                // otherwise the attempt could win the race and not time out.
                held.Wait();

                var ex = Assert.Throws<TsTimedOutException>(() => TsLockHelpers.AcquireLock_DoAction(locker, "db", 50, () => { }));
                Assert.Equal("Failed to acquire db lock in 50 milliseconds", ex.Message);

                release.Set();
                // Releasing and joining frees the lock, so the overload without a lock name then
                // gets it at once and runs its action.
                holder.Join();
            }

            bool ran = false;
            TsLockHelpers.AcquireLock_DoAction(locker, 50, () => ran = true);
            Assert.True(ran);
        }

        [Fact]
        public void EnumParsingAcceptsOnlyDeclaredValues()
        {
            Color color;
            Assert.True(TsParsingHelpers.TryParseEnum(2, out color));
            Assert.Equal(Color.Green, color);
            // 3 is a valid Int32 but not a declared member of Color, so TryParseEnum returns false
            // and ParseEnum throws.
            Assert.False(TsParsingHelpers.TryParseEnum(3, out color));
            Assert.Throws<ArgumentException>(() => TsParsingHelpers.ParseEnum<Color>(3));
        }

        [Fact]
        public void PeriodicOperationRunsOncePerInterval()
        {
            TsStopwatch stopwatch = null;
            int runs = 0;

            // A null stopwatch makes the first call create it and run the action. The second call
            // comes well inside 200 ms and leaves runs at 1.
            TsTimingHelpers.ConditionalPeriodicOperation_UpdateStopWatch(ref stopwatch, 200, () => runs++);
            TsTimingHelpers.ConditionalPeriodicOperation_UpdateStopWatch(ref stopwatch, 200, () => runs++);
            Assert.Equal(1, runs);
            Assert.NotNull(stopwatch);

            Thread.Sleep(250);
            TsTimingHelpers.ConditionalPeriodicOperation_UpdateStopWatch(ref stopwatch, 200, () => runs++);
            Assert.Equal(2, runs);
            // After 250 ms the interval has passed, so the action runs again and the stopwatch is
            // restarted, which brings its elapsed time back under 200.
            Assert.True(stopwatch.ElapsedMilliseconds < 200);
        }

        [Fact]
        public void NetworkHelpersFindTheLocalHost()
        {
            Assert.NotNull(TsNetworkHelpers.GetLocalIP());
            Assert.Matches("^[0-9A-F]{12}$", TsNetworkHelpers.GetFirstLocalMAC());
        }

        [Fact]
        public void ServiceMonitorLoopStopsWhenRefreshFails()
        {
            var diagnostics = new RecordingDiagnostics();
            var monitor = new TsWinServiceMonitor(diagnostics) { MonitoringInterval_MilliSec = 50 };
            // There is no Windows service manager here, so Init fails after making its controller.
            Assert.ThrowsAny<Exception>(() => monitor.Init("BelsaNexTestService", "."));

            string changed = null;
            monitor.PropertyChanged += (s, e) => changed = e.PropertyName;
            // Turning Monitoring on starts the refresh loop. The test expects the failing refresh
            // to be wrapped and reported, and then the loop to switch Monitoring off and raise
            // PropertyChanged for it.
            monitor.Monitoring = true;

            Assert.True(diagnostics.Handled.Wait(5000));
            Assert.Equal("Error while refreshing windows service", diagnostics.Message);
            SpinWait.SpinUntil(() => !monitor.Monitoring, 5000);
            Assert.False(monitor.Monitoring);
            Assert.Equal("Monitoring", changed);
        }

        [Fact]
        public void SqlHelpersReportAClosedServer()
        {
            // Nothing is expected to answer at this address, and the short Connect Timeout keeps
            // the failure quick.
            const string connStr = "Data Source=127.0.0.1,1;Initial Catalog=master;User ID=sa;Password=x;Connect Timeout=3";
            int majorVersion;
            bool isAdmin;
            Exception exception;

            Assert.False(TsSqlHelpers.GetServerMajorVersion(connStr, out majorVersion, out exception));
            Assert.NotNull(exception);
            // On failure both helpers return false with the exception set, and they leave their
            // out values at zero and false.
            Assert.Equal(0, majorVersion);

            Assert.False(TsSqlHelpers.TestConnection(connStr, out isAdmin, out exception));
            Assert.NotNull(exception);
            Assert.False(isAdmin);
        }
    }
}
