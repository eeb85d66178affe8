using System;

namespace TibcoQueueMonitor.Entities
{
    /// <summary>
    /// One consumer row from the "show consumers" output, built by the admin data parser.
    /// </summary>
    [Serializable]
    public class TibcoConsumer
    {
        #region Fields

        private string _consumerId;
        private string _connectionId;
        private string _user;
        private string _queue;
        private bool _active;

        #endregion

        #region Properties

        /// <summary>
        /// Identifier of the consumer on the EMS server
        /// </summary>
        public string ConsumerID
        {
            get { return _consumerId; }
            set { _consumerId = value; }
        }

        /// <summary>
        /// Identifier of the connection that this consumer belongs to
        /// </summary>
        public string ConnectionID
        {
            get { return _connectionId; }
            set { _connectionId = value; }
        }

        public string User
        {
            get { return _user; }
            set { _user = value; }
        }

        /// <summary>
        /// Name of the queue that this consumer receives from
        /// </summary>
        public string Queue
        {
            get { return _queue; }
            set { _queue = value; }
        }

        /// <summary>
        /// True for a queue consumer, false for any other type
        /// </summary>
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        #endregion
    }
}
