using System;
using System.IO;
using Xunit;

// Tests change the process's working folder, so none may run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TibcoQueueMonitor.Tests
{
    /// <summary>
    /// Runs a test in a new, empty working folder, and removes it afterwards.
    /// </summary>
    public abstract class WorkingFolder : IDisposable
    {
        private readonly string _previousFolder = Environment.CurrentDirectory;
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        protected WorkingFolder()
        {
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
        }

        public virtual void Dispose()
        {
            Environment.CurrentDirectory = _previousFolder;
            Directory.Delete(Folder, true);
        }
    }
}
