// Stand-in for TIBCO EMS's admin tool tibemsadmin.exe together with the EMS server that the tool
// talks to; neither can be had here. It reads the server's state from server.xml beside this exe
// and answers the script's commands with the tables that TibcoAdminDataParser reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace TibcoQueueMonitor.Stubs
{
    /// <summary>
    /// Called as <c>-server "tcp://HOST:PORT" -user "U" -password "P" -script FILE</c>.
    /// </summary>
    public static class TibEmsAdmin
    {
        #region Constants

        private const string StateFileName = "server.xml";
        private const int ErrorServerNotFound = 1;
        private const int ErrorInvalidLogin = 2;

        #endregion

        #region Methods

        public static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i]] = args[i + 1];
            }

            XmlDocument state = new XmlDocument();
            state.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StateFileName));
            XmlElement server = state.DocumentElement;
            string url = GetOption(options, "-server");

            if (url != server.GetAttribute("url"))
            {
                WriteLine(string.Format("Failed to connect to server {0}: server not found, error={1}", url, ErrorServerNotFound));
                return 1;
            }
            if (!Elements(server, "User").Any(u => u.GetAttribute("name") == GetOption(options, "-user") && u.GetAttribute("password") == GetOption(options, "-password")))
            {
                WriteLine(string.Format("Failed to connect to server {0}: invalid name or password, error={1}", url, ErrorInvalidLogin));
                return 1;
            }

            foreach (string command in File.ReadAllLines(GetOption(options, "-script")).Select(line => line.Trim()).Where(line => line.Length > 0))
            {
                WriteLine("Command: " + command);
                // Only these three show commands produce output here; any other line is echoed and
                // then skipped without an error, whereas tibemsadmin accepts many more commands,
                // such as creating or deleting queues.
                switch (command)
                {
                    case "show queues":
                        WriteQueues(server);
                        break;
                    case "show connections":
                        WriteConnections(server);
                        break;
                    case "show consumers":
                        WriteConsumers(server);
                        break;
                }
            }
            return 0;
        }

        private static void WriteQueues(XmlElement server)
        {
            List<string[]> rows = new List<string[]>();
            foreach (XmlElement queue in Elements(server, "Queue"))
            {
                string name = queue.GetAttribute("name");
                long bytes = long.Parse(queue.GetAttribute("pendingBytes"), CultureInfo.InvariantCulture);
                int receivers = Elements(server, "Consumer").Count(c => c.GetAttribute("queue") == name && c.GetAttribute("type") == "Q");
                string size = bytes < 1024 * 1024
                    ? (bytes / 1024.0).ToString("0.0", CultureInfo.InvariantCulture) + " Kb"
                    : (bytes / (1024.0 * 1024.0)).ToString("0.0", CultureInfo.InvariantCulture) + " MB";
                // The flags column is always nine dashes here, whereas tibemsadmin shows each
                // queue's own property flags in it.
                rows.Add(new string[] { name, "---------", receivers.ToString(CultureInfo.InvariantCulture), queue.GetAttribute("pendingMessages"), size });
            }
            WriteTable(new string[] { "Queue Name", "SNFGXIBCT", "Rcvrs", "Msgs", "Size" }, new bool[] { false, false, true, true, true }, rows);
        }

        private static void WriteConnections(XmlElement server)
        {
            List<string[]> rows = new List<string[]>();
            foreach (XmlElement conn in Elements(server, "Connection"))
            {
                // Only the first two flags come from the state file and the last two are always
                // dashes, whereas tibemsadmin sets every flag from the connection itself.
                string flags = (conn.GetAttribute("faultTolerant") == "true" ? "+" : "-") + (conn.GetAttribute("ssl") == "true" ? "+" : "-") + "--";
                TimeSpan uptime = TimeSpan.FromSeconds(long.Parse(conn.GetAttribute("uptime"), CultureInfo.InvariantCulture));
                rows.Add(new string[] { conn.GetAttribute("type"), conn.GetAttribute("id"), flags, conn.GetAttribute("host"), conn.GetAttribute("user"),
                    conn.GetAttribute("clientId"), conn.GetAttribute("sessions"), string.Format("{0}:{1:00}:{2:00}", (int)uptime.TotalHours, uptime.Minutes, uptime.Seconds) });
            }
            WriteTable(new string[] { "L", "ID", "FSXT", "Host", "User", "ClientID", "Sess", "Uptime" }, new bool[] { false, false, false, false, false, false, true, true }, rows);
        }

        /// <summary>
        /// A consumer shows the user and host of its connection. The host column closes the table,
        /// because the parser measures the queue column up to the next header.
        /// </summary>
        private static void WriteConsumers(XmlElement server)
        {
            List<string[]> rows = new List<string[]>();
            foreach (XmlElement consumer in Elements(server, "Consumer"))
            {
                XmlElement conn = Elements(server, "Connection").First(c => c.GetAttribute("id") == consumer.GetAttribute("connection"));
                rows.Add(new string[] { consumer.GetAttribute("id"), conn.GetAttribute("id"), conn.GetAttribute("user"), consumer.GetAttribute("type"), consumer.GetAttribute("queue"), conn.GetAttribute("host") });
            }
            WriteTable(new string[] { "Id", "Conn", "User", "T", "Queue", "Host" }, new bool[] { true, true, false, false, false, false }, rows);
        }

        /// <summary>
        /// Each column is as wide as its header or its widest value, and columns are two spaces apart.
        /// Headers and values are justified alike.
        /// </summary>
        private static void WriteTable(string[] headers, bool[] rightJustified, List<string[]> rows)
        {
            int[] widths = headers.Select((header, i) => rows.Select(row => row[i].Length).Concat(new int[] { header.Length }).Max()).ToArray();
            foreach (string[] line in new string[][] { headers }.Concat(rows))
            {
                WriteLine(string.Join("  ", line.Select((value, i) => rightJustified[i] ? value.PadLeft(widths[i]) : value.PadRight(widths[i]))));
            }
        }

        private static IEnumerable<XmlElement> Elements(XmlElement parent, string name)
        {
            return parent.ChildNodes.OfType<XmlElement>().Where(e => e.Name == name);
        }

        private static string GetOption(Dictionary<string, string> options, string name)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Every line ends with a newline alone, whatever the platform.
        /// </summary>
        private static void WriteLine(string line)
        {
            Console.Write(line + "\n");
        }

        #endregion
    }
}
