/*
 * Reads the application's settings and keeps two XML files, one of server profiles and one of
 * client hosts, in a folder under the user's Personal folder. Settings come from appSettings, with
 * parsing defaults and a lower bound on the refresh interval. The loaders return an empty
 * dictionary when their file is absent; otherwise they build one entry per element, keyed by
 * profile name or by hostname. Saving profiles writes the whole set to a temporary file first and
 * then replaces the stored file. CreateHostsFile only seeds a hosts file that does not yet exist.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Configuration;
using TibcoQueueMonitor;
using TibcoQueueMonitor.Entities;
using System.Xml;
using System.IO;

namespace TibcoQueueMonitor.TibcoAdminManagers
{
    public static class TibcoAdminConfigurationManager
    {
        #region Constants

        private const string AttrProfileName = "name";
        private const string AttrHostname = "hostname";
        private const string AttrPort = "port";
        private const string AttrUser = "browseUser";
        private const string AttrPass = "browsePass";
        private const string AttrFriendlyName = "friendlyName";
        private const string AttrEnvironmentType = "environmentType";

        private const string xmlEmsServers = "EmsServers";
        private const string xmlServer = "Server";

        private const string xmlHosts = "Hosts";
        private const string xmlHost = "Host";

        private const string XmlFileExtension = ".xml";

        private const string FilenameEmsServ = "EmsServers" + XmlFileExtension;
        private const string FilenameHosts = "Hosts" + XmlFileExtension;

        /// <summary>
        /// The leading and trailing backslashes let the folder be joined to the Personal path and a
        /// file name by plain concatenation.
        /// </summary>
        private const string ConfigFolderName = @"\TibcoEmsQueueMonitor\";

        private const string AppConfigDebugMode = "debugAdminDataMode";

        /// <summary>
        /// Seconds used when the refresh setting is absent or is not a number.
        /// </summary>
        private const int defaultAutoRefreshInterval = 60;

        #endregion

        #region Methods

        /// <summary>
        /// A missing key, or any text other than "true" or "false", gives false, because TryParse
        /// sets its output to false on failure.
        /// </summary>
        public static bool GetDebugModeFlag()
        {
            bool result = false;
            bool.TryParse(ConfigurationManager.AppSettings[AppConfigDebugMode], out result);
            return result;
        }

        /// <summary>
        /// Examples: no setting gives 60, "abc" gives 60, "30" gives 30, and "2" or "-10" are
        /// raised to 5.
        /// </summary>
        public static int GetAutoRefreshInterval()
        {
            string setting = ConfigurationManager.AppSettings["autoRefreshIntervalSec"];
            int interval = defaultAutoRefreshInterval;
            if (!String.IsNullOrWhiteSpace(setting))
            {
                // A value that does not parse keeps the default.
                if (!int.TryParse(setting, out interval))
                {
                    // A failed TryParse has set interval to 0. Without this reset, a bad value
                    // would fall through to the floor of 5 instead of the default 60.
                    interval = defaultAutoRefreshInterval;
                }
            }
            if (interval < 5)
            {   // Dont allow intervals to be any lower than 5 seconds.
                interval = 5;
            }
            return interval;
        }

        /// <summary>
        /// Returns null when the key is absent, as the AppSettings indexer does for any missing
        /// key.
        /// </summary>
        public static string GetOfflineDataAssemblyName()
        {
            return ConfigurationManager.AppSettings["offlineDataGenerationAssemblyName"];
        }

        /// <summary>
        /// Null when the key is absent.
        /// </summary>
        public static string GetOfflineDataTypeName()
        {
            return ConfigurationManager.AppSettings["offlineDataGenerationTypeName"];
        }

        /// <summary>
        /// Each Server element directly under the EmsServers root becomes one profile. All five
        /// attributes must be present, and a repeated profile name makes Add throw
        /// ArgumentException.
        /// </summary>
        public static Dictionary<string, EmsServerProfile> GetEmsServerProfiles()
        {
            Dictionary<string, EmsServerProfile> profiles = new Dictionary<string, EmsServerProfile>();

            XmlDocument xmlDocument = new XmlDocument();

            String filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + ConfigFolderName + FilenameEmsServ;

            if (File.Exists(filePath))
            {
                xmlDocument.Load(filePath);

                XmlNodeList list = xmlDocument.SelectNodes("/" + xmlEmsServers + "/" + xmlServer);

                EmsServerProfile prof;

                foreach (XmlNode node in list)
                {
                    prof = new EmsServerProfile();
                    prof.ProfileName = node.Attributes[AttrProfileName].Value;
                    prof.Hostname = node.Attributes[AttrHostname].Value;
                    prof.Port = node.Attributes[AttrPort].Value;
                    prof.User = node.Attributes[AttrUser].Value;
                    prof.Password = node.Attributes[AttrPass].Value;
                    profiles.Add(prof.ProfileName, prof);
                }
            }

            return profiles;
        }

        /// <summary>
        /// Hosts are keyed by hostname, not by friendly name, so two entries with the same hostname
        /// make Add throw. The same missing-file and required-attribute rules apply as for
        /// profiles.
        /// </summary>
        public static Dictionary<string, ClientHost> GetHosts()
        {
            Dictionary<string, ClientHost> clientHosts = new Dictionary<string, ClientHost>();

            XmlDocument xmlDocument = new XmlDocument();

            String filePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + ConfigFolderName + FilenameHosts;

            if (File.Exists(filePath))
            {
                xmlDocument.Load(filePath);

                 XmlNodeList list = xmlDocument.SelectNodes("/" + xmlHosts + "/" + xmlHost);

                 ClientHost h;

                 foreach (XmlNode node in list)
                 {
                     h = new ClientHost();
                     h.FriendlyName = node.Attributes[AttrFriendlyName].Value;
                     h.Hostname = node.Attributes[AttrHostname].Value;
                     h.EnvironmentType = node.Attributes[AttrEnvironmentType].Value;
                     clientHosts.Add(h.Hostname, h);
                 }
            }

            return clientHosts;
        }

        /// <summary>
        /// Replaces the stored profiles with exactly the given collection; an empty collection
        /// writes an empty EmsServers root. The attribute names match those GetEmsServerProfiles
        /// reads back.
        /// </summary>
        public static void SaveEmsServerProfiles(ICollection<EmsServerProfile> serverProfiles)
        {
            String folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + ConfigFolderName;
            String filePath = folderPath + FilenameEmsServ;
            // The temporary file is written to the user's temporary folder, not to the working
            // directory, which may not be writable.
            String newPath = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString() + XmlFileExtension);

            // The using block closes the temporary file before the move below, so the move does
            // not find it still open.
            using (FileStream newFileStream = File.Create(newPath))
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = Encoding.UTF8;
                settings.Indent = true;
                XmlWriter w = XmlWriter.Create(newFileStream, settings);
                w.WriteStartDocument();
                w.WriteStartElement(xmlEmsServers);

                foreach (EmsServerProfile prof in serverProfiles)
                {
                    w.WriteStartElement(xmlServer);
                    WriteAttribute(ref w, AttrProfileName, prof.ProfileName);
                    WriteAttribute(ref w, AttrHostname, prof.Hostname);
                    WriteAttribute(ref w, AttrPort, prof.Port);
                    WriteAttribute(ref w, AttrUser, prof.User);
                    WriteAttribute(ref w, AttrPass, prof.Password);
                    w.WriteEndElement();
                }
                
                // Closes the still-open EmsServers element.
                w.WriteEndDocument();
                // The writer itself is not disposed, so this Flush is what pushes its buffered
                // output into the stream before the stream closes.
                w.Flush();
            }

            // File.Move fails when the destination exists, so the old file is removed first.
            // Between these steps no profile file exists on disk.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            // On a first save the folder may not exist yet.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            File.Move(newPath, filePath);
        }

        /// <summary>
        /// Writes a single placeholder host only when no hosts file exists, creating the folder
        /// first if it is missing.
        /// </summary>
        public static void CreateHostsFile()
        {
            String folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + ConfigFolderName;
            String filePath = folderPath + FilenameHosts;
            if (!File.Exists(filePath))
            {
                ClientHost defaultHost = new ClientHost();
                defaultHost.EnvironmentType = "EMS Client";
                defaultHost.FriendlyName = "EMS Test Client";
                defaultHost.Hostname = "emsclient.tempuri.org";

                List<ClientHost> list = new List<ClientHost>();
                list.Add(defaultHost);

                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                // Written straight to the final path, since there is no earlier file to replace.
                // The writer setup matches SaveEmsServerProfiles.
                using (FileStream fs = File.Create(filePath))
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Encoding = Encoding.UTF8;
                    settings.Indent = true;
                    XmlWriter w = XmlWriter.Create(fs, settings);
                    w.WriteStartDocument();
                    w.WriteStartElement(xmlHosts);

                    foreach (ClientHost h in list)
                    {
                        w.WriteStartElement(xmlHost);
                        // Attribute order differs from the read side, which does no harm because
                        // GetHosts looks attributes up by name.
                        WriteAttribute(ref w, AttrEnvironmentType, h.EnvironmentType);
                        WriteAttribute(ref w, AttrFriendlyName, h.FriendlyName);
                        WriteAttribute(ref w, AttrHostname, h.Hostname);
                        w.WriteEndElement();
                    }

                    w.WriteEndDocument();
                    w.Flush();
                }
            }
        }

        /// <summary>
        /// Writes one attribute on the element that is currently open, so it must follow
        /// WriteStartElement and come before any child content.
        /// </summary>
        private static void WriteAttribute(ref XmlWriter writer, string attrName, string value)
        {
            writer.WriteStartAttribute(attrName);
            writer.WriteValue(value);
            writer.WriteEndAttribute();
        }

        #endregion
    }
}
