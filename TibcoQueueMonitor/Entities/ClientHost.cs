using System;
using System.Windows;

namespace TibcoQueueMonitor.Entities
{
    /// <summary>
    /// Defines clients/servers which are to be connected to
    /// </summary>
    [Serializable]
    public class ClientHost
    {
        /// <summary>
        /// Plain data holder with no validation; each field may be null.
        /// </summary>
        private string _hostname;

        /// <summary>
        /// Gets and sets the hostname property
        /// </summary>
        public string Hostname
        {
            get { return _hostname; }
            set { _hostname = value; }
        }

        private string _friendlyName;

        /// <summary>
        /// Gets and sets the friendly name property for the host
        /// </summary>
        public string FriendlyName
        {
            get { return _friendlyName; }
            set { _friendlyName = value; }
        }

        /// <summary>
        /// EnvironmentType is free text and nothing here checks it against a list of allowed
        /// values.
        /// </summary>
        private string _environmentType;

        /// <summary>
        /// Gets and sets the environment type property for this host
        /// </summary>
        public string EnvironmentType
        {
            get { return _environmentType; }
            set { _environmentType = value; }
        }
    }
}
