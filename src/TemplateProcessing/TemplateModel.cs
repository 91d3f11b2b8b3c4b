using RepositoryAccess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TemplateProcessing
{
    /// <summary>
    /// Static class that defines all section types (names) that could possibly be used in the template and/or ocurring in the templates.
    /// It defines the main source of truth for the sake of the template model.
    /// </summary>
    public static class TemplateModel
    {
        /// <summary>Left square bracket</summary>
        public const char   RC_SectionTagBracketLeft =  '[';
        /// <summary>Right square bracket</summary>
        public const char   RC_SectionTagBracketRight = ']';
        /// <summary>Slash for section closing</summary>
        public const char   RC_SectionTagSlash =        '/';
        /// <summary>Meta character marking that a sequence of characters following the character should be interpreted either as a section or special character escaping</summary>
        public const char RC_VariableBeginning = '$';
        /// <summary>Separates class and property name</summary>
        public const char   RC_ClassPropertyDelimiter = '.';
        /// <summary>Section attribute value boundary </summary>
        internal const char   RC_SectionAttrValueBoundary = '"';
        /// <summary>Section attribute delimiter</summary>
        internal const char   RC_SectionAttrDelimiter = ' ';

        /// <summary>
        /// Section marker name
        /// </summary>
        internal const string SectionNameRegex =    "[A-Z][a-zA-Z]+";
        /// <summary>
        /// Property name
        /// </summary>
        internal const string PropertyNameRegex =   "[A-Z][a-zA-Z]+[0-9]{0,2}";
        /// <summary>
        /// Section variable name regex
        /// </summary>
        public static readonly string   SectionVariableNameRegex;
        /// <summary>
        /// Characters that can occur as pure text
        /// </summary>
        internal static readonly string   OrdinaryTextRegex;
        /// <summary>
        /// Section attribute value 
        /// </summary>
        internal static readonly string   SectionAttributeValueRegex;


        /// <summary>
        /// Builds the regex fragments and checks the model; any inconsistency throws at first use
        /// of the class.
        /// </summary>
        static TemplateModel()
        {
            // Matches a variable name such as "Package.Name" or "Query.Column12"; the property
            // regex allows up to two trailing digits.
            SectionVariableNameRegex = SectionNameRegex + Utils.ToRegHex(RC_ClassPropertyDelimiter) + PropertyNameRegex;
            // Plain text is any run of characters other than the special ones, or a doubled
            // special such as "[[", "]]" or "$$" used as an escape.
            OrdinaryTextRegex = "(?:[^" + Utils.ToRegHex(RC_SectionTagBracketLeft) + Utils.ToRegHex(RC_SectionTagBracketRight) + Utils.ToRegHex(RC_VariableBeginning) + "]"
                + "|" + Utils.ToRegHex(RC_SectionTagBracketLeft) + "{2}|" + Utils.ToRegHex(RC_SectionTagBracketRight) + "{2}|" + Utils.ToRegHex(RC_VariableBeginning) + "{2})+";
            // An attribute value may hold a doubled "$" or a "$" followed by a section variable,
            // but never a bare quote.
            SectionAttributeValueRegex = "(?:[^" + Utils.ToRegHex(RC_VariableBeginning) + Utils.ToRegHex(RC_SectionAttrValueBoundary) + "]"
                + "|" + Utils.ToRegHex(RC_VariableBeginning) + "{2}|" + Utils.ToRegHex(RC_VariableBeginning) + SectionVariableNameRegex + ")";

            // Must be created before the check loop, since GetSectionInfo fills it.
            SectionInfos = new Dictionary<SectionName, SectionInfo>();

            // Check for potential false value of metatags
            foreach (SectionName sn in GetSectionNames())
            {
                // Each parent may be listed only once per section.
                if (GetSectionInfo(sn).Parents.Count != GetSectionInfo(sn).Parents.Distinct().ToList().Count)
                    throw new FormatException("Template model error. One or more parents for section \"" + sn.ToString()
                        + "\" are duplicate.");

                if (GetSectionInfo(sn).ClassType != null)
                    if (GetSectionInfo(sn).PropertyNames.Count == 0)
                        throw new FormatException("Template model error. Class corresponding to section \"" + sn.ToString()
                            + "\" has no properties.");
            }
        }


        public static IReadOnlyList<SectionName> GetSectionNames()
        {
            return (Enum.GetValues(typeof(SectionName)).Cast<SectionName>().ToList()).AsReadOnly();
        }


        private static Dictionary<SectionName, SectionInfo> SectionInfos;
        /// <summary>
        /// Reads the SectionInfo attribute from the enum field on first request and caches it.
        /// </summary>
        public static SectionInfo GetSectionInfo(this SectionName sectionName)
        {
            SectionInfo sectionInfo;
            if (SectionInfos.ContainsKey(sectionName))
            {
                sectionInfo = SectionInfos[sectionName];
            }
            else
            {
                sectionInfo = (SectionInfo)System.Attribute.GetCustomAttribute(
                    sectionName.GetType().GetField(sectionName.ToString()), typeof(SectionInfo));
                SectionInfos.Add(sectionName, sectionInfo);
            }

            return sectionInfo;
        }


        /// <summary>
        /// Returns every section that lists the given section among its parents, in enum order.
        /// </summary>
        public static IReadOnlyList<SectionName> GetSectionChildren(this SectionName parentSectionName)
        {
            List<SectionName> result = new List<SectionName>();

            foreach (SectionName chi in GetSectionNames())
            {
                if (TemplateModel.GetSectionInfo(chi).Parents.Contains(parentSectionName))
                    result.Add(chi);
            }

            return result.AsReadOnly();
        }


        /// <summary>
        /// Turns doubled special characters back into single ones; with escapeAll false only "$$"
        /// is reduced, leaving "[[" and "]]" as they are.
        /// </summary>
        internal static string UnescapeSpecialCharacters(string inputText, bool escapeAll = true)
        {
            if (escapeAll)
            {
                inputText = inputText.Replace(new String(RC_SectionTagBracketLeft, 2),
                    new string(RC_SectionTagBracketLeft, 1));
                inputText = inputText.Replace(new String(RC_SectionTagBracketRight, 2),
                    new string(RC_SectionTagBracketRight, 1));
            }

            inputText = inputText.Replace(new string(RC_VariableBeginning, 2), new string(RC_VariableBeginning, 1));

            return inputText;
        }
    }
}
