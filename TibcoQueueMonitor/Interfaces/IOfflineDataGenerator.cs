using System;
using TibcoQueueMonitor.Entities;

namespace TibcoQueueMonitor.Interfaces
{
    /// <summary>
    /// Makes administration data without a server, for use when the server's output cannot be read.
    /// The program loads the implementing type by name from its settings.
    /// </summary>
    public interface IOfflineDataGenerator
    {
        /// <summary>
        /// Generates a set of queues, connections and consumers flagged as test data.
        /// </summary>
        /// <returns>The generated administration data.</returns>
        TibcoAdministrationData GenerateOfflineTestData();
    }
}
