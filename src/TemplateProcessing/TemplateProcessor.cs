/*
 * Base class shared by template processors. It holds the OnProgress event, the AbortRequested flag
 * and the State property; derived classes set State and reset the flag at the start of each run.
 */
using System;
using System.Collections.Generic;
using System.Data;

using RepositoryAccess;

namespace TemplateProcessing {
    public abstract class TemplateProcessor {
        // Types
        public delegate void ExecuteSQLStatement(string input, out DataTable output);


        // Events
        public event EventHandler<TemplateProcessorEventArgs> OnProgress;


        // Methods
        internal bool InvokeOnProgress(TemplateProcessorEventArgs eventArgs) {
            // Check precondition.
            if (eventArgs == null) {
                throw new ArgumentNullException(nameof(eventArgs));
            }

            // The return value tells the caller whether any handler was attached.
            if (OnProgress != null) {
                OnProgress(this, eventArgs);
                return true;
            }
            else {
                return false;
            }
        }


        // Properties
        public bool AbortRequested { get; protected set; } = false;


        /// <summary>
        /// Only sets a flag; the running processor notices it at its next progress point and throws
        /// there.
        /// </summary>
        public void RequestAbort() {
            AbortRequested = true;
        }


        public TemplateProcessorState State { get; protected set; } = TemplateProcessorState.Idle;


        // Constructor
        protected TemplateProcessor() { }


        // Abstract Methods
        /// <summary>
        /// This function can be used for verifying the syntax of a template.
        /// </summary>
        /// <param name="templatepath">The path to the template.</param>
        public abstract void VerifyTemplate(string templatepath);


        public abstract void GenerateDocument(string templatepath, string documentpath, EAPackage rootpackage, IReadOnlyList<EAPackage> models, TemplateProcessor.ExecuteSQLStatement executeSQLStatement, TemplateProcessingOptions po, Dictionary<VariableName, object> extravariables = null);


        public abstract void GenerateDocument(string templatepath, string documentpath, TemplateProcessingOptions po, Dictionary<VariableName, object> extravariables = null);
    }
}
