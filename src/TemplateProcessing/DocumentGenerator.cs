/*
 * Exposes document-wide values to templates: the paths and file names of the template and of the
 * generated document, the root package's name and GUID, and where the context item sits in the
 * package hierarchy. Every property is read live from the owning TemplateProcessor, or by walking
 * Context's Parent chain, on each access; nothing is cached. The three package properties walk
 * upward from Context and keep only items whose exact type is EAPackage. They prepend each match,
 * so the result runs from the outermost package to the innermost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using log4net;
using RepositoryAccess;
using TemplateProcessing;

namespace TemplateProcessing
{
    public class DocumentGenerator
    {

        #region Instance members

        // Data members

        private TemplateProcessor     Processor;   // Reference to the TemplateProcessor instance that "triggered" this DocumentGenerator instance
        /// <summary>
        /// The constructor does not check this for null. When it is null, PackagePath,
        /// PackageGUIDPath and PackageDepth all yield empty strings.
        /// </summary>
        private RepositoryItem        Context;     // The starting point from which search inside repository will commence


        // Properties

        /// <summary>File name</summary>
        [VariableInfo("Template file name. If the full template path is ``C:\\MyDir\\MyTemplate.html.rdt`` then the variable evaluates to ``MyTemplate.html.rdt``).")]
        public string TemplateFileName { get { return Path.GetFileName(Processor.TemplatePath); } }

        /// <summary>File name without extension</summary>
        [VariableInfo("Template file name without extension. If the full template path is ``C:\\MyDir\\MyTemplate.html.rdt`` then the variable evaluates to ``MyTemplate.html``).")]
        public string TemplateFileNameWE { get { return Path.GetFileNameWithoutExtension(Processor.TemplatePath); } }

        /// <summary>File path</summary>
        [VariableInfo("Template file path e.g. ``C:\\MyDir\\MyTemplate.rdt``.")]
        public string TemplateFilePath { get { return Processor.TemplatePath; } }

        /// <summary>File path</summary>
        [VariableInfo("Template file directory path. If the full template path is ``C:\\MyDir\\MyTemplate.html.rdt`` then the variable evaluates to ``C:\\MyDir``).")]
        public string TemplateDirPath { get { return Path.GetDirectoryName(Processor.TemplatePath); } }

        /// <summary>File name</summary>
        [VariableInfo("Document file name. If the full document path is ``C:\\MyDir\\MyDocument.html`` then the variable evaluates to ``MyDocument.html``).")]
        public string DocumentFileName { get { return Path.GetFileName(Processor.DocumentPath); } }

        /// <summary>File name without extension</summary>
        [VariableInfo("Document file name without extension. If the full document path is ``C:\\MyDir\\MyDocument.html`` then the variable evaluates to ``MyDocument``).")]
        public string DocumentFileNameWE { get { return Path.GetFileNameWithoutExtension(Processor.DocumentPath); } }

        /// <summary>File path</summary>
        [VariableInfo("Document file path e.g. ``C:\\MyDir\\MyDocument.html``.")]
        public string DocumentFilePath { get { return Processor.DocumentPath; } }

        /// <summary>File path</summary>
        [VariableInfo("Document file directory path. If the full document path is ``C:\\MyDir\\MyDocument.html`` then the variable evaluates to ``C:\\MyDir``).")]
        public string DocumentDirPath { get { return Path.GetDirectoryName(Processor.DocumentPath); } }

        /// <summary>Name of the root package</summary>
        [VariableInfo("Name of the root package.")]
        public string RootPackageName { get { return Processor.RootPackage.Name; } }

        /// <summary>GUID of the root package</summary>
        [VariableInfo("GUID of the root package.")]
        public string RootPackageGUID { get { return Processor.RootPackage.GUID; } }

        /// <summary>Package path string</summary>
        [VariableInfo("Backslash delimited list of package names starting with the root package and ending with the currently evaluated package.")]
        public string PackagePath
        {
            // Example: if Context's Parent chain is an element, then package B, then package A,
            // the walk skips the element, prepends B and then A, and returns A\B.
            get
            {
                List<string> pathElements = new List<string>();
                RepositoryItem currentPackage = this.Context;
                while (currentPackage != null)
                {
                    // The type must match exactly; an item whose type derives from EAPackage would
                    // be skipped.
                    if (currentPackage.GetType() == typeof(EAPackage))
                        pathElements.Insert(0, ((EAPackage)currentPackage).Name);
                    currentPackage = currentPackage.Parent;
                }

                // Returns an empty string when the chain contains no package.
                return String.Join("\\", pathElements);
            }
        }

        /// <summary>Package path string of GUIDs</summary>
        [VariableInfo("Backslash delimited list of package GUIDs starting with the root package and ending with the currently evaluated package.")]
        public string PackageGUIDPath
        {
            // Same walk as PackagePath but collecting GUIDs, so the two strings line up segment by
            // segment.
            get
            {
                List<string> pathGuids = new List<string>();
                RepositoryItem currentPackage = this.Context;
                while (currentPackage != null)
                {
                    if (currentPackage.GetType() == typeof(EAPackage))
                        pathGuids.Insert(0, ((EAPackage)currentPackage).GUID);
                    currentPackage = currentPackage.Parent;
                }

                return String.Join("\\", pathGuids);
            }
        }

        /// <summary>Package depth i.e. where it is located in package hierarchy gauging from the root package</summary>
        [VariableInfo("Depth of the currently evaluated package related to the root package. The root package has always depth equal to 0, its child package has depth equal to 1 and so on.")]
        public string PackageDepth
        {
            // The same walk again, this time only to count packages; the collected IDs are not
            // used except for their number.
            get
            {
                List<string> pathGuids = new List<string>();
                RepositoryItem currentPackage = this.Context;
                while (currentPackage != null)
                {
                    if (currentPackage.GetType() == typeof(EAPackage))
                        pathGuids.Insert(0, ((EAPackage)currentPackage).ID);
                    currentPackage = currentPackage.Parent;
                }

                // With no package in the chain, the result is an empty string rather than -1.
                if (pathGuids.Count == 0)
                    return "";

                // Depth is the package count minus one. A chain holding packages A and B gives 1,
                // and a lone package gives 0.
                return (pathGuids.Count - 1).ToString();
            }
        }


        #endregion


        /// <summary>
        /// Because this parameterless constructor is private, callers cannot create an instance
        /// without a processor.
        /// </summary>
        private DocumentGenerator() { }

        /// <summary>
        /// The processor is required because every property reads from it. Context is stored as
        /// given, null included.
        /// </summary>
        internal DocumentGenerator(TemplateProcessor processor, RepositoryItem context)
        {
            if (processor == null)
                throw new ArgumentNullException("processor");

            this.Processor = processor;
            this.Context = context;
        }

    }
}
