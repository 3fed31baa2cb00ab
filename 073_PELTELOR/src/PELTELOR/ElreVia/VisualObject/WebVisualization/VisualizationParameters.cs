/*
 * Maps visualization parameter names to indices and back, so that a numeric index stored in an
 * address can be turned into a parameter name. It also keeps a second set of element-handled
 * placeholders whose indices continue after the parameters. CreateInstance builds the parameter
 * indices, and setting AdditionalElementPlaceholders rebuilds the placeholder maps. The index and
 * placeholder maps ignore case, while the passed parameter dictionary uses its own comparer.
 */
using System;
using System.Collections.Generic;
using PELTELOR.ElreVia.Core.LanguageModel;
using PELTELOR.ElreVia.Utilities;

namespace PELTELOR.ElreVia.VisualObject.WebVisualization
{
    internal sealed class VisualizationParameters
    {
        private String _stVisualizationName;
        /// <summary>
        /// Kept by reference; _index is filled from it only in CreateInstance, so entries added to
        /// it later get no index.
        /// </summary>
        private Dictionary<String, IVisualInterfaceVariable> _visualizationParameters;
        private Dictionary<String, Int32> _index;
        private Dictionary<Int32, String> _indexReverse;
        private Dictionary<String, IVisualInterfaceVariable> _additionalElementPlaceholders;
        private Dictionary<String, Int32> _indexAdditionalElementPlaceholders;
        private Dictionary<Int32, String> _indexAdditionalElementPlaceholdersReverse;
        private ElementHandledPlaceholder[] _additionalElementHandledPlaceholders;

        private VisualizationParameters()
        {
        }

        internal static VisualizationParameters CreateInstance(String stVisualizationName, Dictionary<String, IVisualInterfaceVariable> visualizationParameters)
        {
            VisualizationParameters vp = new VisualizationParameters();

            vp._stVisualizationName = stVisualizationName;

            vp._visualizationParameters = visualizationParameters;

            vp._index = new Dictionary<String, Int32>(StringComparer.OrdinalIgnoreCase);
            vp._indexReverse = new Dictionary<Int32, String>();

            // Indices follow the order in which the dictionary enumerates its keys, starting at 0,
            // so with keys A, B, C, A gets 0 and C gets 2. Keys that differ only in case make
            // _index.Add throw ArgumentException.
            Int32 i = 0;
            foreach (String stIdentifier in visualizationParameters.Keys)
            {
                vp._index.Add(stIdentifier, i);
                vp._indexReverse.Add(i, stIdentifier);
                i++;
            }

            // The placeholder maps start empty rather than null, so lookups work before
            // AdditionalElementPlaceholders is set.
            vp._additionalElementPlaceholders = new Dictionary<String, IVisualInterfaceVariable>(StringComparer.OrdinalIgnoreCase);
            vp._indexAdditionalElementPlaceholders = new Dictionary<String, Int32>(StringComparer.OrdinalIgnoreCase);
            vp._indexAdditionalElementPlaceholdersReverse = new Dictionary<Int32, String>();

            return vp;
        }

        internal Boolean ContainsParameter(String stParameter, out IVisualInterfaceVariable visualInterfaceVariable)
        {
            Boolean bRet = false;
            // Real parameters are checked first, so a placeholder with the same name is hidden by
            // them.
            if (_visualizationParameters.TryGetValue(stParameter, out visualInterfaceVariable))
            {
                bRet = true;
            }
            else if (null != _additionalElementPlaceholders)
            {
                bRet = _additionalElementPlaceholders.TryGetValue(stParameter, out visualInterfaceVariable);

                // A placeholder is returned as a new object named with double underscores, so Foo
                // becomes __Foo__; the stored object keeps its plain name.
                if (visualInterfaceVariable is ElementHandledPlaceholder)
                {
                    ElementHandledPlaceholder ehp = (ElementHandledPlaceholder)visualInterfaceVariable;
                    ElementHandledPlaceholder ehp2 = new ElementHandledPlaceholder("__" + ehp.Name + "__", ehp.Type);

                    visualInterfaceVariable = ehp2;
                }
            }
            return bRet;
        }

        internal Int32 GetParameterIndex(String stParameter)
        {
            Int32 i = -1;
            if (false == _index.TryGetValue(stParameter, out i))
            {
                if (false == _indexAdditionalElementPlaceholders.TryGetValue(stParameter, out i))
                {
                    // TryGetValue sets i to 0 on a miss, so -1 must be restored to mark an unknown
                    // name.
                    i = -1;
                }
            }
            return i;
        }

        /// <summary>
        /// Get the Name of the Parameter in visualizationParameters and optionally the variabletype of the variable
        /// </summary>
        /// <param name="iIndex">index</param>
        /// <param name="variableType">Get the variabletype of the variable, if it's a variable. Otherwise Invalid</param>
        /// <returns>the name of the variable</returns>
        internal String GetParameterName(Int32 iIndex, out Operator variableType)
        {
            String stRet = String.Empty;
            variableType = Operator.Invalid;

            // On a miss, TryGetValue sets stRet to null, so an index found in neither map returns
            // null rather than the empty string. A placeholder name leaves variableType as
            // Invalid.
            if (_indexReverse.TryGetValue(iIndex, out stRet))
            {
                IVisualInterfaceVariable varIntfVar = null;
                if (_visualizationParameters.TryGetValue(stRet, out varIntfVar))
                {
                    variableType = varIntfVar.VariableType;
                }
            }
            else
            {
                _indexAdditionalElementPlaceholdersReverse.TryGetValue(iIndex, out stRet);
            }

            return stRet;
        }

        internal String VisualizationName { get { return _stVisualizationName; } }

        internal ElementHandledPlaceholder[] AdditionalElementPlaceholders
        {
            get
            {
                return _additionalElementHandledPlaceholders;
            }
            set
            {
                _additionalElementHandledPlaceholders = value;

                Boolean bIsCountEqualZero = 0 == _additionalElementPlaceholders.Count;
                Boolean bIsValueNull = null == value;

                // The maps are replaced unless they are already empty and the new value is null,
                // so setting a new array drops earlier placeholders instead of merging with them.
                if (!bIsCountEqualZero || !bIsValueNull)
                {
                    _additionalElementPlaceholders = new Dictionary<String, IVisualInterfaceVariable>(StringComparer.OrdinalIgnoreCase);
                    _indexAdditionalElementPlaceholders = new Dictionary<String, Int32>(StringComparer.OrdinalIgnoreCase);
                    _indexAdditionalElementPlaceholdersReverse = new Dictionary<Int32, String>();
                }

                if (!bIsValueNull)
                {
                    // Placeholder indices continue after the parameters: with 3 parameters, the
                    // placeholders get 3, 4 and so on, which keeps the two index ranges apart. A
                    // repeated name, ignoring case, makes Add throw ArgumentException.
                    Int32 iCount = _visualizationParameters.Count;
                    for (Int32 i = 0; i < value.Length; i++)
                    {
                        String stName = (String)value[i].Name;

                        _additionalElementPlaceholders.Add(stName, (IVisualInterfaceVariable)value[i]);
                        _indexAdditionalElementPlaceholders.Add(stName, iCount + i);
                        _indexAdditionalElementPlaceholdersReverse.Add(iCount + i, stName);
                    }
                }
            }
        }

        /// <summary>
        /// Checks only the placeholders and returns the stored object with its plain name, unlike
        /// ContainsParameter.
        /// </summary>
        internal Boolean IsAdditionalElementPlaceholder(String stPlaceholder, out IVisualInterfaceVariable visualInterfaceVariable)
        {
            return _additionalElementPlaceholders.TryGetValue(stPlaceholder, out visualInterfaceVariable);
        }
    }
}
