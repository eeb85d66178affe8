using System;
using TibcoQueueMonitor.Entities;

namespace TibcoQueueMonitor
{
    /// <summary>
    /// Carries the result of one retrieval: the administration data, or the exception that stopped it.
    /// </summary>
    public class AdminDataEventArgs : EventArgs
    {
        #region Fields

        private TibcoAdministrationData _data;
        private Exception _exception;

        #endregion

        #region Constructors and Properties

        /// <summary>
        /// The retrieved data; null when the retrieval failed.
        /// </summary>
        public TibcoAdministrationData Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// The exception that stopped the retrieval; null when data was retrieved.
        /// </summary>
        public Exception Exception
        {
            get { return _exception; }
            set { _exception = value; }
        }

        public AdminDataEventArgs(TibcoAdministrationData data) : base() { _data = data; }

        public AdminDataEventArgs(Exception exception) : base() { _exception = exception; }

        #endregion
    }
}
