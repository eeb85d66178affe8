/*
 * Builds a random in-memory TibcoAdministrationData snapshot of queues, connections and consumers
 * that stands in for a live server. GenerateOfflineTestData creates a fixed number of queues. For
 * each receiver on a queue it adds one new connection and one consumer, and the consumer points
 * back to both by ID and queue name. All generators draw from one shared Random. Every ID comes
 * from GetRandomId, which retries until the key is absent from the target dictionary, so the later
 * Add calls find no duplicate keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TibcoQueueMonitor.Interfaces;
using TibcoQueueMonitor.Entities;

namespace TibcoQueueMonitor.OfflineDataGenerator
{
    public class OfflineDataGeneratorManager : IOfflineDataGenerator
    {
        /// <summary>
        /// Seeded from a hash of the current time, so separate instances usually produce different
        /// data.
        /// </summary>
        private Random _rnd = new Random(DateTime.Now.GetHashCode());
        private const string TokenTestQueue = "TestQueue";
        private int queueCount = 30;
        /// <summary>
        /// Exclusive upper bound for random ID numbers, host suffixes and message counts, so ID
        /// numbers run from 1 to 119999.
        /// </summary>
        private int maxCount = 120000;

        public TibcoAdministrationData GenerateOfflineTestData()
        {
            TibcoAdministrationData data = new TibcoAdministrationData(true);
            data.Connections = new Dictionary<string, TibcoConnection>();
            data.Consumers = new Dictionary<string, TibcoConsumer>();
            data.Queues = new Dictionary<string, TibcoQueue>();

            // Keeps the queue count below maxCount, so that no more queues are requested than
            // there are candidate names for GetRandomId to pick from.
            if (queueCount >= maxCount)
            {
                throw new ArgumentOutOfRangeException("Item count should not exceed maxcount.");
            }

            for (int i = 0; i < queueCount; i++)
            {
                TibcoQueue queueItem = GenerateRandomTibcoQueue(data.Queues);
                data.Queues.Add(queueItem.QueueName, queueItem);

                // Receivers is 0 to 4, so each queue gets between zero and four
                // connection/consumer pairs.
                for (int j = 0; j < queueItem.Receivers; j++)
                {
                    TibcoConnection connection = GenerateRandomTibcoConnection(data.Connections);
                    data.Connections.Add(connection.ConnectionID, connection);

                    TibcoConsumer consumer = GenerateRandomTibcoConsumer(data.Consumers, connection, queueItem);
                    data.Consumers.Add(consumer.ConsumerID, consumer);
                }
            }


            return data;
        }

        private TibcoQueue GenerateRandomTibcoQueue(Dictionary<string, TibcoQueue> queueIndex)
        {
            TibcoQueue q = new TibcoQueue();
            q.QueueName = GetRandomId(TokenTestQueue, queueIndex).ToString();

            // Only queues without receivers get a backlog: the size is 0 to 1199 KB (119999 / 100
            // with integer division) and the count is 1 to 119999. Queues with receivers are left
            // empty.
            q.Receivers = _rnd.Next(0, 5);
            if (q.Receivers == 0)
            {
                q.TotalMessageSizeKB = _rnd.Next(0, maxCount) / 100;
                q.MessageCount = _rnd.Next(1, maxCount);
            }
            else
            {
                q.TotalMessageSizeKB = 0;
                q.MessageCount = 0;
            }

            return q;
        }

        private TibcoConnection GenerateRandomTibcoConnection(Dictionary<string, TibcoConnection> connectionIndex)
        {
            TibcoConnection connection = new TibcoConnection();
            StringBuilder strRandConnectionId = GetRandomId(string.Empty, connectionIndex);
            // Next(0, 2) returns 0 or 1, giving roughly even odds of .NET or Java.
            if (_rnd.Next(0,2) > 0)
            {
                connection.ClientType = ".NET";
            }
            else
            {
                connection.ClientType = "Java";
            }

            connection.ConnectionID = strRandConnectionId.ToString();
            connection.FaultTolerant = false;
            connection.Host = "Host" + _rnd.Next(1, maxCount);
            connection.SessionNumber = "1";
            connection.SSLEnabled = false;
            // Days 0 to 4, hours 0 to 23, minutes and seconds 0 to 59.
            connection.Uptime = new TimeSpan(_rnd.Next(0, 5), _rnd.Next(0, 24), _rnd.Next(0, 60), _rnd.Next(0, 60));
            // Gives User1 to User9; each consumer copies this value from its connection.
            connection.User = "User" + _rnd.Next(1, 10);

            return connection;
        }

        private TibcoConsumer GenerateRandomTibcoConsumer(Dictionary<string, TibcoConsumer> consumerIndex, TibcoConnection conn, TibcoQueue queue)
        {
            TibcoConsumer consumer = new TibcoConsumer();
            StringBuilder strRandomConsumerID = GetRandomId(string.Empty, consumerIndex);

            consumer.Active = true;
            consumer.ConnectionID = conn.ConnectionID;
            consumer.ConsumerID = strRandomConsumerID.ToString();
            consumer.Queue = queue.QueueName;
            consumer.User = conn.User;

            return consumer;
        }

        /// <summary>
        /// Appends a number from 1 to 119999 to the prefix and redraws while the result is already
        /// a key. For example, the prefix "TestQueue" and a draw of 42 give "TestQueue42".
        /// Connection and consumer IDs are bare numbers checked against separate dictionaries, so
        /// one number can serve as both.
        /// </summary>
        private StringBuilder GetRandomId<T>(string customPrefix, Dictionary<string, T> dataIndex)
        {
            StringBuilder randomId;
            do
            {
                int randomNumber = _rnd.Next(1, maxCount);
                randomId = new StringBuilder(customPrefix);
                randomId.Append(randomNumber);
            }
            while (dataIndex.ContainsKey(randomId.ToString()));

            return randomId;
        }

        /// <summary>
        /// Picks a 1-based position and returns the entry at that position in enumeration order.
        /// With an empty dictionary, Next(1, 1) returns 1, the loop never runs, and the result is
        /// null.
        /// </summary>
        private TibcoQueue GetRandomQueue(Dictionary<string, TibcoQueue> queueIndex)
        {
            int queueIndexCount = queueIndex.Count;
            int randIndex = _rnd.Next(1, queueIndexCount + 1);
            int indexCounter = 1;
            TibcoQueue outQueue = null;

            foreach (KeyValuePair<string, TibcoQueue> item in queueIndex)
            {
                if (indexCounter == randIndex)
                {
                    outQueue = item.Value;
                    break;
                }

                indexCounter = indexCounter + 1;
            }

            return outQueue;
        }
    }


}
