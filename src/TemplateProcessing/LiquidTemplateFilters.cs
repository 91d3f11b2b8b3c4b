using DotLiquid;
using DotLiquid.Exceptions;
using DotLiquid.FileSystems;
using System.Collections.Generic;
using System;
using System.CodeDom.Compiler;
using System.CodeDom;

using Microsoft.CSharp;
using System.Reflection;
using System.Text;
using System.Linq;

using RepositoryAccess;
using System.Runtime.Versioning;
using System.IO;
using Microsoft.SqlServer.Server;
using System.Data;

using log4net;
using log4net.Config;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Collections;

namespace TemplateProcessing {
    /// <summary>
    /// The public static methods here are registered as DotLiquid filters, which templates call by
    /// snake_case names, for example GetPackages as get_packages. DotLiquid supplies a leading
    /// Context parameter itself, so templates do not pass it.
    /// </summary>
    public class LiquidTemplateFilters {
        // Attributes
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// This function separates the words with an underlining character and changes them to lowercase.
        /// </summary>
        /// <remarks>
        /// The original code is published here: http://stackoverflow.com/questions/20651166/string-to-snake-case
        /// </remarks>
        /// <param name="name">The text that wants to be format.</param>
        /// <returns>Text with underlining characters between the words.</returns>
        public static string ConvertCase(string name) {
            // Example: 'SQLQuery' becomes 'SQL_Query' after the first pattern, the second pattern
            // changes nothing, and the result is 'sql_query'. 'GetPackages' becomes
            // 'get_packages'. Error messages use this to show the name written in templates.
            var r = new Regex(@"([A-Z]+)([A-Z][a-z])");
            var s = new Regex(@"([a-z\d])([A-Z])");
            return s.Replace(r.Replace(name, "$1_$2"), "$1_$2").ToLowerInvariant();
        }


        // Functions

        private static object GetContextVariable(Context context, VariableName name) {
            // Returns the value from the first environment that defines the name. Returns null
            // both when the name is missing and when it is set to null.
            foreach (Hash environmentVariables in context.Environments) {
                if (environmentVariables.ContainsKey(name.ToString())) {
                    return environmentVariables[name.ToString()];
                }
            }

            return null;
        }


        /// <summary>
        /// Depth-first, with each package added before its children.
        /// </summary>
        private static void GetPackages(EAPackage parentPackage, List<EAPackage> packages) {
            foreach (EAPackage package in parentPackage.Packages) {
                packages.Add(package);

                GetPackages(package, packages);
            }
        }


        public static object ConvertToDropCompatibleObject(object proxiedObject) {
            return proxiedObject;
        }



        public static List<EAPackage> GetPackages(DropProxy dropProxy, bool include = false) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            // Check precondition.
            object input;
            // Registered model types reach filters wrapped in DropProxy, and ConvertToValueType
            // yields the model object.
            if ((dropProxy == null) || (input = dropProxy.ConvertToValueType()) == null) {
                throw new TemplateProcessingException("Cannot execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "' because the input is null.");
            }

            if (!(input is EAPackage)) {
                throw new TemplateProcessingException("Cannot execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "' because the input is not a package.");
            }

            // Create list with packages.
            List<EAPackage> packages = new List<EAPackage>();

            // With include, the input package comes first; otherwise only its descendants are
            // returned.
            if (include) {
                packages.Add((EAPackage)input);
            }

            GetPackages((EAPackage)input, packages);

            return packages;
        }

        private static void GetElements(EAElement parentElement, List<EAElement> elements) {
            foreach (EAElement element in parentElement.Elements) {
                elements.Add(element);

                GetElements(element, elements);
            }
        }


        public static List<EAElement> GetElements(DropProxy dropProxy, bool include = false) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            // Check precondition.
            object input;
            if ((dropProxy == null) || (input = dropProxy.ConvertToValueType()) == null) {
                throw new TemplateProcessingException("Cannot execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "' because the input is null.");
            }

            if (!(input is EAPackage) && !(input is EAElement)) {
                throw new TemplateProcessingException("Cannot execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "' because the input is neither a package nor an element.");
            }

            // Create list with elements.
            List<EAElement> elements = new List<EAElement>();

            // For package input the result is its own element (only with include and when
            // present), then its elements with their nested elements. Nested packages are not
            // visited.
            if (input is EAPackage) {
                if (include) {
                    if (((EAPackage)input).Element != null) {
                        elements.Add(((EAPackage)input).Element);
                    }
                }

                foreach (EAElement element in ((EAPackage)input).Elements) {
                    elements.Add(element);

                    GetElements(element, elements);
                }
            } else {
                // For element input only its nested elements are returned. Include is ignored and
                // the element itself is not added.
                GetElements((EAElement)input, elements);
            }

            return elements;
        }

        public static List<RepositoryItem> GetParents(DropProxy dropProxy) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            // Check precondition.
            object input;
            if ((dropProxy == null) || (input = dropProxy.ConvertToValueType()) == null) {
                throw new TemplateProcessingException("Cannot execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "' because the input is null.");
            }

            if (!(input is RepositoryItem)) {
                throw new TemplateProcessingException("Cannot execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "' because the input is not a repository item.");
            }

            List<RepositoryItem> parents = new List<RepositoryItem>();
            RepositoryItem parent = ((RepositoryItem)input).Parent;

            while (parent != null) {
                // Inserting at the front puts the root first and the direct parent last. The input
                // itself is never included, and a root item yields an empty list.
                parents.Insert(0, parent);

                parent = parent.Parent;
            }

            return parents;
        }


        /// <summary>
        /// This filter adds an item to an array.
        /// </summary>
        /// <param name="array">Array, which will get a new item.</param>
        /// <param name="item">New item, which will be added to the array. If not present, a null item is added.</param>
        public static IEnumerable Push(IEnumerable array, object item = null) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            // Null input gives null. Any other input is copied, so the original collection is
            // never changed.
            if (array == null) {
                return null;
            }

            List<object> list = array.Cast<object>().ToList();

            // Model objects are unwrapped so the list holds the object itself rather than its
            // proxy.
            if (item is DropProxy) {
                // Remove warning.
#pragma warning disable CS0618 // Type or member is obsolete
                list.Add(((DropProxy)item).ConvertToValueType());
#pragma warning restore CS0618 // Type or member is obsolete
            }
            else {
                list.Add(item);
            }

            return list;
        }


        /// <summary>
        /// This filter removes the last item from an array.
        /// </summary>
        /// <param name="array">Array, from which the last item is removed.</param>
        public static IEnumerable Pop(IEnumerable array) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            // Same null and copy rules as Push.
            if (array == null) {
                return null;
            }

            List<object> list = array.Cast<object>().ToList();

            // Popping an empty array returns an empty array instead of throwing.
            if (list.Any()) {
                list.RemoveAt(list.Count - 1);
            }

            return list;
        }


        /// <summary>
        /// This filter decodes a Base64 encoded string.
        /// </summary>
        /// <param name="stringToDecode">String to decode.</param>
        /// <returns>Decoded bytes.</returns>
        public static byte[] Base64Decode(string stringToDecode) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }
            
            // Check precondition.
            if (stringToDecode == null) {
                throw new TemplateProcessingException("Cannot execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "' because the input is null.");
            }

            try {
                // Malformed input, such as a wrong length or characters outside the Base64
                // alphabet, throws FormatException and is reported as a template error.
                return Convert.FromBase64String(stringToDecode);
            }
            catch(FormatException e) {
                throw new TemplateProcessingException("Could not execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "'. Reason: " + e.Message, e);
            }
        }


        /// <summary>
        /// This filter encodes bytes into a Base64 encoded string.
        /// </summary>
        /// <param name="bytesToEncode">Bytes to encode.</param>
        /// <returns>Encoded string.</returns>
        public static string Base64Encode(byte[] bytesToEncode) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }
            
            // Check precondition.
            if (bytesToEncode == null) {
                throw new TemplateProcessingException("Cannot execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "' because the input is null.");
            }

            // Example: the bytes 0x01 0x02 0x03 encode to 'AQID'.
            return Convert.ToBase64String(bytesToEncode);
        }




        /// <summary>
        /// This filter is used to write a binary file.
        /// </summary>
        /// <param name="data">Data that is written.</param>
        /// <param name="path">Name of the file in the document's folder, to which data is written. It must not contain ':', '\' or '/'.</param>
        public static string WriteAllBytes(Context context, byte[] data, string path) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            // Check precondition.
            if (context == null) {
                throw new ArgumentNullException(nameof(context));
            }

            // The file goes into the folder of the generated document, which is taken from
            // document_path.
            object variable = GetContextVariable(context, VariableName.document_path);

            if (variable == null) {
                throw new InvalidOperationException("Object \"" + VariableName.document_path.ToString() + "\" is not defined.");
            }

            if (data == null) {
                throw new TemplateProcessingException("Cannot execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "' because the input is null.");
            }

            if (path == null) {
                throw new TemplateProcessingException("Cannot execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "' because the 'path' parameter is null.");
            }

            // Rejecting drive and folder separators keeps the target in the document's folder. An
            // existing file there is overwritten.
            if (path.Contains(":") || path.Contains("\\") || path.Contains("/")) {
                throw new TemplateProcessingException("Cannot execute filter '" + MethodBase.GetCurrentMethod().Name + "' because the 'path' parameter contains invalid characters.");
            }

            // Try writing file.
            try {
                File.WriteAllBytes(Path.GetDirectoryName(variable.ToString()) + Path.DirectorySeparatorChar + path, data);
            }
            catch (Exception e) {
                throw new TemplateProcessingException("Could not execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "'. Reason: " + e.Message, e);
            }

            // Returns an empty string so the filter adds nothing to the document.
            return "";
        }


        /// <summary>
        /// This filter is used to write a text file.
        /// </summary>
        /// <param name="text">Text that is written.</param>
        /// <param name="path">Name of the file in the document's folder, to which data is written. It must not contain ':', '\' or '/'.</param>
        public static string WriteAllText(Context context, string text, string path) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }


            // Check precondition.
            if (text == null) {
                throw new TemplateProcessingException("Cannot execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "' because the input is null.");
            }

            // Encoding.UTF8.GetBytes writes no byte order mark.
            byte[] bytes = Encoding.UTF8.GetBytes(text);

            // Write bytes.
            WriteAllBytes(context, bytes, path);

            return "";
        }



        /// <summary>
        /// This filter is used to get the file name of the path of a documentation file.
        /// </summary>
        /// <param name="path">Path, whose file name is returned.</param>
        public static string GetFileName(string path) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            // Null gives null. On .NET Framework, invalid path characters throw ArgumentException,
            // which is reported as a template error.
            try {
                return Path.GetFileName(path); 
            }
            catch (Exception e) {
                throw new TemplateProcessingException("Could not execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "'. Reason: " + e.Message, e);
            }
        }


        /// <summary>
        /// This filter is used to get the file name, without extension, of the path of a documentation file.
        /// </summary>
        /// <param name="path">Path, whose file name without extension is returned.</param>
        public static string GetFileNameWithoutExtension(string path) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            // Same null and error behaviour as GetFileName.
            try {
                return Path.GetFileNameWithoutExtension(path);
            }
            catch (Exception e) {
                throw new TemplateProcessingException("Could not execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "'. Reason: " + e.Message, e);
            }
        }


        /// <summary>
        /// This filter is used to get the directory name of the path of a documentation file.
        /// </summary>
        /// <param name="path">Path, whose directory name is returned.</param>
        public static string GetDirectoryName(string path) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            try {
                return Path.GetDirectoryName(path);
            }
            catch (Exception e) {
                throw new TemplateProcessingException("Could not execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "'. Reason: " + e.Message, e);
            }
        }


        /// <summary>
        /// Replaces each character using the escape table in processing_options. Each UTF-16 code
        /// unit is looked up on its own, so a surrogate pair never matches a single row.
        /// </summary>
        public static string Esc(Context context, string stringToEscape) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }


            // Check precondition.
            if (context == null) {
                throw new ArgumentNullException(nameof(context));
            }

            object variable = GetContextVariable(context, VariableName.processing_options);

            if (variable == null) {
                throw new InvalidOperationException("Object \"" + VariableName.processing_options.ToString() + "\" is not defined.");
            }


            if (stringToEscape == null) {
                throw new TemplateProcessingException("Cannot execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "' because the input is null.");
            }

            StringBuilder builder = new StringBuilder();

            // Try escaping the string.
            try {
                for (int i = 0; i < stringToEscape.Length; i++) {
                    // The cast is inside the try, so a processing_options of another type is
                    // reported as a template error. An empty input returns an empty string without
                    // reaching the cast.
                    builder.Append(((TemplateProcessingOptions)variable).GetEscapeSequence(stringToEscape[i]));
                }
            }
            catch (Exception e) {
                throw new TemplateProcessingException("Could not execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "'. Reason: " + e.Message, e);
            }

            return builder.ToString();
        }


        public static SimpleDataTable SQLQuery(Context context, string statement) {
            if (log.IsInfoEnabled) {
                log.Info("Entering function");
            }

            // Check precondition.
            if (context == null) {
                throw new ArgumentNullException(nameof(context));
            }

            if (statement == null) {
                throw new TemplateProcessingException("Cannot execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "' because the input is null.");
            }

            object variable = GetContextVariable(context, VariableName.execute_sql_statement);

            if (variable == null) {
                throw new InvalidOperationException("Object \"" + VariableName.execute_sql_statement.ToString() + "\" is not defined.");
            }

            try {
                // The statement runs at once and its whole result is copied. Failures are logged
                // and reported as template errors.
                return new SimpleDataTable((TemplateProcessor.ExecuteSQLStatement)variable, statement);
            }
            catch (Exception e) {
                log.Error(e);
                throw new TemplateProcessingException("Could not execute filter '" + LiquidTemplateFilters.ConvertCase(MethodBase.GetCurrentMethod().Name) + "'. Reason: " + e.Message, e);
            }
        }
    }
}
