using System;

namespace LORVIVIO.Metadata.Parser
{
    /// <summary>
    /// Thrown when definitions or metadata can't be read or written.
    /// </summary>
    public class ParserException : Exception
    {
        /// <summary>
        /// Initialises the exception with a message.
        /// </summary>
        public ParserException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Initialises the exception with a message and the exception that caused it.
        /// </summary>
        public ParserException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
    } // ParserException
} // LORVIVIO.Metadata.Parser
