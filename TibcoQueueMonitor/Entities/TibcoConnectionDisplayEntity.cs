using System;

namespace TibcoQueueMonitor.Entities
{
    /// <summary>
    /// Detailed entity containing properties relating to a connection to queue(s)/topic(s) on an EMS Server
    /// </summary>
    [Serializable]
    public class TibcoConnectionDisplayEntity
    {
        /// <summary>
        /// All members are plain get/set pairs with no validation, so any field may be null or
        /// empty when a row is displayed.
        /// </summary>
        private string _connectionId;

        /// <summary>
        /// Point to point connection identifier property
        /// </summary>
        public string ConnectionID
        {
            get { return _connectionId; }
            set { _connectionId = value; }
        }

        /// <summary>
        /// Environment and EnvType are free text; nothing here ties them to a ClientHost or checks
        /// their values.
        /// </summary>
        private string _environment;

        /// <summary>
        /// Environment property for the EMS Server being monitored
        /// </summary>
        public string Environment
        {
            get { return _environment; }
            set { _environment = value; }
        }

        private string _envType;

        /// <summary>
        /// String value of the environment type that this EMS Client resides in
        /// </summary>
        public string EnvType
        {
            get { return _envType; }
            set { _envType = value; }
        }

        private string _host;

        /// <summary>
        /// Host name property
        /// </summary>
        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }

        private string _queueName;

        /// <summary>
        /// Property for the queue name being monitored/hooked into
        /// </summary>
        public string QueueName
        {
            get { return _queueName; }
            set { _queueName = value; }
        }

        private string _user;

        /// <summary>
        /// User name property for the connection
        /// </summary>
        public string User
        {
            get { return _user; }
            set { _user = value; }
        }

        private string _clientType;

        /// <summary>
        /// Gets and sets the Client Type property as to be diaplayed to the client UI
        /// </summary>
        public string ClientType
        {
            get { return _clientType; }
            set { _clientType = value; }
        }

        /// <summary>
        /// Uptime defaults to TimeSpan.Zero, and Active and SSLEnabled default to false, until the
        /// caller sets them.
        /// </summary>
        private TimeSpan _uptime;

        /// <summary>
        /// Gets and sets the Up Time property to be displayed on the UI
        /// </summary>
        public TimeSpan Uptime
        {
            get { return _uptime; }
            set { _uptime = value; }
        }

        private bool _active;

        /// <summary>
        /// Gets and sets the Active status property for the Tibco EMS Connection
        /// </summary>
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        private bool _sslEnabled;

        /// <summary>
        /// Gets and sets the SSL Enabled status for the connection to the client host
        /// </summary>
        public bool SSLEnabled
        {
            get { return _sslEnabled; }
            set { _sslEnabled = value; }
        }

        /// <summary>
        /// Default constructor for the Tibco connection entity class
        /// </summary>
        public TibcoConnectionDisplayEntity() { }
    }
}
