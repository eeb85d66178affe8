/*
 * Defines an exception for admin connection failures, carrying an optional numeric error code
 * alongside the message.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace TibcoQueueMonitor
{
    [Serializable()]
    public class TibcoAdminConnectionException : Exception
    {
        /// <summary>
        /// Set only by the message and number constructor or the setter; the other constructors
        /// leave it at zero.
        /// </summary>
        private int _errorNumber;

        public int ErrorNumber
        {
            get { return _errorNumber; }
            set { _errorNumber = value; }
        }

        public TibcoAdminConnectionException() : base() { }
        public TibcoAdminConnectionException(string message, int errorNumber) : base(message) { _errorNumber = errorNumber; }
        public TibcoAdminConnectionException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Only base exception state is restored here and written by GetObjectData, so ErrorNumber
        /// is zero after deserialization.
        /// </summary>
        public TibcoAdminConnectionException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

    }
}
