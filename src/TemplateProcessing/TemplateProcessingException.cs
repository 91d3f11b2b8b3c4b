using System;

namespace TemplateProcessing {
    /// <summary>
    /// A special exception class that is used to signal an error while executing a template.
    /// </summary>
    public class TemplateProcessingException : Exception {
        /// <summary>
        /// Empty constructor for this class is disabled.
        /// </summary>
        private TemplateProcessingException() { }


        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="message">The message that is stored as part of the exception.</param>
        public TemplateProcessingException(string message) : base(message) { }


        /// <summary>
        /// Default constructor - encapsulates an exception.
        /// </summary>
        /// <param name="message">The message that is stored as part of the exception.</param>
        /// <param name="inner">The encapsulated exception.</param>
        public TemplateProcessingException(string message, Exception inner) : base(message, inner) { }
    }
}
