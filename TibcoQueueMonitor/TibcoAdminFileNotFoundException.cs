using System;
using System.IO;
using System.Linq;

namespace TibcoQueueMonitor
{
    /// <summary>
    /// Custom exception to be raised in the event files used within this application cannot be found.
    /// </summary>
    /// <remarks>
    /// This exception class inherits from <see cref="System.IO.FileNotFoundException"/>.
    /// Constructors included in this exception class enables Visual Studio design time debugging as it includes a basic Parameterless constructor,
    /// a custom solution-defined constructor and a constructor that allows for the serialization of this exception class.
    /// </remarks>
    [Serializable]
    public class TibcoAdminFileNotFoundException : FileNotFoundException
    {
        /// <summary>
        /// Default Parameterless contructor for the <see cref="TibcoAdminFileNotFoundException"/> class.
        /// </summary>
        public TibcoAdminFileNotFoundException() { }

        /// <summary>
        /// Constructor for a Tibco Admin file not found exception that accepts a solution-defined error message.
        /// </summary>
        /// <param name="message">The <see cref='string'/> message that outlines what file was not found.</param>
        public TibcoAdminFileNotFoundException(string message) : base(message) { }

        /// <summary>
        /// Solution-defined constructor that accepts the <see cref="Exception"/> that triggered the file not found exception and a message.
        /// </summary>
        /// <param name="message">The message describing the missing file.</param>
        /// <param name="innerException">The exception that gives details about what happened.</param>
        public TibcoAdminFileNotFoundException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Solution-defined constructor that accepts a message and the name of the file that cannot be found.
        /// </summary>
        /// <param name="message">The message describing the missing file.</param>
        /// <param name="filename">The name of the file that cannot be found.</param>
        public TibcoAdminFileNotFoundException(string message, string filename) : base(message, filename) { }

        /// <summary>
        /// Constructor that accepts serialized information about the exception that has been thrown.
        /// </summary>
        /// <param name="info">Object that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">An object that defines the context streaming for the exception.</param>
        public TibcoAdminFileNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base (info, context) { }

        /// <summary>
        /// Solution-defined constructor that accepts three parameters to assist with more detailed information.
        /// </summary>
        /// <param name="message">Message containing information on what file cannot be found.</param>
        /// <param name="filename">A file name containing information on what file cannot be found.</param>
        /// <param name="innerException">An <see cref="Exception"/> to dig deeper and find out what triggered this exception.</param>
        public TibcoAdminFileNotFoundException(string message, string filename, Exception innerException) : base(message, filename, innerException) { }
    }
}
