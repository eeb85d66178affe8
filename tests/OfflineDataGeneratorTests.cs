/*
 * Checks that the offline generator's data hangs together: it is flagged as test data and has
 * queues, every consumer names a connection and a queue that exist, and each queue's receiver
 * count equals its consumers.
 */
using System.Linq;
using TibcoQueueMonitor.Entities;
using TibcoQueueMonitor.OfflineDataGenerator;
using Xunit;

namespace TibcoQueueMonitor.Tests
{
    public class OfflineDataGeneratorTests
    {
        [Fact]
        public void GeneratedDataIsTestDataWhoseConsumersFitTheirConnectionsAndQueues()
        {
            TibcoAdministrationData data = new OfflineDataGeneratorManager().GenerateOfflineTestData();

            Assert.True(data.IsTestData);
            Assert.NotEmpty(data.Queues);
            foreach (TibcoConsumer consumer in data.Consumers.Values)
            {
                Assert.True(data.Connections.ContainsKey(consumer.ConnectionID));
                Assert.True(data.Queues.ContainsKey(consumer.Queue));
            }
            foreach (TibcoQueue queue in data.Queues.Values)
            {
                // All consumers naming the queue are counted, whatever their Active flag, so
                // Receivers must match every one of them.
                Assert.Equal(queue.Receivers, data.Consumers.Values.Count(c => c.Queue == queue.QueueName));
            }
        }
    }
}
