using System;
using System.Globalization;
using System.IO;
using System.Text;
using TibcoQueueMonitor.Entities;
using TibcoQueueMonitor.TibcoAdminManagers;
using Xunit;

namespace TibcoQueueMonitor.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// Parses on a machine whose culture writes "1.234,5": the tool's numbers keep their dot.
        /// </summary>
        private static TibcoAdministrationData Parse(string output)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (StreamReader reader = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(output))))
                {
                    return TibcoAdminDataParser.ParseStream(reader);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ParserRules()
        {
            TibcoAdministrationData data = Parse(
                "Command: show queues\n" +
                "Queue Name  SNFGXIBCT  Rcvrs  Msgs     Size\n" +
                "big         ---------      0     3   2.0 MB\n" +
                "Command: show connections\n" +
                "L  ID  FSXT  Host  User  ClientID  Sess  Uptime\n" +
                "J  1   +---  h     u                 1  1:02:03\n" +
                "C  2   -+--  h     u                 1     12.5\n" +
                "#  3   -/--  h     u                 1  1:02:03\n" +
                "X  4   ----  h     u                 1  1:02:03\n" +
                "Command: show consumers\n" +
                "Id  Conn  User  T  Queue  Host\n" +
                " 7     1  u     Q  big    h   \n" +
                "--  ----  ----  -  -----  ----\n");

            // MB sizes are converted to KB.
            Assert.Equal(2048f, data.Queues["big"].TotalMessageSizeKB);

            // Fault tolerance is the first flag, SSL the second, shown as + or /.
            Assert.True(data.Connections["1"].FaultTolerant);
            Assert.False(data.Connections["1"].SSLEnabled);
            Assert.False(data.Connections["2"].FaultTolerant);
            Assert.True(data.Connections["2"].SSLEnabled);
            Assert.True(data.Connections["3"].SSLEnabled);
            Assert.False(data.Connections["4"].SSLEnabled);

            // Client type letters.
            Assert.Equal("Java", data.Connections["1"].ClientType);
            Assert.Equal("C", data.Connections["2"].ClientType);
            Assert.Equal(".NET", data.Connections["3"].ClientType);
            Assert.Equal("Unknown", data.Connections["4"].ClientType);

            // Uptime as H:MM:SS or as seconds.
            Assert.Equal(new TimeSpan(1, 2, 3), data.Connections["1"].Uptime);
            Assert.Equal(TimeSpan.FromSeconds(12.5), data.Connections["2"].Uptime);

            // A consumer row whose Id is not a number is dropped.
            Assert.Equal(new[] { "7" }, data.Consumers.Keys);
            Assert.True(data.Consumers["7"].Active);

            // An error line before any section throws with its number.
            Assert.Equal(53, Assert.Throws<TibcoAdminConnectionException>(() => Parse("Failed to connect: error=53\n")).ErrorNumber);
        }
    }
}
