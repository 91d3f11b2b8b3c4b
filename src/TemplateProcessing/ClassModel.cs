using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using RepositoryAccess;

namespace TemplateProcessing {

    /// <summary>
    /// Collects the model types templates may use: EAPackage and every type reachable from it
    /// through IReadOnlyList&lt;T&gt; properties marked with Description. The static constructor
    /// builds this list once.
    /// </summary>
    public class ClassModel {
        /// <summary>
        /// This list containss all object, which can be used as root object.
        /// </summary>
        private static List<Type> _ClassList;


        /// <summary>
        /// This function recursively get all types, which are reachable from a type.
        /// </summary>
        /// <param name="type">[in] Type, for which the object graph is analyzed.</param>
        /// <param name="classList">[in] List containing all reachable types.</param>
        private static void GetChildClasses(Type type, List<Type> classList) {
            // If the object cannot be found in the list, it is added.
            if (!classList.Contains(type)) {
                // A type already in the list returns at once. This ends the recursion on cyclic
                // type graphs and keeps each type only once.
                classList.Add(type);
            }
            else {
                return;
            }

            // All properties are enumerated.
            foreach (PropertyInfo property in type.GetProperties()) {
                // If the property is a 'IReadOnlyList', then it can be used as collection. Furthermore, the Description attribute must also be present.
                if (property.PropertyType.IsGenericType &&
                    (property.PropertyType.GetGenericTypeDefinition() == typeof(IReadOnlyList<>)) &&
                    (property.GetCustomAttribute(typeof(Description)) != null)) {
                    // Its its type has not been enumerated yet, then get the child classes of 'type'.
                    GetChildClasses(property.PropertyType.GetGenericArguments()[0], classList);
                }
            }
        }


        /// <summary>
        /// This static constructor initializes the '_ClassList' list.
        /// </summary>
        static ClassModel() {
            // Initialize '_ClassList'.
            _ClassList = new List<Type>();

            // Get all classes, which are reachable from 'EAPackage'.
            GetChildClasses(typeof(EAPackage), _ClassList);
        }


        /// <summary>
        /// This read-only property returns all classes, which can be used as root element.
        /// </summary>
        public static IReadOnlyList<Type> Classes {
            // Wraps the shared list without copying it, so callers can read it but not change it.
            get { 
                return _ClassList.AsReadOnly();
            }
        }


        /// <summary>
        /// This function returns the properties, which can be used in a template.
        /// </summary>
        /// <param name="type">The type of the object, whose properties will be returned.</param>
        /// <returns>List with all properties of the type, being annotated with the 'Description' attribute.</returns>
        public static IReadOnlyList<PropertyInfo> GetProperties(Type type) {
            if (type == null) {
                throw new ArgumentNullException(nameof(type));
            }

            // Only types reachable from EAPackage are accepted; any other type throws
            // ArgumentException.
            if (!Classes.Contains(type)) {
                throw new ArgumentException();
            }

            // Properties without Description stay hidden from templates, because
            // LiquidTemplateProcessor registers only these names.
            return type.GetProperties().Where(t => t.GetCustomAttribute(typeof(Description)) != null).ToList();
        }
    }
}
