/*
 * Carries a status message for an event, with a flag that marks it as an error.
 */
using System;

namespace TibcoQueueMonitor
{
    [Serializable]
    public class StatusNotificationEventArgs : EventArgs
    {
        #region Fields

        private string _message;
        private bool _isError;
        
        #endregion

        #region Constructors and Properties

        public string Message { get { return _message; } }

        public bool IsError { get { return _isError; } }

        /// <summary>
        /// Leaves Message null and IsError false.
        /// </summary>
        public StatusNotificationEventArgs() : base() { }

        /// <summary>
        /// A message given alone is never an error.
        /// </summary>
        public StatusNotificationEventArgs(string message) : base() { _message = message; _isError = false; }

        public StatusNotificationEventArgs(string message, bool isError) : base() { _message = message; _isError = isError; }

        #endregion
    }
}
