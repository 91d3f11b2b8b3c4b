/*
 * Represents one parsed section of a template: its kind, inner text, raw length, enclosing
 * section, attributes and source line. Sections form a tree rooted at a DG section that holds the
 * whole template text. The general constructor enforces the parent rules declared in SectionInfo
 * and takes the processor from the parent. EvaluateFilterAttributes decides whether a repository
 * item passes all of the section's attribute tests. GetCorrespondingItems collects the repository
 * items, or a CustomQuery, that the section yields for a given parent context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using System.Text.RegularExpressions;
using RepositoryAccess;
using System.Runtime.CompilerServices;

namespace TemplateProcessing
{
    public class TemplateSection
    {

        #region Static members

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion


        #region Instance members

        public SectionName Name { get; private set; }
        public string Content   { get; private set; }

        // Member that are applicable to section context only
        internal int RawLength            { get; private set; }
        internal TemplateSection Parent   { get; private set; }
        internal List<TemplateSectionAttribute> Attributes { get; private set; }
        internal int Line                 { get; private set; }
        internal TemplateProcessor Processor { get; private set; }
        /// <summary>
        /// Lists section names from the root down to this section. For an Element inside a Package
        /// under the root, it is DG, Package, Element.
        /// </summary>
        internal IReadOnlyList<SectionName> Chain
        {
            get
            {
                List<SectionName> result = new List<SectionName>();

                result.Add(this.Name);
                for (TemplateSection parent = this.Parent; parent != null; parent = parent.Parent)
                    result.Insert(0, parent.Name);

                return result.AsReadOnly();
            }
        }

        #endregion


        private TemplateSection() { }

        /// <summary>Root section constructor (should be called only for the root section of the whole template)</summary>
        /// <param name="templateContent">Template text</param>
        internal TemplateSection(string templateContent, TemplateProcessor processor)
        {
            if (log.IsInfoEnabled) log.Info("Entering function");

            if (templateContent == null)
                throw new ArgumentNullException("templateContent");

            if (processor == null)
                throw new ArgumentNullException("processor");

            this.Name        = SectionName.DG;
            this.Content     = templateContent;
            this.RawLength   = templateContent.Length;

            this.Parent = null;
            this.Attributes  = new List<TemplateSectionAttribute>();
            this.Line = 0;

            this.Processor = processor;
        }

        /// <summary>General section constructor</summary>
        /// <param name="name">Name of the section</param>
        /// <param name="content">Section content</param>
        /// <param name="rawlength">Length of the section txt including section start and end tags</param>
        /// <param name="parent">Parent section</param>
        internal TemplateSection(SectionName name, string content, int rawlength, TemplateSection parent, int line)
        {
            if (log.IsInfoEnabled) log.Info("Entering function");

            // The null checks come first because the parent rule that follows reads parent.Name. A
            // section whose SectionInfo.Parents does not list the parent's kind is rejected with
            // MISPLACED_SECTION before any field is set.
            if (parent == null)
                throw new ArgumentNullException("parent");

            if (content == null)
                throw new ArgumentNullException("content");

            // Child-Parent relationship check
            if (!name.GetSectionInfo().Parents.Contains(parent.Name))
                throw new TemplateProcessingException(String.Format("Section \"{0}\" is misplaced. The section cannot be placed within section \"{1}\".", name, parent.Name), TemplateProcessingException.ProcessingError.MISPLACED_SECTION);

            this.Name = name;
            this.Content = content;
            this.RawLength = rawlength;
            this.Parent = parent;
            this.Attributes = new List<TemplateSectionAttribute>();
            this.Line = line;

            // Each section copies its parent's processor, so the whole tree shares the processor
            // given to the root.
            this.Processor = parent.Processor;
        }


        /// <summary>
        /// All attributes must pass. One failure makes the result false, but the loop still
        /// evaluates the remaining attributes. A section with no attributes accepts every item.
        /// </summary>
        internal bool EvaluateFilterAttributes(RepositoryItem context)
        {
            if (log.IsInfoEnabled) log.Info("Entering function");

            bool result = true;

            foreach (TemplateSectionAttribute attr in Attributes)
            {
                // The name and the value are both evaluated with the item as context, so either
                // side may contain variables.
                string attrName  = attr.EvaluateName(context);
                string attrValue = attr.EvaluateValue(context);

                // Any operator other than these four leaves the result unchanged.
                switch (attr.Operator)
                {
                    case AttributeOperator.STREQ:
                        if (attrName != attrValue)
                            result = false;
                        break;

                    case AttributeOperator.STRNQ:
                        if (attrName == attrValue)
                            result = false;
                        break;

                    // The evaluated value is the pattern and the evaluated name is the input.
                    // Singleline lets the dot match newlines, and the match is unanchored, so
                    // value ab matches name xaby. An invalid pattern makes the Regex constructor
                    // throw.
                    case AttributeOperator.RXEQ:
                        if (!new Regex(attrValue, RegexOptions.Singleline).Match(attrName).Success)
                            result = false;
                        break;

                    case AttributeOperator.RXNQ:
                        if ((new Regex(attrValue, RegexOptions.Singleline)).Match(attrName).Success)
                            result = false;
                        break;
                }
            }

            return result;
        }


        /// <summary>
        /// Appends to the caller's list instead of returning a new one. For collection-backed
        /// sections it recurses into each package or element it finds, so the list ends up holding
        /// the subtree in depth-first pre-order.
        /// </summary>
        internal void GetCorrespondingItems(RepositoryItem parentsectionContext, List<RepositoryItem> sectionCorrespondingItems)
        {
            if (log.IsInfoEnabled) log.Info("Entering function");

            if (sectionCorrespondingItems == null)
                throw new ArgumentNullException(nameof(sectionCorrespondingItems));

            if (this.Name.GetSectionInfo().ParentCollectionName != null)
            {
                // With no context, a Package section under DG starts from the root package, and
                // one under Model starts from the root model. That starting item is added before
                // its children. Any other parent kind throws.
                if (this.Name == SectionName.Package && parentsectionContext == null)
                {
                    if (this.Parent.Name == SectionName.DG)
                    {
                        parentsectionContext = this.Processor.RootPackage;
                        sectionCorrespondingItems.Add(parentsectionContext);
                    }
                    else if (this.Parent.Name == SectionName.Model)
                    {
                        parentsectionContext = this.Processor.RootModel;
                        sectionCorrespondingItems.Add(parentsectionContext);
                    }
                    else
                        throw new NotImplementedException();
                }

                // Reads, by reflection, the property named by ParentCollectionName on the context.
                // Its value must be castable to IReadOnlyList<RepositoryItem>, otherwise the cast
                // throws.
                List<RepositoryItem> correspondingItems = new List<RepositoryItem>(
                    (IEnumerable<RepositoryItem>)(IReadOnlyList<RepositoryItem>)parentsectionContext.GetType().GetProperty(this.Name.GetSectionInfo().ParentCollectionName).GetValue(parentsectionContext));

                // For an Element section directly inside a Package, the package's own Element,
                // when present, is placed first.
                if (this.Parent.Name == SectionName.Package && this.Name == SectionName.Element && parentsectionContext.GetType() == typeof(EAPackage))
                    if (((EAPackage)parentsectionContext).Element != null)
                        correspondingItems.Insert(0, ((EAPackage)parentsectionContext).Element);

                if (log.IsInfoEnabled) log.Info("Found " + correspondingItems.Count + " corresponding item(s).");

                foreach (RepositoryItem ri in correspondingItems)
                {
                    sectionCorrespondingItems.Add(ri);
                    // Only items whose exact type is EAPackage or EAElement are descended into.
                    // The recursion reuses this section's collection name on each child, so a
                    // Package section also collects sub-packages of sub-packages.
                    if (ri.GetType() == typeof(EAPackage) || ri.GetType() == typeof(EAElement))
                        GetCorrespondingItems(ri, sectionCorrespondingItems);
                }
            }
            else if (this.Name == SectionName.RDQuery)
            {
                // Under the root there is no item context, so the query gets the repository as its
                // parent. Elsewhere the parent section's context item is used. Each call adds
                // exactly one query.
                if (this.Parent.Name == SectionName.DG)
                    sectionCorrespondingItems.Add(new CustomQuery(this.Processor.Repository, this));
                else
                    sectionCorrespondingItems.Add(new CustomQuery(parentsectionContext, this));
            }
            else
                throw new NotImplementedException();
        }
    }
}
