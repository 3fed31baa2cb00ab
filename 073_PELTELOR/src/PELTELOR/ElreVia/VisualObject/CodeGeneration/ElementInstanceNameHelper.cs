/*
 * Assigns every visual element instance a slot in an array for its element type and resolves
 * instance names to those slots. The constructor walks the flat element list once and groups
 * instance names under the lower-cased type name. It maps each name to an access such as
 * _button[2], stored both as text and as an expression. AddDeclarations then declares one array
 * per type, sized to that group, so the slots and the declarations agree. Duplicate instance names
 * get no slot and are recorded as error message statements instead, which HasErrors and
 * ErrorMessages expose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Core.Messages;
using PELTELOR.ElreVia.Core.Objects;


using PELTELOR.ElreVia.VisualElem;

using Strings = PELTELOR.ElreVia.VisualObject.Strings;

namespace PELTELOR.ElreVia.VisualObject.CodeGeneration
{
    #region -- class ElementInstanceNameHelper --
    internal class ElementInstanceNameHelper : IInstanceNameHelper
    {

        #region -- constructor / destroy --
        #region -- internal ElementInstanceNameHelper --------------------------------------------


        internal ElementInstanceNameHelper(LanguageModelHelper lmHelp, FlatVisualElementList visualElemList)
        {

            if (lmHelp == null)
            {
                throw new ArgumentNullException("lmHelp");
            }

            if (visualElemList == null)
            {
                throw new ArgumentNullException("visualElemList");
            }

            _lmHelp = lmHelp;

            for (int i = 0; i < visualElemList.Count; i++)
            {
                FlatVisualElementEntry visuElemListEntry = visualElemList[i];
                IVisualElem ve = visuElemListEntry.Element;
                // Type names are lower-cased here and also compared ignoring case by the
                // dictionary, so Button and BUTTON share one array.
                string stType = ve.TypeName.ToLowerInvariant();
                Debug.Assert(!string.IsNullOrEmpty(stType), "!string.IsNullOrEmpty(type)");

                List<string> lstInstNames = null;
                if (!_dictVisualElemTypeList.TryGetValue(stType, out lstInstNames))
                {
                    lstInstNames = new List<string>();
                    _dictVisualElemTypeList.Add(stType, lstInstNames);
                }

                // Instance names compare ignoring case, so a later element whose name differs only
                // in case counts as a duplicate.
                if (_dictInstanceName2ArrayAccess.ContainsKey(ve.InstanceName))
                {                    
                    int firstIndex = 0;
                    // Finds the flat-list position of the first element with this name, which the
                    // error message reports.
                    for (int j = 0; j < visualElemList.Count; j++)
                    {
                        if (visualElemList[j].Element.InstanceName.Equals(ve.InstanceName, StringComparison.OrdinalIgnoreCase))
                        {
                            firstIndex = j;
                            break;
                        }
                    }
                    // create relation between position of element in topological order list 
                    // and element positon in performence optimized order list
                    visualElemList[i].ElementIndexAll = i;
                    // The duplicate keeps no slot; the error is placed at the current element's
                    // compile position.
                    AddDuplicateInstanceNameError(ve.InstanceName, firstIndex, visualElemList[i].ElementIndexOrID);
                }
                else
                {
                    lstInstNames.Add(ve.InstanceName);
                    // The slot is the element's position within its type group. Example: the third
                    // unique Button instance makes the list count 3, giving index 2 and the text
                    // _button[2].
                    string stInstanceNameArrayAccess = string.Format("_{0}[{1}]", stType, lstInstNames.Count - 1);
                    // The expression form is built from the same name and index as the text, so
                    // both always refer to the same slot.
                    IExpression arrayAccessExpression = _lmHelp.CreateLiteralArrayAccess("_" + stType, lstInstNames.Count - 1);
                    _dictInstanceName2ArrayAccess.Add(
                        ve.InstanceName,
                        new KeyValuePair<string, IExpression>(stInstanceNameArrayAccess, arrayAccessExpression));
                }
            }
        }

        private void AddDuplicateInstanceNameError(string stInstanceName, int iFirst, VisualElemIndexOrID iCurrentIndexOrID)
        {
            VisualSourcePosition vsp = VisualSourcePosition.GetCompilePositionForElement(iCurrentIndexOrID);
            string errorText = string.Format(Strings.DuplicateInstanceNameFound_Error, stInstanceName, iFirst);
            _errors.Add(_lmHelp.CreateMessageStatement(errorText, Severity.Error, vsp, true));
        }
        #endregion -- internal ElementInstanceNameHelper --------------------------------------------

        #endregion -- constructor / destroy --

        #region -- methodes --
        #region -- Declaration helpers --
        private string GetDeclarationVar(string stType, List<string> visualElementTypeList)
        {
            return string.Format("_{0}", stType);
        }

        private string GetDeclarationType(string stType, List<string> visualElementTypeList)
        {
            // The upper bound is the count minus one: a group of three names gives ARRAY [0..2] OF
            // button.
            return string.Format("ARRAY [0..{0}] OF {1}", visualElementTypeList.Count - 1, stType);
        }

        #endregion -- Declaration helpers --

        #region -- Custom Querys ----------------------------------------------------------------

        /// <summary>
        /// Declarations come out in sorted type-name order, since the type groups are held in a
        /// SortedDictionary. Each array is named after its lower-cased type and marked with the
        /// no-copy attribute.
        /// </summary>
        internal void AddDeclarations(GeneralPOU pou)
        {
            foreach (var item in _dictVisualElemTypeList)
            {
                VarInfo vif = VarInfo.Create();
                vif.vartype = Operator.NoOp;
                vif.type = GetDeclarationType(item.Key, item.Value);
                vif.name = GetDeclarationVar(item.Key, item.Value);
                vif.AddAttribute(CompileAttributes.ATTRIBUTE_NO_COPY);

                pou.DeclareVariable(vif);
            }
        }

        public IExpression GetArrayInstanceNameExpr(string stInstanceName)
        {
            KeyValuePair<string, IExpression> instName;
            // A name with a slot yields the stored access expression passed through Duplicate; any
            // other name is parsed as an ordinary expression.
            if (_dictInstanceName2ArrayAccess.TryGetValue(stInstanceName, out instName))
            {
                return _lmHelp.Duplicate(instName.Value);
            }

            return _lmHelp.Builder.ParseExpression(stInstanceName, true);
        }

        /// <summary>
        /// Text counterpart of GetArrayInstanceNameExpr; a name without a slot comes back
        /// unchanged.
        /// </summary>
        public string GetArrayInstanceName(string stInstanceName)
        {
            KeyValuePair<string, IExpression> instName;
            if (_dictInstanceName2ArrayAccess.TryGetValue(stInstanceName, out instName))
            {
                return instName.Key;
            }

            return stInstanceName;
        }

        #endregion -- Custom Querys ----------------------------------------------------------------

        #endregion -- methodes --

        #region -- Properties --  
        #region -- IInstanceNameHelper Members -- 
        /// <summary>this message collection contains IMessageStatements</summary>
        public IEnumerable<IStatement> ErrorMessages
        {
            get 
            {
                // Each stored message statement is passed through Duplicate every time the
                // property is read.
                return Array.ConvertAll<IStatement, IStatement>(_errors.ToArray(), delegate(IStatement src)
                {
                    return _lmHelp.Duplicate(src);
                });

            }
        }
        #endregion

        public bool HasErrors
        {
            get 
            {
                return _errors.Count > 0;
            }
        }
        #endregion -- properties --

        #region -- fields --

        private LanguageModelHelper _lmHelp;

        /// <summary>Maps instance names to array access code.
        /// The key of the dictionary is the instance name, the value is the array access as text and as expression.</summary>
        private Dictionary<string, KeyValuePair<string, IExpression>> _dictInstanceName2ArrayAccess = new Dictionary<string, KeyValuePair<string, IExpression>>(StringComparer.OrdinalIgnoreCase);
        
        /// <summary>Maps type names to all instance names of elements of that typey.
        /// ordinal ignore case compare type names</summary>
        private SortedDictionary<string, List<string>> _dictVisualElemTypeList = new SortedDictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
       
        /// <summary>
        /// List with compile errors
        /// </summary>
        private List<IStatement> _errors = new List<IStatement>();

        #endregion -- fields --

    }
    #endregion
}
