/*
 * Renders a DotLiquid template file into a document file, checking for a stored, unexpired license
 * key before anything else. The overload that takes a root package adds it, the models and the SQL
 * delegate to the extra variables and passes them to the general overload. That overload exposes
 * the ClassModel types and the LiquidTemplateFilters filters to templates and renders through a
 * CustomStreamWriter. The writer raises OnProgress on each write and stops rendering once an abort
 * is requested. State is Verifying or Generating while work runs and goes back to Idle in a
 * finally block.
 */
using DotLiquid;
using DotLiquid.Exceptions;
using DotLiquid.FileSystems;
using System.Collections.Generic;
using System;
using System.CodeDom.Compiler;
using System.CodeDom;

using Microsoft.CSharp;
using System.Reflection;
using System.Linq;

using log4net;
using log4net.Config;
using RepositoryAccess;
using System.Runtime.Versioning;
using System.Globalization;
using System.IO;
using Microsoft.SqlServer.Server;
using System.Data;

using LicenseKeyManagement;

namespace TemplateProcessing {
    /// <summary>
    /// Each piece of output is written to the stream first and then reported to the processor, so
    /// progress handlers see text that has already been written.
    /// </summary>
    public class CustomStreamWriter : StreamWriter {
        private readonly static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        LiquidTemplateProcessor Processor;

        public CustomStreamWriter(Stream stream, LiquidTemplateProcessor processor) : base(stream) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            if (processor == null) {
                throw new ArgumentNullException(nameof(processor));
            }

            Processor = processor;
        }


        public override void Write(string value) {
            base.Write(value);

            Processor.InvokeOnProgress(new TemplateProcessorEventArgs(this, value));

            // Checking after every write means RequestAbort takes effect at the next output, by
            // throwing out of Template.Render.
            if (Processor.AbortRequested) {
                throw new TemplateProcessingException("Abort requested.");
            }
        }
    }


    public class LiquidTemplateProcessor : TemplateProcessor {
        // Attributes
        private readonly static ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        // Methods
        public override void VerifyTemplate(string templatepath) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            // Check, whether a valid license key is available.
            LicenseKeyParted licenseKey = LicenseKeyEngine.StoredLicenseKey;

            if (licenseKey == null) {
                throw new LicenseKeyException("There is no valid license key present.");
            }

            DateTime now = DateTime.Now;

            // Today's date at midnight is compared with ExpirationDate, so the key still passes on
            // its expiration day and fails from the next day on.
            if (new DateTime(now.Year, now.Month, now.Day) > licenseKey.ExpirationDate) {
                throw new LicenseKeyException("The license key expired on " + licenseKey.ExpirationDate.ToShortDateString() + ".");
            }


            if (templatepath == null) {
                throw new ArgumentNullException(nameof(templatepath));
            }

            try {
                // AbortRequested is reset so that an abort requested during an earlier run does
                // not cancel this one.
                State = TemplateProcessorState.Verifying;
                AbortRequested = false;

                // The parsed template is discarded; only a syntax error, raised as an exception,
                // matters here.
                Template.Parse(File.ReadAllText(templatepath));
            }
            finally {
                // Runs even when reading or parsing throws, so the processor never stays in
                // Verifying.
                State = TemplateProcessorState.Idle;
            }

            if (log.IsInfoEnabled) {
                log.Info("Exiting function");
            }
        }


        public override void GenerateDocument(string templatepath, string documentpath, EAPackage rootpackage, IReadOnlyList<EAPackage> models, TemplateProcessor.ExecuteSQLStatement executeSQLStatement, TemplateProcessingOptions po, Dictionary<VariableName, object> extravariables = null) {
            // Check precondition.
            if (rootpackage == null) {
                throw new ArgumentNullException(nameof(rootpackage));
            }

            if (models == null) {
                throw new ArgumentNullException(nameof(models));
            }

            if (executeSQLStatement == null) {
                throw new ArgumentNullException(nameof(executeSQLStatement));
            }

            if (log.IsInfoEnabled) {
                log.Info("Root package is: \"" + rootpackage.Name + "\" (" + rootpackage.GUID + ")."); 
            }

            if (extravariables == null) {
                extravariables = new Dictionary<VariableName, object>();
            }
            else {
                // A copy, so the caller's dictionary stays unchanged and serves further calls.
                extravariables = new Dictionary<VariableName, object>(extravariables);
            }

            // Dictionary.Add throws ArgumentException if the caller's dictionary already holds one
            // of these keys.
            extravariables.Add(VariableName.root_package, rootpackage);
            extravariables.Add(VariableName.models, models);
            extravariables.Add(VariableName.execute_sql_statement, executeSQLStatement);

            // The general overload performs the license check and copies these entries into the
            // template's local variables.
            GenerateDocument(templatepath, documentpath, po, extravariables);
        }


        /// <summary>
        /// DotLiquid calls this for every registered model object it exposes, so progress and abort
        /// also work while a template walks the model without producing output.
        /// </summary>
        private object ConvertToDropCompatibleObject(object proxiedObject) {
            InvokeOnProgress(new TemplateProcessorEventArgs(this, proxiedObject));

            if (AbortRequested) {
                throw new TemplateProcessingException("Abort requested.");
            }

            return LiquidTemplateFilters.ConvertToDropCompatibleObject(proxiedObject);
        }


        public override void GenerateDocument(string templatepath, string documentpath, TemplateProcessingOptions po, Dictionary<VariableName, object> extravariables = null) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            // Check, whether a valid license key is available.
            LicenseKeyParted licenseKey = LicenseKeyEngine.StoredLicenseKey;

            if (licenseKey == null) {
                throw new LicenseKeyException("There is no valid license key present.");
            }

            DateTime now = DateTime.Now;

            if (new DateTime(now.Year, now.Month, now.Day) > licenseKey.ExpirationDate) {
                throw new LicenseKeyException("The license key expired on " + licenseKey.ExpirationDate.ToShortDateString() + ".");
            }


            // Check precondition.
            if (templatepath == null) {
                throw new ArgumentNullException(nameof(templatepath));
            }

            if (documentpath == null) {
                throw new ArgumentNullException(nameof(documentpath));
            }

            if (templatepath == documentpath) {
                // The paths are compared as exact strings; FileMode.Create on the template's own
                // path would overwrite the template.
                throw new System.ArgumentException("templatepath==documentpath");
            }

            if (po == null) {
                throw new ArgumentNullException(nameof(po));
            }


            if (extravariables == null) {
                extravariables = new Dictionary<VariableName, object>();
            }

            // Try processing the template.
            try {
                AbortRequested = false;
                State = TemplateProcessorState.Generating;

                Template template = Template.Parse(File.ReadAllText(templatepath));
                // FileSystem and DefaultSyntaxCompatibilityLevel are static and shared by every
                // Template; included files are looked up in the template's folder.
                Template.FileSystem = new LocalFileSystem(Path.GetDirectoryName(templatepath));
                Template.DefaultSyntaxCompatibilityLevel = SyntaxCompatibility.DotLiquid21;

                // Register model types.
                foreach (Type modelType in ClassModel.Classes) {
                    // Templates can read only the properties that carry the Description attribute,
                    // and each exposed object first passes through ConvertToDropCompatibleObject.
                    Template.RegisterSafeType(modelType, ClassModel.GetProperties(modelType).Select(t => t.Name).ToArray(), ConvertToDropCompatibleObject);
                }
                // The public static methods of LiquidTemplateFilters become filters under
                // snake_case names, for example GetPackages becomes get_packages, which matches
                // the names ConvertCase builds for error messages.
                Template.RegisterFilter(typeof(LiquidTemplateFilters));

                // Create local variables.
                Dictionary<string, object> localVariables = new Dictionary<string, object>();

                localVariables.Add(VariableName.template_path.ToString(), templatepath);
                localVariables.Add(VariableName.document_path.ToString(), documentpath);
                localVariables.Add(VariableName.processing_options.ToString(), po);

                // The extra variables are copied last and with the indexer, so an entry such as
                // document_path in extravariables replaces the value set just above.
                foreach (VariableName variableName in extravariables.Keys) {
                    localVariables[variableName.ToString()] = extravariables[variableName];
                }

                // Setup render parameters.
                RenderParameters parameters = new RenderParameters(CultureInfo.InvariantCulture);

                // Errors are thrown instead of being written into the document, so they reach the
                // catch block below.
                parameters.ErrorsOutputMode = ErrorsOutputMode.Rethrow;
                parameters.LocalVariables = Hash.FromDictionary(localVariables);

                FileStream stream = null;

                try {
                    // FileMode.Create creates the document or truncates an existing file, so a
                    // failed run can leave a partial document.
                    stream = new FileStream(documentpath, FileMode.Create);

                    using (CustomStreamWriter writer = new CustomStreamWriter(stream, this)) {
                        // Remove warning.
#pragma warning disable CS0618 // Type or member is obsolete
                        template.Render(writer, parameters);
#pragma warning restore CS0618 // Type or member is obsolete
                    }
                }
                finally {
                    if (stream != null) {
                        stream.Dispose();
                    }
                }
            }
            catch (LiquidException e) {
                // Only LiquidException is wrapped; other exceptions, such as I/O errors or the
                // abort exception, propagate unchanged.
                throw new TemplateProcessingException(e.Message, e);
            }
            finally {
                // Runs on success and on failure, so State always ends at Idle.
                State = TemplateProcessorState.Idle;
            }

            if (log.IsInfoEnabled) {
                log.Info("Exiting function");
            }
        }
    }
}
