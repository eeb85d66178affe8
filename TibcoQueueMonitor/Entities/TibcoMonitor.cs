/*
 * Holds a snapshot of Tibco EMS monitoring data as serializable objects. TibcoQueue carries one
 * queue's name, receiver count, message count and total size in kilobytes. TibcoAdministrationData
 * keeps queues, connections and consumers in string-keyed dictionaries, along with a test-data
 * flag and a lock object that callers sharing an instance can lock on.
 */
using System;
using System.Collections.Generic;

namespace TibcoQueueMonitor.Entities
{
    /// <summary>
    /// Represents a queue in the Tibco EMS monitoring area
    /// </summary>
    [Serializable]
    public class TibcoQueue
    {
        private string _queueName;
        private int _receivers;
        private int _messageCount;
        /// <summary>
        /// The size is a float, so fractional kilobytes are kept.
        /// </summary>
        private float _totalMessageSizeKb;

        public string QueueName
        {
            get { return _queueName; }
            set { _queueName = value; }
        }
        public int Receivers
        {
            get { return _receivers; }
            set { _receivers = value; }
        }
        public int MessageCount
        {
            get { return _messageCount; }
            set { _messageCount = value; }
        }
        public float TotalMessageSizeKB
        {
            get { return _totalMessageSizeKb; }
            set { _totalMessageSizeKb = value; }
        }
    }

    /// <summary>
    /// Contains the representation for the data that comes from the 
    /// tibco EMS server monitoringarea
    /// </summary>
    [Serializable]
    public class TibcoAdministrationData
    {
        private bool _isTestData;
        private Dictionary<string, TibcoQueue> _queues;
        private Dictionary<string, TibcoConnection> _connections;
        private Dictionary<string, TibcoConsumer> _consumers;
        /// <summary>
        /// This is created at field initialization, so every instance gets its own lock object
        /// whichever constructor runs. The class never locks on it itself.
        /// </summary>
        private Object _lockObject = new object();


        public bool IsTestData
        {
            get { return _isTestData; }
        }

        /// <summary>
        /// The setter swaps in a whole new dictionary, and any reference a caller took earlier
        /// still points at the old one.
        /// </summary>
        public Dictionary<string, TibcoQueue> Queues
        {
            get { return _queues; }
            set { _queues = value; }
        }
        public Dictionary<string, TibcoConnection> Connections
        {
            get { return _connections; }
            set { _connections = value; }
        }
        public Dictionary<string, TibcoConsumer> Consumers
        {
            get { return _consumers; }
            set { _consumers = value; }
        }

        public Object LockObject
        {
            get { return _lockObject; }
        }

        /// <summary>
        /// The dictionaries start out empty rather than null, and IsTestData stays false.
        /// </summary>
        public TibcoAdministrationData()
        {
            _queues = new Dictionary<string,TibcoQueue>();
            _connections = new Dictionary<string,TibcoConnection>();
            _consumers = new Dictionary<string,TibcoConsumer>();
        }

        /// <summary>
        /// This chains to the parameterless constructor first. It is the only way to set
        /// IsTestData.
        /// </summary>
        public TibcoAdministrationData(bool isTestData)
            : this()
        {
            _isTestData = isTestData;
        }
    }
}
