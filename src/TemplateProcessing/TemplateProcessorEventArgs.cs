using System;

namespace TemplateProcessing {
    public class TemplateProcessorEventArgs : EventArgs {
        // Properties
        /// <summary>
        /// This field reflects the source of the event.
        /// </summary>
        public object Source { get; private set; }


        /// <summary>
        /// This field reflects the state of the template processor.
        /// </summary>
        public object Message { get; private set; }


        // Constructors
        public TemplateProcessorEventArgs(object source, object message = null) {
            // Check precondition.
            if (source == null) {
                // Source is required and Message may be null. CustomStreamWriter passes the
                // written text, and the processor passes the model object being converted.
                throw new ArgumentNullException(nameof(source));
            }

            Source = source;
            Message = message;
        }
    }
}
