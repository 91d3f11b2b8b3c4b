/*
 * Attribute describing one section kind of the template language. It records which section kinds
 * may enclose it, which collection property on the parent item supplies its items, which class
 * backs it, and which properties of that class templates may reference. The constructor checks its
 * arguments and precomputes PropertyNames by reflection. It takes each public property of
 * ClassType marked with VariableInfo and sorts the names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepositoryAccess;
using System.Reflection;

namespace TemplateProcessing
{
    public class SectionInfo : System.Attribute
    {
        public IReadOnlyList<SectionName> Parents        { get; private set; }
        public string                   ParentCollectionName { get; private set; }
        public Type                     ClassType            { get; private set; }
        public IReadOnlyList<string>    PropertyNames        { get; private set; }
        public string                   Description          { get; private set; }

        public SectionInfo(SectionName[] parents, Type classType, string parentCollectionName, string description = "")
        {
            if (parents == null)
                throw new ArgumentNullException("parents");

            if (description == null)
                throw new ArgumentNullException("description");

            // An empty array becomes an empty list, so Parents is never null.
            if (parents.Length == 0)
                this.Parents = new List<SectionName>().AsReadOnly();
            else
                this.Parents = parents.ToList().AsReadOnly();

            this.ClassType = classType;

            // A backing class requires a parent collection name, except for DocumentGenerator and
            // CustomQuery, which may have null. TemplateSection creates CustomQuery items directly
            // instead of reading them from a collection.
            if (this.ClassType != null && parentCollectionName == null)
                if (this.ClassType != typeof(DocumentGenerator) && this.ClassType != typeof(CustomQuery))
                    throw new System.ArgumentException("parentCollectionName");

            this.ParentCollectionName = parentCollectionName;

            List<string> propertyNames = new List<string>();

            // Extract all object property names from corresponding class in the model
            if (this.ClassType != null)
            {
                foreach (var p in this.ClassType.GetProperties())
                {
                    if (p.GetCustomAttribute(typeof(VariableInfo)) != null)
                        propertyNames.Add(p.Name);
                }
            }

            // The sort uses the default string comparer, so names are in alphabetical order, not
            // declaration order. For example, Column10 sorts before Column2.
            propertyNames.Sort();

            this.PropertyNames = propertyNames.AsReadOnly();

            this.Description = description;

        }
    }
}
