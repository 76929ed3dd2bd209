using System;

namespace BelneLia.TorroRex.GridControls.Layouts
{
    /// <summary>
    /// The exception thrown when layout settings cannot be read back into a
    /// <see cref="DataTableLayout"/>.
    /// </summary>
    public class LayoutSerializationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutSerializationException"/> class with
        /// the specific message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public LayoutSerializationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutSerializationException"/> class with
        /// the specific message and the exception that caused it.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that caused this one.</param>
        public LayoutSerializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
