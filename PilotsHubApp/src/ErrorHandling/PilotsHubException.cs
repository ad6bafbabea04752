using System;

namespace PilotsHubApp.ErrorHandling
{
    /// <summary>
    /// generic PilotsHubException class
    /// </summary>
    public class PilotsHubException : Exception
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public PilotsHubException()
        {
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="message">message</param>
        public PilotsHubException(string message) : base(message) { }

        /// <summary>
        /// Constructor to input inner exception and message
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="innerException">inner exception</param>
        public PilotsHubException(string message, Exception innerException) : base(message, innerException) { }
        
    }
}
