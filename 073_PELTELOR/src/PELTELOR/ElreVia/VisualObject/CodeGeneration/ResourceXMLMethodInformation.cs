/*
 * Parses one XML method description into a method name, declaration text, optional event, return
 * type and variable list, running placeholder replacement on the declaration, the event, the
 * return type and each variable type. FromXml is the only path that fills the fields. It returns
 * null when no declaration element or no variables element was found. The properties expose the
 * parsed values, and AccordingEvent falls back to the method name when there was no event element.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    /// <summary>
    /// Infomation about iec code which is directly inserted at end of generated code 
    /// </summary>
    internal class ResourceXMLMethodInformation
    {
        #region fields

        private string _stMethodName = null;
        private string _stDeclaration = null;               // declaration of method itself
        private string _stAccordingEvent = null;
        private string _stReturnType = null;
        private IEnumerable<VarInfo> _variables = null;

        #endregion

        #region ctor

        /// <summary>
        /// default ctor creates empty object with no information at all.
        /// </summary>
        public ResourceXMLMethodInformation() { }

        #endregion

        #region static creation and validation code

        /// <summary>
        /// Tries to create an ResourceXMLMethodinformation object from a XML method declaration.
        /// </summary>
        public static ResourceXMLMethodInformation FromXml(ILibraryIdentifiers idents, XmlElement elem, bool bGenerateAccessRightsCode)
        {
            // Only idents is asserted; a null elem fails at the first GetAttribute call.
            System.Diagnostics.Debug.Assert(idents != null);

            ResourceXMLMethodInformation result = new ResourceXMLMethodInformation();

            // GetAttribute yields an empty string rather than null when the name attribute is
            // absent.
            result._stMethodName = elem.GetAttribute("name");
            List<VarInfo> vars = new List<VarInfo>();
            foreach (XmlNode child in elem.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                {
                    // Child element names are matched case-insensitively, and text or comment
                    // nodes are skipped. A repeated declaration, event or returntype element
                    // overwrites the earlier one. Only the declaration gets the access-rights flag
                    // and the method name passed to placeholder replacement; the others get false
                    // and an empty string.
                    if (String.Compare(child.Name, "declaration", StringComparison.OrdinalIgnoreCase) == 0)
                        result._stDeclaration = LanguageModelUtilities.ReplaceXMLTemplateIdentifierPlaceholders(idents, child.InnerText, bGenerateAccessRightsCode, result._stMethodName);

                    else if (String.Compare(child.Name, "event", StringComparison.OrdinalIgnoreCase) == 0)
                        result._stAccordingEvent = LanguageModelUtilities.ReplaceXMLTemplateIdentifierPlaceholders(idents, child.InnerText, false, string.Empty);

                    else if (String.Compare(child.Name, "returntype", StringComparison.OrdinalIgnoreCase) == 0)
                        result._stReturnType = LanguageModelUtilities.ReplaceXMLTemplateIdentifierPlaceholders(idents, child.InnerText, false, string.Empty);

                    else if (String.Compare(child.Name, "variables", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // Variables from several variables elements accumulate in one shared list.
                        // An empty variables element still sets the list, so a method with no
                        // variables is accepted.
                        foreach (XmlNode child2 in child.ChildNodes)
                        {
                            if (child2.NodeType == XmlNodeType.Element
                                && String.Compare(child2.Name, "variable", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                // Attributes other than name, type and variabletype are ignored,
                                // and missing ones leave whatever VarInfo.Create set.
                                VarInfo vi = VarInfo.Create();
                                foreach (XmlAttribute attr in child2.Attributes)
                                {
                                    if (String.Compare(attr.Name, "name", StringComparison.OrdinalIgnoreCase) == 0)
                                        vi.name = attr.Value;
                                    else if (String.Compare(attr.Name, "type", StringComparison.OrdinalIgnoreCase) == 0)
                                        vi.type = LanguageModelUtilities.ReplaceXMLTemplateIdentifierPlaceholders(idents, attr.Value, false, string.Empty);
                                    else if (String.Compare(attr.Name, "variabletype", StringComparison.OrdinalIgnoreCase) == 0)
                                        vi.vartype = GetVariableType(attr.Value);
                                }
                                vars.Add(vi);
                            }
                        }
                        result._variables = vars;
                    }
                }
            }

            if (result._stDeclaration == null || result._stMethodName == null || result._variables == null)
            {
                return null;
            }
            return result;
        }

        #endregion

        #region static support methods

        /// <summary>
        /// Maps the four IEC section keywords to Operator values, ignoring case, so "var_in_out"
        /// gives VarInOut. Any other text, including null, gives default(Operator).
        /// </summary>
        private static Operator GetVariableType(string st)
        {
            if (String.Compare(st, "VAR_INPUT", StringComparison.OrdinalIgnoreCase) == 0)
                return Operator.VarInput;
            else if (String.Compare(st, "VAR", StringComparison.OrdinalIgnoreCase) == 0)
                return Operator.VarLocal;
            else if (String.Compare(st, "VAR_OUTPUT", StringComparison.OrdinalIgnoreCase) == 0)
                return Operator.VarOutput;
            else if (String.Compare(st, "VAR_IN_OUT", StringComparison.OrdinalIgnoreCase) == 0)
                return Operator.VarInOut;
            else
            {
                return default(Operator);
            }

        }


        #endregion

        #region properties

        public string MethodName
        {
            get { return _stMethodName; }

        }

        public string ReturnType
        {
            get { return _stReturnType; }
        }

        public IEnumerable<VarInfo> Variables
        {
            get { return _variables; }
        }

        public string Declaration
        {
            get { return _stDeclaration; }
        }

        /// <summary>
        /// Without an event element the method name serves as the event, so only HasEvent tells the
        /// two cases apart.
        /// </summary>
        public string AccordingEvent
        {
            get
            {
                if (_stAccordingEvent != null)
                    return _stAccordingEvent;
                else
                    return MethodName;
            }
        }

        public bool HasEvent { get { return _stAccordingEvent != null; } }



        #endregion


    }
}
