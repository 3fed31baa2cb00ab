// The instance names of the elements for the textual (old compiler) code generation; the class was missing
// from the source and is written as the text form of ElementInstanceNameHelper (one array "_<type>" per element
// type, a slot per instance name, duplicate names reported).
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.VisualElem;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration.Obsolete
{
    internal class ElementInstanceNameHelper_Textual : IInstanceNameHelper
    {
        /// <summary>Instance name -> array access text ("_button[2]").</summary>
        private Dictionary<string, string> _dictInstanceName2ArrayAccess = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Type name (lower case) -> the instance names of the elements of that type, in slot order.</summary>
        private SortedDictionary<string, List<string>> _dictVisualElemTypeList = new SortedDictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        private List<string> _errors = new List<string>();

        internal ElementInstanceNameHelper_Textual(FlatVisualElementList visualElemList)
        {
            if (visualElemList == null)
                throw new ArgumentNullException("visualElemList");

            for (int i = 0; i < visualElemList.Count; i++)
            {
                IVisualElem ve = visualElemList[i].Element;
                string stType = ve.TypeName.ToLowerInvariant();

                List<string> lstInstNames;
                if (!_dictVisualElemTypeList.TryGetValue(stType, out lstInstNames))
                {
                    lstInstNames = new List<string>();
                    _dictVisualElemTypeList.Add(stType, lstInstNames);
                }

                if (_dictInstanceName2ArrayAccess.ContainsKey(ve.InstanceName))
                {
                    int firstIndex = 0;
                    for (int j = 0; j < visualElemList.Count; j++)
                    {
                        if (visualElemList[j].Element.InstanceName.Equals(ve.InstanceName, StringComparison.OrdinalIgnoreCase))
                        {
                            firstIndex = j;
                            break;
                        }
                    }
                    _errors.Add(string.Format(Strings.DuplicateInstanceNameFound_Error, ve.InstanceName, firstIndex));
                }
                else
                {
                    lstInstNames.Add(ve.InstanceName);
                    _dictInstanceName2ArrayAccess.Add(ve.InstanceName, string.Format("_{0}[{1}]", stType, lstInstNames.Count - 1));
                }
            }
        }

        /// <summary>Declares one array variable per element type (ARRAY [0..n-1] OF type, not copied).</summary>
        internal void AddDeclarations(DeclarationHelper decl)
        {
            foreach (KeyValuePair<string, List<string>> item in _dictVisualElemTypeList)
            {
                VarInfo vif = VarInfo.Create(string.Format("_{0}", item.Key), string.Format("ARRAY [0..{0}] OF {1}", item.Value.Count - 1, item.Key));
                vif.AddAttribute(CompileAttributes.ATTRIBUTE_NO_COPY);
                decl.AddVariable(vif);
            }
        }

        /// <summary>The array access of the instance name; names outside the element list are returned as given.</summary>
        public string GetArrayInstanceName(string stInstanceName)
        {
            string stAccess;
            if (stInstanceName != null && _dictInstanceName2ArrayAccess.TryGetValue(stInstanceName, out stAccess))
                return stAccess;
            return stInstanceName;
        }

        /// <summary>The messages of the duplicate instance names.</summary>
        public IEnumerable<string> ErrorMessages
        {
            get { return _errors.ToArray(); }
        }

        public bool HasErrors
        {
            get { return _errors.Count > 0; }
        }
    }
}
