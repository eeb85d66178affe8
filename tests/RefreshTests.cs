using System;
using System.IO;
using System.Threading;
using TibcoQueueMonitor.Entities;
using TibcoQueueMonitor.OfflineDataGenerator;
using TibcoQueueMonitor.TibcoAdminManagers;
using Xunit;

namespace TibcoQueueMonitor.Tests
{
    /// <summary>
    /// Refresh as MainWindow drives it: a manager for the profile's server, run through
    /// binaries/tibemsadmin.exe (the stand-in) with the program's script.
    /// </summary>
    public class RefreshTests : WorkingFolder
    {
        private void PlaceAdminTool()
        {
            string output = AppDomain.CurrentDomain.BaseDirectory;
            string binaries = Directory.CreateDirectory(Path.Combine(Folder, "binaries")).FullName;
            File.Copy(Path.Combine(output, "tibemsadmin.exe"), Path.Combine(binaries, "tibemsadmin.exe"));
            File.Copy(Path.Combine(output, "Data", "server.xml"), Path.Combine(binaries, "server.xml"));
            File.Copy(Path.Combine(output, "binaries", "show_queues.script"), Path.Combine(binaries, "show_queues.script"));
        }

        private static AdminDataEventArgs Refresh(TibcoAdminManager manager)
        {
            AdminDataEventArgs result = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                // The handler is attached before the start so that a retrieval that finishes at
                // once is not missed. It stores the result before Set, so the value is there when
                // WaitOne returns.
                manager.AdminDataRetrieved += (sender, e) => { result = e; done.Set(); };
                manager.StartRetrieveAdministrationData();
                // The wait is capped at one minute so that a retrieval that never reports fails
                // the test instead of hanging it.
                Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)));
            }
            return result;
        }

        [Fact]
        public void RefreshReturnsTheServersQueuesConnectionsAndConsumers()
        {
            PlaceAdminTool();

            AdminDataEventArgs e = Refresh(new TibcoAdminManager("localhost", "7222", "admin", "secret", new OfflineDataGeneratorManager()));

            Assert.Null(e.Exception);
            // A generator is supplied, yet a successful run still gives server data, not test
            // data.
            Assert.False(e.Data.IsTestData);
            // Keys are compared in sequence, so the parsed queues must keep the order of
            // server.xml.
            Assert.Equal(new[] { "orders", "audit" }, e.Data.Queues.Keys);
            Assert.Equal(1, e.Data.Queues["orders"].Receivers);
            Assert.Equal(12, e.Data.Queues["orders"].MessageCount);
            Assert.Equal(20f, e.Data.Queues["orders"].TotalMessageSizeKB);
            TibcoConnection connection = e.Data.Connections["101"];
            Assert.Equal("app01", connection.Host);
            Assert.Equal("Java", connection.ClientType);
            Assert.Equal(TimeSpan.FromSeconds(3725), connection.Uptime);
            Assert.Equal(new[] { "7", "8" }, e.Data.Consumers.Keys);
            Assert.All(e.Data.Consumers.Values, c => Assert.Equal("101", c.ConnectionID));
            Assert.Equal("audit", e.Data.Consumers["8"].Queue);
        }

        [Fact]
        public void FailuresReachTheEventAsExceptions()
        {
            // No binaries folder exists yet, so the tool cannot be found.
            AdminDataEventArgs e = Refresh(new TibcoAdminManager("localhost", "7222", "admin", "secret"));
            Assert.Null(e.Data);
            Assert.IsType<TibcoAdminFileNotFoundException>(e.Exception);

            PlaceAdminTool();
            e = Refresh(new TibcoAdminManager("localhost", "7222", "admin", "wrong"));
            Assert.Null(e.Data);
            Assert.Equal(2, Assert.IsType<TibcoAdminConnectionException>(e.Exception).ErrorNumber);
        }

        [Fact]
        public void WrongPasswordInDebugModeGivesOfflineTestData()
        {
            PlaceAdminTool();
            TibcoAdminManager manager = new TibcoAdminManager("localhost", "7222", "admin", "wrong", new OfflineDataGeneratorManager());
            // With this flag set, the failed login gives the generator's data instead of an
            // exception.
            manager.ReturnTestData = true;

            AdminDataEventArgs e = Refresh(manager);

            Assert.Null(e.Exception);
            Assert.True(e.Data.IsTestData);
        }
    }
}
